/*
 * Plain data holders for statistics results: per-country sales and vouchers, consolidation per
 * location, distribution-center picking, receiving and dispatch figures, revenue and measure time
 * series, per-sale revenue and costs, and min/avg/max values per time. Picking, receiving and
 * dispatch types inherit staff and work-hour totals from one shared base class. Apart from
 * settable properties, the only logic is the ToString overrides on the row types and the day label
 * that MeasureData derives from its date.
 */
using System.Collections.Generic;

namespace Now.Repositories.AccessEntities
{
    class CountryStatistic
    {
        public string countryID { get; set; }
        public decimal revenue { get; set; }
        public int orders { get; set; }
        public int items { get; set; }
        public int users { get; set; }
    }

    internal class ConsolidationLocationStatistic
    {
        public string locationCode { get; set; }
        public int ordersQty { get; set; }
        public int ordersConsolidatedQty { get; set; }
        public int consignmentsQty { get; set; }
        public decimal savings { get; set; }
        public int unitsQty { get; set; }
        public decimal avgDaysFromApprovedToDispatched { get; set; }
        public int dispatchCount { get; set; }
    }

    class CountryVoucherData
    {
        public string countryID { get; set; }
        public int voucherType { get; set; }
        public decimal used { get; set; }
        public int count { get; set; }
    }

    /// <summary>
    /// Shared by DispatchData, PickingData and ReceivingData, so all three carry the same staff and
    /// work-hour totals next to their own quantity pair.
    /// </summary>
    public class DistributionCenterBase
    {
        public int staffQtyUsedTotal { get; set; }
        public int workHoursTotal { get; set; }
    }

    public class DispatchData : DistributionCenterBase
    {
        public int consignmentsDispatchedQty { get; set; }
        public int consignmentsDispatchedQtyTotal { get; set; }
    }

    class DispatchedOrdersRow
    {
        public string t { get; set; }
        public decimal consolidatedOrdersCount { get; set; }
        public decimal allOrdersCount { get; set; }

        public override string ToString()
        {
            return string.Format("(t={0}, consolidated={1}, nonconsolidated={2}", t, consolidatedOrdersCount, allOrdersCount);
        }
    }

    class MeasureData
    {
        /// <summary>
        /// Data is created here and its setter is private, so callers fill the existing dictionary
        /// rather than replacing it, and it is never null after construction.
        /// </summary>
        public MeasureData()
        {
            Data = new Dictionary<int, decimal>();
        }

        /// <summary>
        /// Compares only the date parts against the local clock, so the time of day on Date is
        /// ignored. For example, if today is Wednesday, a Tuesday date gives "Yesterday" and a
        /// Monday date gives "Monday". Future dates also get a weekday name.
        /// </summary>
        public string Name
        {
            get
            {
                if (System.DateTime.Now.Date == Date.Date)
                    return "Today";
                if (System.DateTime.Now.Date.AddDays(-1) == Date.Date)
                    return "Yesterday";
                return Date.DayOfWeek.ToString();
            }
        }

        public System.DateTime Date { get; set; }
        public Dictionary<int, decimal> Data { get; private set; }
    }

    class MeasureRawData
    {
        public System.DateTime Date { get; set; }
        public int Time { get; set; }
        public decimal SumValue { get; set; }
        public int CountValue { get; set; }
    }

    public class PickingData : DistributionCenterBase
    {
        public int pickedQty { get; set; }
        public int pickedQtyTotal { get; set; }
    }

    public class ReceivingData : DistributionCenterBase
    {
        public int receivedQty { get; set; }
        public int receivedQtyTotal { get; set; }
    }

    class RevenueNowRow
    {
        public string t { get; set; }
        public decimal dt { get; set; }
        public decimal rev { get; set; }

        public override string ToString()
        {
            return string.Format("(t={0}, dt={1}, rev={2})", t, dt, rev);
        }
    }

    class RevenueTimeRow
    {
        public System.DateTime t { get; set; }
        public decimal now { get; set; }

        public override string ToString()
        {
            return string.Format("(t={0}, now={1}", t, now);
        }
    }

    class SaleStatistics
    {
        public System.Guid saleID { get; set; }
        public string name { get; set; }
        public decimal revenue_period { get; set; }
        public decimal revenue_all { get; set; }
    }

    /// <summary>
    /// Inherits the sale's identity and revenue fields and adds cost figures for the period and in
    /// total.
    /// </summary>
    class SaleItemsStatistics : SaleStatistics
    {
        public decimal costs_period { get; set; }
        public decimal total_costs { get; set; }
    }

    public class SpeedoStats
    {
        public int time { get; set; }
        public decimal min { get; set; }
        public decimal avg { get; set; }
        public decimal max { get; set; }
    }
}
