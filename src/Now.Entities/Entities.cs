/*
 * Plain data shapes for dashboard figures: live revenue and order counts, dispatched and
 * consolidated orders, summaries per country, sale and consolidation location, delivery costs,
 * chart points, hourly speedometer sectors, and per-day or per-hour series. Every type only holds
 * values; none computes or checks anything. Most have public setters and start with default
 * values, while DailyPartPoint and SpeedoSectors are set once through their constructors and are
 * read-only from outside after that.
 */
using System;
using System.Collections.Generic;

namespace Now.Entities
{
    /// <summary>
    /// Unknown is first and so has value 0, the default for any unset InstantPeriods such as
    /// DispatchedOrdersForPeriod.Period.
    /// </summary>
    public enum InstantPeriods
    {
        Unknown,
        Now,
        Hour,
        Minute
    }

    /// <summary>
    /// Revenue of the period, of its last hour and of its last minute
    /// </summary>
    public class RevenueNow
    {
        /// <summary>
        /// Now is an int in HHmmss form, so leading zeros vanish: 09:05:07 is stored as 90507.
        /// </summary>
        public decimal PerDay { get; set; }
        public decimal PerHour { get; set; }
        public decimal PerMinute { get; set; }
        /// <summary>Time of the latest order as HHmmss</summary>
        public int Now { get; set; }
        public decimal Mobile { get; set; }
        public decimal Desktop { get; set; }
        public decimal AvgOrder { get; set; }
        public int OrdersCount { get; set; }
        public int ItemsCount { get; set; }
    }

    public class DispatchedOrders
    {
        /// <summary>
        /// Both counts are decimal although they count orders, unlike the int counts of
        /// DispatchedOrdersInPeriod.
        /// </summary>
        public decimal ConsolidatedOrdersCount { get; set; }
        public decimal AllOrdersCount { get; set; }
    }

    public class DispatchedOrdersForPeriod
    {
        public InstantPeriods Period { get; set; }
        /// <summary>
        /// Null until assigned; nothing ties it to Period.
        /// </summary>
        public DispatchedOrders DispatchedOrders { get; set; }
    }

    public class CountrySummary
    {
        public string ID { get; set; }
        public decimal Revenue { get; set; }
        public int Orders { get; set; }
        public int Items { get; set; }
        public int NewMembers { get; set; }
    }

    public class SaleSummary
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public decimal Revenue { get; set; }
        /// <summary>
        /// Revenue and TotalRevenue are independent values; nothing keeps one within the other.
        /// </summary>
        public decimal TotalRevenue { get; set; }
    }

    public class ConsolidationLocationSummary
    {
        public string LocationCode { get; set; }
        public int OrdersQty { get; set; }
        public int OrdersConsolidatedQty { get; set; }
        public int ConsignmentsQty { get; set; }
        public decimal Savings { get; set; }
        public int UnitsQty { get; set; }
        public decimal AvgDaysFromApprovedToDispatched { get; set; }
        public int DispatchCount { get; set; }
    }

    public class TotalDeliveryCosts
    {
        public decimal DeliveryCosts { get; set; }
        public decimal Savings { get; set; }
    }

    /// <summary>
    /// One day of the load vs revenue chart
    /// </summary>
    public class DailyPart
    {
        public string name { get; set; }
        public List<DailyPartPoint> data { get; set; }
    }

    public class DailyPartPoint
    {
        /// <summary>
        /// The constructor is the only place x and y are set; the private setters stop later
        /// changes from outside.
        /// </summary>
        public DailyPartPoint(int x, decimal y)
        {
            this.x = x;
            this.y = y;
        }

        public int x { get; private set; }
        public decimal y { get; private set; }
    }

    /// <summary>
    /// Minimum, average and maximum of one hour, for a speedometer
    /// </summary>
    public class SpeedoSectors
    {
        /// <summary>
        /// Nothing orders the three values, so min, avg and max are kept exactly as passed.
        /// </summary>
        public SpeedoSectors(int time, decimal min, decimal avg, decimal max)
        {
            Time = time;
            Min = min;
            Avg = avg;
            Max = max;
        }

        public int Time { get; private set; }
        public decimal Min { get; private set; }
        public decimal Avg { get; private set; }
        public decimal Max { get; private set; }
    }

    public class DispatchedOrdersInPeriod
    {
        public DateTime Date { get; set; }
        public int ConsolidatedOrders { get; set; }
        public int AllOrders { get; set; }
        /// <summary>
        /// Stored as given; it is not derived here from ConsolidatedOrders and AllOrders.
        /// </summary>
        public decimal Percentage { get; set; }
    }

    public class ReceivedUnitsInPeriod
    {
        public DateTime Date { get; set; }
        public int Units { get; set; }
    }

    public class DispatchedUnitsInPeriod
    {
        public DateTime Date { get; set; }
        public int Units { get; set; }
    }

    public class PickedUnitsInPeriod
    {
        public DateTime Date { get; set; }
        public int Units { get; set; }
    }

    public class PickingTimeInPeriod
    {
        public DateTime Date { get; set; }
        public decimal AvgSeconds { get; set; }
    }

    public class RevenueData
    {
        /// <summary>
        /// Each row pairs a DateTime for the hour with revenue and an order count.
        /// </summary>
        public DateTime Hour { get; set; }
        public decimal Revenue { get; set; }
        public int Orders { get; set; }
    }

    public class RegistrationData
    {
        public DateTime Hour { get; set; }
        public int Registrations { get; set; }
    }
}
