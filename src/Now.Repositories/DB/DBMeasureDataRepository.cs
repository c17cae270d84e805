/*
 * Reads dashboard statistics from a SQL Server database by running stored procedures through
 * DapperHelper on the base class's MainConnection, then maps the returned rows into entity types.
 * Many period-based reads choose between a "Short" and a "Long" procedure variant through
 * GetShortLongName, depending on how many whole days the period spans. Revenue chart data flows
 * from GetRevenueSeries into GetSplitRevenue or GetCumulativeRevenue. Both of those call
 * GetRevenueData, group its rows by date, and hand the result to GetSeries, which builds one point
 * series per date. The class keeps no state between calls beyond the connection string given to
 * the base constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraririxKernel.Date;
using DraririxKernel.Extensions;
using DraririxKernel.Repositories.Dapper;
using Now.Repositories.AccessEntities;
using Now.Entities;

namespace Now.Repositories.DB
{
    /// <summary>
    /// Declares no fields of its own, so each result depends only on the arguments, MainConnection
    /// and, for the revenue series, the current local clock.
    /// </summary>
    public class DBMeasureDataRepository : DBRepositoryBase, IMeasureDataRepository
    {
        /// <summary>
        /// The connection string goes straight to the base class, which exposes it as
        /// MainConnection for every query below.
        /// </summary>
        public DBMeasureDataRepository(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Returns name of parameter to select template "Short" of "Long" 
        /// </summary>
        public string GetShortLongName(string template, Period period)
        {
            // TimeSpan.Days counts whole days only, so any period shorter than 2 days picks
            // "Short". For example, 1 day 23 hours gives Days = 1 and picks "Short", while 48
            // hours gives Days = 2 and picks "Long". The chosen word and the template are passed
            // to F.
            return template.F(period.Duration.Days > 1 ? "Long" : "Short");
        }

        public string GetRepositoryState()
        {
            // Looks up the database that MainConnection points at by its name. FirstOrDefault
            // returns null when sys.databases has no matching row.
            return DapperHelper.ExecuteQuery<string>(MainConnection,
                "SELECT state_desc FROM sys.databases WHERE name = @name", new { name = MainConnection.Database }).FirstOrDefault();
        }

        #region Consolidation

        public IEnumerable<DispatchedOrdersForPeriod> GetDispatchedOrdersStats(DateTime dateFrom, DateTime dateTo)
        {
            // The capacity of 3 matches the three tags mapped below, but the list still grows if
            // the procedure returns more rows.
            var result = new List<DispatchedOrdersForPeriod>(3);
            var list = DapperHelper.ExecuteProcedure<DispatchedOrdersRow>(MainConnection, "DispatchedOrdersForPeriod",
                new { dateFrom, dateTo });
            result.AddRange(from row in list let t = row.t.ToLower() select new DispatchedOrdersForPeriod
                {
                    // Tags are compared after lower-casing: "now" maps to Now, "m" to Hour and "s"
                    // to Minute. Any other tag becomes Unknown rather than being dropped, so the
                    // output has exactly one entry per procedure row.
                    Period = t == "now" ? InstantPeriods.Now : (t == "m" ? InstantPeriods.Hour : (t == "s" ? InstantPeriods.Minute : InstantPeriods.Unknown)),
                    DispatchedOrders = new DispatchedOrders
                    {
                        ConsolidatedOrdersCount = row.consolidatedOrdersCount,
                        AllOrdersCount = row.allOrdersCount,
                    }
                });
            return result;
        }


        /// <summary>
        /// Calls the same procedure as the range overload but sends only a single dt value, which
        /// is null when the caller omits it. The row mapping is copied from the overload above, so
        /// a change to the tag mapping must be made in both places.
        /// </summary>
        public IEnumerable<DispatchedOrdersForPeriod> GetDispatchedOrdersStats(DateTime? dt = null)
        {
            var result = new List<DispatchedOrdersForPeriod>(3);
            var list = DapperHelper.ExecuteProcedure<DispatchedOrdersRow>(MainConnection, "DispatchedOrdersForPeriod",
                new { dt });
            result.AddRange(from row in list let t = row.t.ToLower() select new DispatchedOrdersForPeriod
            {
                Period = t == "now" ? InstantPeriods.Now : (t == "m" ? InstantPeriods.Hour : (t == "s" ? InstantPeriods.Minute : InstantPeriods.Unknown)),
                DispatchedOrders = new DispatchedOrders
                {
                    ConsolidatedOrdersCount = row.consolidatedOrdersCount,
                    AllOrdersCount = row.allOrdersCount,
                }
            });
            return result;
        }

        public IEnumerable<DispatchedOrdersInPeriod> GetDispatchedOrdersByDate(string interval)
        {
            // This is the only interval query here that passes the extra argument 120 to
            // DapperHelper. The interval string is forwarded unchanged.
            return DapperHelper.ExecuteProcedure<DispatchedOrdersInPeriod>(MainConnection, "Consolidation_StatsPercCoOrdersByDateMonthPeriod", new { interval }, 120);
        }

        #endregion

        #region DistributionCenter

        public IEnumerable<ReceivedUnitsInPeriod> GetReceivedUnitsStatistics(string interval)
        {
            // Returns the procedure rows as mapped by Dapper, with no reshaping or sorting.
            return DapperHelper.ExecuteProcedure<ReceivedUnitsInPeriod>(MainConnection,
                "DistributionCenter_ReceivingStatsByDateMonthPeriod", new { interval });
        }

        public IEnumerable<DispatchedUnitsInPeriod> GetDispatchedUnitsStatistics(string interval)
        {
            return DapperHelper.ExecuteProcedure<DispatchedUnitsInPeriod>(MainConnection,
                "DistributionCenter_DispatchStatsByDateMonthPeriod", new { interval });
        }

        /// <summary>
        /// Maps each per-location row field by field into a summary and returns the summaries
        /// sorted by Savings, highest first.
        /// </summary>
        public IEnumerable<ConsolidationLocationSummary> GetConsolidationLocationStatistics(DateTime dateFrom,
            DateTime dateTo)
        {
            var result = new List<ConsolidationLocationSummary>();
            var locationStatistic = DapperHelper.ExecuteProcedure<ConsolidationLocationStatistic>(MainConnection,
                "ConsolidationStatisticPerLocation",
                new
                {
                    dateFrom,
                    dateTo,
                });
            // When the procedure returns no rows, the result stays empty and an empty array is
            // returned rather than null.
            if (locationStatistic.IsAny())
            {
                result.AddRange(locationStatistic.Select(s => new ConsolidationLocationSummary
                {
                    LocationCode = s.locationCode,
                    OrdersQty = s.ordersQty,
                    OrdersConsolidatedQty = s.ordersConsolidatedQty,
                    ConsignmentsQty = s.consignmentsQty,
                    Savings = s.savings,
                    UnitsQty = s.unitsQty,
                    AvgDaysFromApprovedToDispatched = s.avgDaysFromApprovedToDispatched,
                    DispatchCount = s.dispatchCount,
                }));
            }
            // ToArray materializes the sorted sequence, so callers get a fixed snapshot instead of
            // a deferred query.
            return result.OrderByDescending(s => s.Savings).ToArray();
        }

        #endregion //DistributionCenter

        #region Delivery

        public TotalDeliveryCosts GetTotalDeliveryCosts()
        {
            // The procedure takes no parameters. When it returns no row, the method returns null.
            var deliveryCosts = DapperHelper.ExecuteProcedure<TotalDeliveryCosts>(MainConnection, "DeliveryCost_GetTotalDeliveryCosts", null);
            return deliveryCosts.FirstOrDefault();
        }

        #endregion

        #region Measure Data

        public DispatchData GetDispatchData(Period period, string locationCode = null)
        {

            // Because the procedure name comes from GetShortLongName, the Short and Long variants
            // must accept the same three parameters. A null locationCode is sent as null.
            return DapperHelper.ExecuteProcedure<DispatchData>(MainConnection,
                            GetShortLongName("DispatchFor{0}Period", period),
                            new { dateFrom = period.StrictFrom, dateTo = period.StrictTo, locationCode }).FirstOrDefault();
        }

        /// <summary>
        /// Builds the basic revenue figures from tagged rows, and when isFull is set also adds
        /// order statistics from a second procedure. The tag handling matches GetBasicRevenueNow,
        /// so the two must be kept in step.
        /// </summary>
        public RevenueNow GetRevenueNow(Period period, bool isFull)
        {
            var result = new RevenueNow();
            var list = DapperHelper.ExecuteProcedure<RevenueNowRow>(MainConnection,
                GetShortLongName("RevenueFor{0}Period", period),
                new
                {
                    dateFrom = period.StrictFrom,
                    dateTo = period.StrictTo,
                });
            foreach (var row in list)
            {
                // Tags are compared case-sensitively here, unlike in GetDispatchedOrdersStats.
                // Unmatched tags are ignored, and a later row with the same tag overwrites the
                // earlier value.
                switch (row.t)
                {
                    case "m":
                        result.PerHour = row.rev;
                        break;
                    case "s":
                        result.PerMinute = row.rev;
                        break;
                    case "now":
                        result.PerDay = row.rev;
                        // Keeps only the fractional part of dt, scaled to six digits and truncated
                        // by the int cast. For example, dt = 5.123456 gives 0.123456 × 1,000,000 =
                        // 123456.
                        result.Now = (int)((row.dt - decimal.Truncate(row.dt)) * 1000000);
                        break;
                }
            }

            // With isFull false, the result equals what GetBasicRevenueNow returns and the second
            // procedure is never called.
            if (!isFull) return result;
            var orderStatistics = DapperHelper.ExecuteProcedure<OrderStatistics>(MainConnection, "RevenueOnTime",
                new {dateFrom = period.StrictFrom, dateTo = period.StrictTo})
                .FirstOrDefault();
            // When RevenueOnTime returns no row, the order fields keep their defaults while the
            // revenue figures above are still returned.
            if (null == orderStatistics)
                return result;
            // Rows with origin_not_0 feed Mobile and rows with origin_0 feed Desktop.
            result.Mobile = orderStatistics.origin_not_0;
            result.Desktop = orderStatistics.origin_0;
            result.AvgOrder = orderStatistics.avg_order;
            result.OrdersCount = orderStatistics.qty_orders;
            result.ItemsCount = orderStatistics.qty_items;
            return result;
        }

        /// <summary>
        /// Runs the same procedure and the same tag mapping as the first half of GetRevenueNow,
        /// without the order statistics call.
        /// </summary>
        public RevenueNow GetBasicRevenueNow(Period period)
        {
            var result = new RevenueNow();
            var list = DapperHelper.ExecuteProcedure<RevenueNowRow>(MainConnection,
                GetShortLongName("RevenueFor{0}Period", period),
                new
                    {
                        dateFrom = period.StrictFrom,
                        dateTo = period.StrictTo,
                    });
            foreach (var row in list)
            {
                switch (row.t)
                {
                    case "m":
                        result.PerHour = row.rev;
                        break;
                    case "s":
                        result.PerMinute = row.rev;
                        break;
                    case "now":
                        result.PerDay = row.rev;
                        result.Now = (int)((row.dt - decimal.Truncate(row.dt))*1000000);
                        break;
                }
            }
            return result;
        }

        public IEnumerable<Entities.CountrySummary> GetCountriesStatistics(Period period)
        {
            var result = new List<Entities.CountrySummary>();
            var countryStatistic = DapperHelper.ExecuteProcedure<CountryStatistic>(MainConnection,
                "StatisticPerCountry",
                new { dateFrom = period.StrictFrom, dateTo = period.StrictTo });
            if (countryStatistic.IsAny())
            {
                // Country IDs are lower-cased, and the single code "as" is replaced by "oz". All
                // other codes pass through lower-cased. Results are ordered by revenue, highest
                // first.
                result.AddRange(countryStatistic.Select(s => new Entities.CountrySummary
                {
                    ID = s.countryID.ToLower() == "as" ? "oz" : s.countryID.ToLower(),
                    Revenue = s.revenue,
                    Orders = s.orders,
                    Items = s.items,
                    NewMembers = s.users,
                }));
            }
            return result.OrderByDescending(s => s.Revenue).ToArray();
        }

        public IEnumerable<Entities.SaleSummary> GetSalesStatistics(Period period)
        {
            var result = new List<Entities.SaleSummary>();
            var saleStatistic = DapperHelper.ExecuteProcedure<SaleStatistics>(MainConnection,
                "StatisticPerSale",
                new { dateFrom = period.StrictFrom, dateTo = period.StrictTo });
            if (saleStatistic.IsAny())
            {
                result.AddRange(saleStatistic.Select(s => new Entities.SaleSummary
                {
                    ID = s.saleID,
                    Name = s.name,
                    Revenue = s.revenue_period,
                    TotalRevenue = s.revenue_all,
                }));
            }

            // Sorting uses Revenue, which holds the period revenue, not TotalRevenue.
            return result.OrderByDescending(s => s.Revenue).ToArray();
        }

        /// <summary>
        /// Gets data for load vs revenue chart
        /// </summary>
        /// <param name="accrual"></param>
        /// <param name="country"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
        public IEnumerable<Entities.DailyPart> GetRevenueSeries(bool accrual, string country, byte? origin)
        {
            // accrual selects cumulative rather than per-slot revenue. Both branches cover the
            // same seven-day window and produce one series per date.
            return GetSeries(accrual ? GetCumulativeRevenue(country, origin) : GetSplitRevenue(country, origin));
        }

        private IEnumerable<Entities.DailyPart> GetSeries(IDictionary<DateTime, MeasureData> src)
        {
            // The capacities 8 and 25 are starting sizes only. Every series gets a leading (0, 0)
            // point before the procedure's points, so each line starts at the origin. Series
            // follow the enumeration order of the source dictionary.
            var result = new List<Entities.DailyPart>(8);
            foreach (var e in src)
            {
                var name = e.Value.Name;
                var points = new List<Entities.DailyPartPoint>(25) { new Entities.DailyPartPoint(0, 0) };

                points.AddRange(e.Value.Data.Select(p => new Entities.DailyPartPoint(p.Key, p.Value)));

                result.Add(new Entities.DailyPart
                {
                    name = name,
                    data = points
                });
            }

            return result;
        }

        private IDictionary<DateTime, MeasureData> GetSplitRevenue(string country, byte? origin)
        {
            var result = new Dictionary<DateTime, MeasureData>();
            foreach (var e in GetRevenueData(false, country, origin))
            {
                // The first row for a date creates its MeasureData, and later rows for the same
                // date add their Time/SumValue pair to it. GetCumulativeRevenue differs from this
                // method only in the accrual flag it passes.
                if (!result.ContainsKey(e.Date))
                {
                    result.Add(e.Date, new MeasureData { Date = e.Date });
                }
                result[e.Date].Data.Add(e.Time, e.SumValue);
            }
            return result;
        }

        private IDictionary<DateTime, MeasureData> GetCumulativeRevenue(string country, byte? origin)
        {
            var result = new Dictionary<DateTime, MeasureData>();
            foreach (var e in GetRevenueData(true, country, origin))
            {
                if (!result.ContainsKey(e.Date))
                {
                    result.Add(e.Date, new MeasureData { Date = e.Date });
                }
                result[e.Date].Data.Add(e.Time, e.SumValue);
            }
            return result;
        }

        private IEnumerable<MeasureRawData> GetRevenueData(bool accrual, string country, byte? origin)
        {
            // A blank or whitespace-only country is turned into null, so it selects the same
            // branch as a missing country.
            country = country.IsNullOrTrimEmpty() ? null : country;
            object parameters;
            string procedureTemplate;
            // origin takes precedence over country: with an origin set, the by-origin procedure is
            // used even when country is null. The window runs from midnight seven days ago to
            // today's midnight, in local time.
            if (origin != null)
            {
                procedureTemplate = "{0}RevenueByCountryByOrigin";
                parameters = new { dateFrom = DateTime.Now.Date.AddDays(-7), dateTo = DateTime.Now.Date, country, origin };
            }
            else if (country.IsNotNullOrTrimEmpty())
            {
                procedureTemplate = "{0}RevenueByCountry";
                parameters = new { dateFrom = DateTime.Now.Date.AddDays(-7), dateTo = DateTime.Now.Date, country };
            }
            else
            {
                procedureTemplate = "{0}Revenue";
                parameters = new { dateFrom = DateTime.Now.Date.AddDays(-7), dateTo = DateTime.Now.Date };
            }
            // accrual chooses "Cumulative" or "Split" as the argument passed to F, together with
            // the template picked above.
            return DapperHelper.ExecuteProcedure<MeasureRawData>(MainConnection,procedureTemplate.F(accrual ? "Cumulative" : "Split"),parameters  );
        }

        /// <summary>
        /// Gets data for speedometers
        /// </summary>
        public Dictionary<int, SpeedoSectors> GetRevenueSectors(DateTime date)
        {
            var intDate = date.ToIntDateTime();
            // Dictionary keys are the procedure's time minus one, for example time 1 gives key 0
            // and time 24 gives key 23. The sector receives the same shifted value. ToDictionary
            // throws on duplicate times.
            return DapperHelper.ExecuteProcedure<SpeedoStats>(MainConnection,
                "HourlyRevenueStat", new
                    {
                        dt = intDate.Date,
                    }).ToDictionary(s => s.time - 1,
                                                                                           s =>
                                                                                           new SpeedoSectors(s.time - 1,
                                                                                                             s.min,
                                                                                                             s.avg,
                                                                                                             s.max));
        }

        public Dictionary<int, SpeedoSectors> GetOrderVouchersSectors(DateTime date)
        {
            var intDate = date.ToIntDateTime();
            // Unlike GetRevenueSectors, keys here use time unshifted, so callers cannot assume the
            // two dictionaries share indexing.
            return DapperHelper.ExecuteProcedure<SpeedoStats>(MainConnection,
                "HourlyOrderVoucherStat", new { dt = intDate.Date }).ToDictionary(s => s.time,
                                                                                                 s =>
                                                                                                 new SpeedoSectors(
                                                                                                     s.time,
                                                                                                     s.min,
                                                                                                     s.avg,
                                                                                                     s.max));
        }

        public Dictionary<int, SpeedoSectors> GetRefundsSectors(DateTime date)
        {
            var intDate = date.ToIntDateTime();
            // Uses unshifted time keys, like the voucher sectors. Duplicate times in the procedure
            // output make ToDictionary throw.
            return DapperHelper.ExecuteProcedure<SpeedoStats>(MainConnection,
                "HourlyRefundsStat", new
                    {
                        dt = intDate.Date,
                    }).ToDictionary(s => s.time, s => new SpeedoSectors(s.time, s.min, s.avg, s.max));
        }

        #endregion
        
        #region Logistics

        public ReceivingData GetReceivingData(Period period, string stockType = null, string locationCode = null)
        {
            // stockType and locationCode are sent as null when omitted. Only the first row is
            // used, and the method returns null when there is none.
            return DapperHelper.ExecuteProcedure<ReceivingData>(MainConnection,
                            GetShortLongName("ReceivingFor{0}Period", period),
                            new
                            {
                                dateFrom = period.StrictFrom,
                                dateTo = period.StrictTo,
                                stockType,
                                locationCode,
                            }).FirstOrDefault();
        }

        public PickingData GetPickingData(Period period, string locationCode = null)
        {
            // Only the first row is used, and the method returns null when the procedure returns
            // nothing.
            return DapperHelper.ExecuteProcedure<PickingData>(MainConnection,
                            GetShortLongName("PickingFor{0}Period", period),
                            new
                            {
                                dateFrom = period.StrictFrom,
                                dateTo = period.StrictTo,
                                locationCode,
                            }).FirstOrDefault();
        }

        public IEnumerable<PickedUnitsInPeriod> GetPickedUnitsStatistics(string interval)
        {
            return DapperHelper.ExecuteProcedure<PickedUnitsInPeriod>(MainConnection,
                "DistributionCenter_PickingStatsByDateMonthPeriod", new { interval });
        }

        public IEnumerable<PickingTimeInPeriod> GetPickingTimeStatistics(string interval)
        {
            return DapperHelper.ExecuteProcedure<PickingTimeInPeriod>(MainConnection,
                "DistributionCenter_PickingTimeStatsByDateMonthPeriod", new { interval });
        }
        #endregion //Logistics

        #region Revenue And Registration

        public IEnumerable<RevenueData> GetHourRevenue(Period period)
        {
            // Returns every row bounded by the period's StrictFrom and StrictTo values, without
            // grouping or sorting.
            return DapperHelper.ExecuteProcedure<RevenueData>(MainConnection, "GetHourRevenue", new { dateFrom = period.StrictFrom, dateTo = period.StrictTo });
        }


        public IEnumerable<RegistrationData> GetHourRegistrations(Period period)
        {
            return DapperHelper.ExecuteProcedure<RegistrationData>(MainConnection, "GetHourRegistrations", new { dateFrom = period.StrictFrom, dateTo = period.StrictTo });
        }

        #endregion //Revenue And Registration
    }
}
