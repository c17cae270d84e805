/*
 * Holds recommendation results: a summary pairs a list of ranked raw items with a UTC timestamp,
 * and a setup item ties a configuration id to consumers, a user group and an optional cohort. Both
 * item types carry a ConfigurationId.
 */
using System;
using System.Collections.Generic;

namespace Now.Entities.Recommendations
{
    public class RecommendationSummary
    {
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public List<RecommendationRawDataItem> Recommendations { get; set; }
        public DateTime UtcTime { get; set; }
    }

    public class RecommendationRawDataItem
    {
        public int Rank { get; set; }
        public string SaleName { get; set; }
        public string Suppliers { get; set; }
        public decimal ThresholdRevenue { get; set; }
        public int ThresholdCount { get; set; }
        public decimal Revenue { get; set; }
        public int Count { get; set; }
        /// <summary>hh:mm:ss, empty when unknown</summary>
        public string LapTime { get; set; }
        public DateTime CreatedTime { get; set; }
        public Guid RecommendationId { get; set; }
        public Guid ConfigurationId { get; set; }
    }

    public class ConsumersSetUpDataItem
    {
        public Guid ConfigurationId { get; set; }
        public string Consumers { get; set; }
        public string UserGroup { get; set; }
        /// <summary>
        /// Nullable, so a setup item may have no cohort.
        /// </summary>
        public Guid? UserCohort { get; set; }
    }
}
