/*
 * Checks that RecommendationSystemRepository reads recommendation and consumer CSV files from the
 * folder held in NOW_RECOMMENDATION_DIR. Each test gets a new class instance, so the constructor
 * makes a fresh temporary folder and points the variable at it, and Dispose deletes it. Tests
 * write the CSV files before calling the repository and then compare the parsed fields; with no
 * file present, the results must be empty.
 */
using System;
using System.IO;
using System.Linq;
using Now.Repositories.DC;
using Xunit;

namespace Now.Tests
{
    /// <summary>
    /// Writes what the recommendation service answers into the folder that NOW_RECOMMENDATION_DIR names
    /// </summary>
    public class RecommendationSystemRepositoryTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format, with no hyphens, gives every test instance its own folder name,
        /// so tests never see each other's files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "now-recommendations-" + Guid.NewGuid().ToString("N"));
        private readonly RecommendationSystemRepository _repository = new RecommendationSystemRepository();

        public RecommendationSystemRepositoryTests()
        {
            Directory.CreateDirectory(_folder);
            // The environment variable is process-wide, so it is set only after the folder exists.
            Environment.SetEnvironmentVariable("NOW_RECOMMENDATION_DIR", _folder);
        }

        public void Dispose()
        {
            // Passing true removes the folder together with the CSV files the tests wrote.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void SummaryHasEachRecommendationAndTheLatestTime()
        {
            // The quoted Suppliers value holds a comma and must come back as one field, and the
            // second row leaves LapTime empty.
            File.WriteAllLines(Path.Combine(_folder, "calculated.csv"), new[]
            {
                "Rank,ProductName,Suppliers,ThresholdRevenue,ThresholdCount,TotalProductsPrice,Count,LapTime,AsOfDate,RecommendationId,ConfigurationId",
                "1,Red shoes,\"Acme, Shoe Co\",1000.5,10,2500.25,25,01:02:03,2026-12-01 10:00:00,11111111-0000-0000-0000-000000000001,c0000000-0000-0000-0000-000000000001",
                "2,Hats,Acme,500,5,300,3,,2026-12-02 08:30:00,11111111-0000-0000-0000-000000000002,c0000000-0000-0000-0000-000000000001",
            });

            var summary = _repository.GetRecommendationData();

            Assert.Equal(2, summary.Recommendations.Count);
            var first = summary.Recommendations[0];
            // The ProductName column is read into SaleName, and TotalProductsPrice into Revenue.
            Assert.Equal(new object[] { 1, "Red shoes", "Acme, Shoe Co", 1000.5m, 10, 2500.25m, 25, "01:02:03" },
                new object[] { first.Rank, first.SaleName, first.Suppliers, first.ThresholdRevenue, first.ThresholdCount, first.Revenue, first.Count, first.LapTime });
            Assert.Equal(Guid.Parse("11111111-0000-0000-0000-000000000001"), first.RecommendationId);
            Assert.Equal(Guid.Parse("c0000000-0000-0000-0000-000000000001"), first.ConfigurationId);
            // The AsOfDate text carries no zone, yet the parsed time must be of Utc kind.
            Assert.Equal(DateTimeKind.Utc, first.CreatedTime.Kind);
            Assert.Equal(string.Empty, summary.Recommendations[1].LapTime);
            // UtcTime must equal the later of the two AsOfDate values, which belongs to the second
            // row.
            Assert.Equal(new DateTime(2026, 12, 2, 8, 30, 0, DateTimeKind.Utc), summary.UtcTime);
        }

        [Fact]
        public void SummaryWithoutDataIsEmptyAtTheCurrentTime()
        {
            var summary = _repository.GetRecommendationData();

            Assert.Empty(summary.Recommendations);
            Assert.Equal(DateTimeKind.Utc, summary.UtcTime.Kind);
            // The range ends at a time taken after the call, so the summary time must fall within
            // the last minute.
            Assert.InRange(summary.UtcTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        }

        [Fact]
        public void ConsumersSetUpWithAndWithoutUserCohort()
        {
            Assert.Empty(_repository.GetConsumersSetUp());
            File.WriteAllLines(Path.Combine(_folder, "consumers.csv"), new[]
            {
                "Consumers,UserGroup,UserCohort,ConfigurationId",
                "homepage,new,,c0000000-0000-0000-0000-000000000001",
                "mailing,loyal,a0000000-0000-0000-0000-00000000000a,c0000000-0000-0000-0000-000000000002",
            });

            // Sorting by Consumers keeps the checks independent of the row order in the file.
            var setUp = _repository.GetConsumersSetUp().OrderBy(s => s.Consumers).ToList();

            Assert.Equal(new[] { "homepage", "mailing" }, setUp.Select(s => s.Consumers));
            Assert.Equal(new[] { "new", "loyal" }, setUp.Select(s => s.UserGroup));
            // An empty UserCohort cell must come back as null rather than as a Guid.
            Assert.Equal(new Guid?[] { null, Guid.Parse("a0000000-0000-0000-0000-00000000000a") }, setUp.Select(s => s.UserCohort));
            Assert.Equal(Guid.Parse("c0000000-0000-0000-0000-000000000002"), setUp[1].ConfigurationId);
        }
    }
}
