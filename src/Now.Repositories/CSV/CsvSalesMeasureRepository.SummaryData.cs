/*
 * Turns one raw data point into a typed sales summary record, and lists the distinct group labels
 * that summaries can be split by. GetSummaryData reads named columns from a point through
 * MeasureCalculations helpers and nests them into date, location, team and finance parts.
 * GetSummaryGroups works on the summaries already held in a data source's Current collection and
 * picks out the field that matches the requested grouping.
 */
using DraririxKernel.Extensions;
using Now.Entities.Measure;
using System.Collections.Generic;
using System.Linq;

namespace Now.Repositories.CSV
{
    /// <summary>
    /// Repository for SALES calculations on Csv stack.
    /// </summary>
    public partial class CsvSalesMeasureRepository : CsvBaseMeasureRepository
    {
        /// <summary>
        /// Gets the summary data from data point.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <returns></returns>
        protected override ISummaryData GetSummaryData(DraririxKernel.Dataspace.DataPoint p)
        {
            // Each property is filled from a fixed column name, so renaming a column in the source
            // data means changing the matching string here. The site is stored as the name that
            // CsvSitesLookup gives for the point's "com" code, not as the code itself.
            return new CsvSummaryData()
            {
                Date = new TimeData
                {
                    Year = MeasureCalculations.GetDataPointInt(p, "year"),
                    Month = MeasureCalculations.GetDataPointInt(p, "month"),
                    Day = MeasureCalculations.GetDataPointInt(p, "day"),
                    Week = MeasureCalculations.GetDataPointInt(p, "week")
                },
                Site = CsvSitesLookup.Instance.GetNameByCode(MeasureCalculations.GetDataPointString(p, "com")),
                Region = MeasureCalculations.GetDataPointString(p, "region"),
                StockLocation = MeasureCalculations.GetDataPointString(p, "stock_location"),
                StockType = MeasureCalculations.GetDataPointString(p, "stocktype"),
                TeamCountry = MeasureCalculations.GetDataPointString(p, "team_country"),
                Team = MeasureCalculations.GetDataPointString(p, "team"),
                Total = new FinanceData
                {
                    Revenue = MeasureCalculations.GetDataPointDecimal(p, "total_revenue"),
                    Cogs = MeasureCalculations.GetDataPointDecimal(p, "total_COGS")
                },
                Items = new FinanceData
                {
                    Revenue = MeasureCalculations.GetDataPointDecimal(p, "item_revenue"),
                    Cogs = MeasureCalculations.GetDataPointDecimal(p, "item_COGS")
                },
                Delivery = new FinanceData
                {
                    Revenue = MeasureCalculations.GetDataPointDecimal(p, "delivery_revenue"),
                    Cogs = MeasureCalculations.GetDataPointDecimal(p, "delivery_COGS")
                },
                Returns = MeasureCalculations.GetDataPointDecimal(p, "returns"),
                Refunds = MeasureCalculations.GetDataPointDecimal(p, "refunds"),
                RefundsUFF = MeasureCalculations.GetDataPointDecimal(p, "UFF_refunds"),
                RefundsOther = MeasureCalculations.GetDataPointDecimal(p, "other_refunds"),
                Invoices = MeasureCalculations.GetDataPointInt(p, "invoices"),
                Buyers = MeasureCalculations.GetDataPointInt(p, "buyers"),
                Orders = MeasureCalculations.GetDataPointInt(p, "orders")
            };
        }

        /// <summary>
        /// Gets the summary groups.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="groupping">The groupping.</param>
        /// <param name="global">The global.</param>
        /// <returns></returns>
        private static IEnumerable<string> GetSummaryGroups(MeasureDataSource dataSource,
            MeasureSummaryGrouppingTypes groupping, MeasureTreeNode global = null)
        {
            // Each field-based case drops null or blank values and removes repeats, so it yields
            // one label per group.
            switch (groupping)
            {
                case MeasureSummaryGrouppingTypes.Region:
                    // The query is deferred, so it runs only when the caller enumerates it and
                    // sees Current as it stands at that time. For regions EU, EU and US it yields
                    // EU and US.
                    return (from p in dataSource.Current
                           where p.Region.IsNotNullOrTrimEmpty()
                           select p.Region).Distinct();
                case MeasureSummaryGrouppingTypes.Site:
                    return (from p in dataSource.Current
                           where p.Site.IsNotNullOrTrimEmpty()
                           select p.Site).Distinct();
                case MeasureSummaryGrouppingTypes.StockLocation:
                    return (from p in dataSource.Current
                           where p.StockLocation.IsNotNullOrTrimEmpty()
                           select p.StockLocation).Distinct();
                case MeasureSummaryGrouppingTypes.StockType:
                    return (from p in dataSource.Current
                           where p.StockType.IsNotNullOrTrimEmpty()
                           select p.StockType).Distinct();
                case MeasureSummaryGrouppingTypes.Team:
                    return (from p in dataSource.Current
                           where p.Team.IsNotNullOrTrimEmpty()
                           select p.Team).Distinct();
                case MeasureSummaryGrouppingTypes.TeamCountry:
                    return (from p in dataSource.Current
                           where p.TeamCountry.IsNotNullOrTrimEmpty()
                           select p.TeamCountry).Distinct();
                case MeasureSummaryGrouppingTypes.Global:
                    // Global ignores the data source and returns a single label: the given tree
                    // node's name, or "Total" when no node is passed.
                    return new[] { global != null ? global.Name : "Total" };

            }
            // Grouping types without a case reach here and get null rather than an empty sequence,
            // so callers must check for null before enumerating.
            return null;
        }
    }
}
