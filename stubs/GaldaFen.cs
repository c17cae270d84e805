// Stand-in for the GaldaFen recommendation service client, which no package registry serves.
// The recommendation service itself is a server that can't be had here: this client reads what it
// would answer from CSV files in the folder that the NOW_RECOMMENDATION_DIR setting names
// (calculated.csv and consumers.csv). No folder or no file: it answers null, as a service with nothing to answer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DraririxKernel.Dataspace;

namespace GaldaFen.Recommendation.ServiceClient
{
    public class RecommendationServiceClient
    {
        private const string FolderSetting = "NOW_RECOMMENDATION_DIR";

        private static DataPoint[] Read(string fileName)
        {
            var folder = Environment.GetEnvironmentVariable(FolderSetting);
            var path = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, fileName);
            return path != null && File.Exists(path) ? DataHelper.ReadCsv(path) : null;
        }

        /// <summary>
        /// Calculated recommendations
        /// </summary>
        public DataPoint[] GetCalculatedData()
        {
            return Read("calculated.csv");
        }

        /// <summary>
        /// Consumers, user group, user cohort -> configuration id
        /// </summary>
        public Dictionary<Tuple<string, string, Guid?>, Guid> GetConsumersSetUp()
        {
            return Read("consumers.csv")?.ToDictionary(
                p => Tuple.Create((string)p["Consumers"], (string)p["UserGroup"], p["UserCohort"] == null ? (Guid?)null : Guid.Parse((string)p["UserCohort"])),
                p => Guid.Parse((string)p["ConfigurationId"]));
        }
    }
}

namespace GaldaFen.Recommendation.ServiceClient.Extensions
{
    public static class RecommendationDataPointExtensions
    {
        public static int Rank(this DataPoint dp) => Convert.ToInt32(dp["Rank"], CultureInfo.InvariantCulture);

        public static string Suppliers(this DataPoint dp) => (string)dp["Suppliers"];

        public static decimal ThresholdRevenue(this DataPoint dp) => Convert.ToDecimal(dp["ThresholdRevenue"], CultureInfo.InvariantCulture);

        public static int ThresholdCount(this DataPoint dp) => Convert.ToInt32(dp["ThresholdCount"], CultureInfo.InvariantCulture);

        public static TimeSpan? LapTime(this DataPoint dp) => dp["LapTime"] == null ? (TimeSpan?)null : TimeSpan.Parse((string)dp["LapTime"], CultureInfo.InvariantCulture);

        public static Guid RecommendationId(this DataPoint dp) => Guid.Parse((string)dp["RecommendationId"]);

        public static Guid ConfigurationId(this DataPoint dp) => Guid.Parse((string)dp["ConfigurationId"]);
    }
}

namespace GaldaFen.DataCollector.Extensions
{
    public static class DataCollectorDataPointExtensions
    {
        public static DateTime AsOfDate(this DataPoint dp) => DateTime.Parse((string)dp["AsOfDate"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

        public static string ProductName(this DataPoint dp) => (string)dp["ProductName"];

        public static decimal TotalProductsPrice(this DataPoint dp) => Convert.ToDecimal(dp["TotalProductsPrice"], CultureInfo.InvariantCulture);

        public static int Count(this DataPoint dp) => Convert.ToInt32(dp["Count"], CultureInfo.InvariantCulture);
    }
}
