/*
 * Defines the shapes the sales measure repositories share: a row contract with its time slot and
 * revenue-and-cogs pairs, a bundle of current, budget and last-year rows with their slots, the
 * tree and flash result types, an object filter, and enums that choose the period, the grouping
 * and the measure. The data source, tree and flash types carry no logic; callers fill them and
 * read them back.
 */
using System.Collections.Generic;

namespace Now.Entities.Measure
{
    /// <summary>
    /// One row of sales measures
    /// </summary>
    public interface ISummaryData
    {
        TimeData Date { get; set; }
        string Group { get; set; }
        string Site { get; set; }
        string Region { get; set; }
        string StockLocation { get; set; }
        string StockType { get; set; }
        string TeamCountry { get; set; }
        string Team { get; set; }
        /// <summary>
        /// FinanceData is a struct, so each getter returns a copy: row.Total.Revenue = x does not
        /// compile, and a change means reading the pair, editing it and assigning it back.
        /// </summary>
        FinanceData Total { get; set; }
        FinanceData Items { get; set; }
        FinanceData Delivery { get; set; }
        decimal Returns { get; set; }
        decimal Refunds { get; set; }
        decimal RefundsUFF { get; set; }
        decimal RefundsOther { get; set; }
        int Invoices { get; set; }
        int Orders { get; set; }
        int Buyers { get; set; }
    }

    /// <summary>
    /// Time slot of a measure; Key names the slot (yyyy-MM, yyyy-ww or yyyy-MM-dd)
    /// </summary>
    public class TimeData
    {
        public int Year { get; set; }
        public int Month { get; set; }
        public int Week { get; set; }
        public int Day { get; set; }
        public string Key { get; set; }
    }

    public struct FinanceData
    {
        public decimal Revenue { get; set; }
        public decimal Cogs { get; set; }
    }

    /// <summary>
    /// Current, budget and last year rows with their time slots
    /// </summary>
    public struct MeasureDataSource
    {
        /// <summary>
        /// Being a struct, a default MeasureDataSource has all three row sequences and all three
        /// slot arrays null, and assigning it copies only these references.
        /// </summary>
        public IEnumerable<ISummaryData> Current { get; set; }
        public IEnumerable<ISummaryData> Budget { get; set; }
        public IEnumerable<ISummaryData> LastYear { get; set; }
        public TimeData[] CurrentTime { get; set; }
        public TimeData[] BudgetTime { get; set; }
        public TimeData[] LastYearTime { get; set; }
    }

    public class MeasureTreeNode
    {
        /// <summary>
        /// Nodes is created here and its setter is private, so a constructed node always has a list
        /// to add children to; Filter defaults to null.
        /// </summary>
        public MeasureTreeNode(string name, string filter = null)
        {
            Name = name;
            Filter = filter;
            Nodes = new List<MeasureTreeNode>();
        }

        public string Name { get; set; }
        public string Filter { get; set; }
        /// <summary>
        /// Typed object, so readers cast it; the example program casts it to object[].
        /// </summary>
        public object Data { get; set; }
        public List<MeasureTreeNode> Nodes { get; private set; }
    }

    public static class MeasureLabels
    {
        public const string Budget = "Budget";
        public const string LastYear = "Last year";
        public const string DiffValue = "Diff";
        public const string DiffPercentage = "Diff %";
        public const string Yoy = "YoY %";
    }

    public class MeasureFlashData
    {
        public string Title { get; set; }
        /// <summary>
        /// The example program pairs Labels[i] with row i of each node's Data.
        /// </summary>
        public string[] Labels { get; set; }
        public MeasureFlashNode[] Nodes { get; set; }
    }

    public class MeasureFlashNode
    {
        public string Title { get; set; }
        public string[] Labels { get; set; }
        public List<object[]> Data { get; set; }
    }

    /// <summary>
    /// Narrows the measures to one region, site, stock location, stock type, team or team country
    /// </summary>
    public class MeasureObjectFilter
    {
        public string Region { get; set; }
        public string Site { get; set; }
        public string StockLocation { get; set; }
        public string StockType { get; set; }
        public string Team { get; set; }
        public string TeamCountry { get; set; }
    }

    public enum MeasureSummaryPeriods
    {
        /// <summary>
        /// Monthly is 0, the default of an unset period.
        /// </summary>
        Monthly,
        Weekly,
        Daily
    }

    public enum MeasureSummaryGrouppingTypes
    {
        /// <summary>
        /// None is 0 and the default; members get implicit values in declaration order, so
        /// inserting or reordering any shifts the values after it.
        /// </summary>
        None,
        Global,
        Region,
        Site,
        StockLocation,
        StockType,
        Team,
        TeamCountry,
        Maand,
        Week,
        Day,
        Jaar,
        YearWeek,
        YearMonth
    }

    public enum MeasureDataFilters
    {
        /// <summary>
        /// Revenue is 0; values follow declaration order, so adding a member anywhere but the end
        /// changes the numbers of those after it.
        /// </summary>
        Revenue,
        Margin,
        MarginPercentage,
        ItemsRevenue,
        ItemsMarginPercentage,
        DeliveryRevenue,
        DeliveryMarginPercentage,
        Refunds,
        Returns,
        NetRevenue,
        NetMargin,
        NetMarginPercentage,
        AvgOrderValue,
        AvgPerBuyers,
        AvgPerInvoice,
        Cogs,
        ItemsCogs,
        DeliveryCogs,
        DeliveryAvgOrderValue,
        DeliveryAvgPerBuyers,
        DeliveryAvgPerInvoice,
        ItemsAvgOrderValue,
        ItemsAvgPerBuyers,
        ItemsAvgPerInvoice,
        RefundsPercentage,
        ReturnsPercentage,
        RefundsUFFPercentage,
        RefundsOtherPercentage,
        RefundsUFF,
        RefundsOther,
        Buyers,
        Orders,
        Invoices
    }
}
