/*
 * Fetches recommendation data from the recommendation service and projects it into local entity
 * objects. Each method creates its own service client and swaps a null reply for an empty
 * collection, so callers get an empty list rather than null. No state is kept between calls.
 */
namespace Now.Repositories.DC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using DraririxKernel;
    using DraririxKernel.Dataspace;
    using DraririxKernel.Repositories;
    using GaldaFen.Recommendation.ServiceClient;
    using GaldaFen.Recommendation.ServiceClient.Extensions;
    using GaldaFen.DataCollector.Extensions;
    using Now.Entities.Recommendations;

    /// <summary>
    /// Provides data from the recommendation service
    /// </summary>
    public class RecommendationSystemRepository : IRepository
    {
        public RecommendationSummary GetRecommendationData()
        {
            var client = new RecommendationServiceClient();
            // Substituting an empty array keeps the projection and the later Count check working
            // when the service returns null.
            var recommendations = client.GetCalculatedData() ?? new DataPoint[0];
            var dataSummary = recommendations.Select(dp => new RecommendationRawDataItem
            {
                Rank = dp.Rank(),
                SaleName = dp.ProductName(),
                Suppliers = dp.Suppliers(),
                ThresholdRevenue = dp.ThresholdRevenue(),
                ThresholdCount = dp.ThresholdCount(),
                Revenue = dp.TotalProductsPrice(),
                Count = dp.Count(),
                LapTime = dp.LapTime().HasValue ? dp.LapTime().Value.ToString(@"hh\:mm\:ss") : string.Empty,
                CreatedTime = DateTime.SpecifyKind(dp.AsOfDate(), DateTimeKind.Utc),
                RecommendationId = dp.RecommendationId(),
                ConfigurationId = dp.ConfigurationId(),
            }).ToList();

            return new RecommendationSummary
            {
                Recommendations = dataSummary,
                UtcTime = DateTime.SpecifyKind(dataSummary.Count > 0 ? dataSummary.Max(x => x.CreatedTime) : DateTime.UtcNow, DateTimeKind.Utc)
            };
        }

		/// <summary>
		/// Get the consumers set-up of all configurations
		/// </summary>
		/// <returns>Consumers set-up</returns>
		public IList<ConsumersSetUpDataItem> GetConsumersSetUp()
		{
			var client = new RecommendationServiceClient();
			var consumersSetUpDataItems = client.GetConsumersSetUp() ?? new Dictionary<Tuple<string, string, Guid?>, Guid>();

			// Each entry's key is split into consumers, user group and optional cohort, and its
			// value becomes the configuration id.
			return consumersSetUpDataItems
				.Select(dp => new ConsumersSetUpDataItem
				{
					ConfigurationId = dp.Value,
					Consumers = dp.Key.Item1,
					UserGroup = dp.Key.Item2,
					UserCohort = dp.Key.Item3
				})
				.ToList();
		}
    }
}
