/*
 * Tests DBMeasureDataRepository against a live PostgreSQL database through Npgsql and Dapper. Each
 * data test first calls Insert, which empties every table the tests use in the same command as its
 * inserts, so a test sees only its own rows and serial ids start again at 1. Expected values are
 * sums, counts and averages worked out by hand from those rows, mostly for the morning of 2 March
 * 2026. The database is state shared by all tests, which relies on xUnit by default not running
 * tests of one class at the same time.
 */
using System;
using System.Linq;
using Dapper;
using DraririxKernel.Date;
using Now.Entities;
using Now.Repositories.DB;
using Npgsql;
using Xunit;

namespace Now.Tests
{
    /// <summary>
    /// Runs against the database that NOW_CONNECTION_STRING names (test.sh creates one); each test inserts its own rows
    /// </summary>
    public class DBMeasureDataRepositoryTests
    {
        /// <summary>
        /// Static, so every test instance and every repository uses the same database.
        /// </summary>
        private static readonly string ConnectionString = Environment.GetEnvironmentVariable("NOW_CONNECTION_STRING");
        /// <summary>
        /// A new repository for each test, as xUnit creates a new class instance per test.
        /// </summary>
        private readonly DBMeasureDataRepository _repository = new DBMeasureDataRepository(ConnectionString);

        // a morning of 2 March 2026: three orders in it, one after it
        private static readonly Period Morning = new Period(new DateTime(2026, 3, 2), new DateTime(2026, 3, 2, 12, 0, 0));

        /// <summary>
        /// Orders point at consignments 1 and 2, which match only because Insert restarts the
        /// identity first. Consignment 1 (L1, 11:45) holds the Shoes orders of 09:00 and 11:30, and
        /// consignment 2 (L2, 11:59:45) holds the Hats order of 11:59:30. The 13:00 order has no
        /// consignment and lies after the morning.
        /// </summary>
        private const string Orders = @"
            INSERT INTO sales VALUES ('5a1e0000-0000-0000-0000-00000000000a', 'Shoes'), ('5a1e0000-0000-0000-0000-00000000000b', 'Hats');
            INSERT INTO consignments (location_code, dispatched_at, delivery_cost, saving) VALUES
                ('L1', '2026-03-02 11:45', 5, 2), ('L2', '2026-03-02 11:59:45', 7, 0);
            INSERT INTO orders (created_at, sale_id, country, origin, revenue, items, consignment_id) VALUES
                ('2026-03-02 09:00', '5a1e0000-0000-0000-0000-00000000000a', 'NL', 0, 100, 2, 1),
                ('2026-03-02 11:30', '5a1e0000-0000-0000-0000-00000000000a', 'AS', 1, 50, 1, 1),
                ('2026-03-02 11:59:30', '5a1e0000-0000-0000-0000-00000000000b', 'NL', 2, 20, 4, 2),
                ('2026-03-02 13:00', '5a1e0000-0000-0000-0000-00000000000a', 'NL', 0, 1000, 1, NULL);";

        private static void Insert(string sql)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                // CASCADE lets the truncate get past foreign keys, and RESTART IDENTITY resets
                // serial columns so the ids of inserted rows start at 1.
                connection.Execute("TRUNCATE users, sales, orders, consignments, refunds, receipts, picks, staff_hours RESTART IDENTITY CASCADE;" + sql);
            }
        }

        [Fact]
        public void RepositoryStateIsOnline()
        {
            Assert.Equal("ONLINE", _repository.GetRepositoryState());
        }

        [Fact]
        public void RevenueNowHasThePeriodItsLastHourAndMinuteAndTheOrderStatistics()
        {
            Insert(Orders);

            var basic = _repository.GetBasicRevenueNow(Morning);
            var full = _repository.GetRevenueNow(Morning, true);

            // The whole morning is 100 + 50 + 20 = 170, the last hour from 11:00 is 50 + 20 = 70,
            // and the last minute from 11:59 is only 20.
            Assert.Equal(new[] { 170m, 70m, 20m }, new[] { basic.PerDay, basic.PerHour, basic.PerMinute });
            // Now is the time of the latest order in the period as hhmmss: 11:59:30 gives 115930,
            // not the period's end.
            Assert.Equal(115930, basic.Now);
            // The basic call leaves the order statistics at 0.
            Assert.Equal(0, basic.OrdersCount);
            Assert.Equal(new[] { 170m, 70m, 20m }, new[] { full.PerDay, full.PerHour, full.PerMinute });
            // Origin 0 counts as desktop (100) and origins 1 and 2 as mobile (50 + 20); the
            // average order is 170 / 3 = 56.67.
            Assert.Equal(new[] { 100m, 70m, 56.67m }, new[] { full.Desktop, full.Mobile, full.AvgOrder });
            Assert.Equal(3, full.OrdersCount);
            // Items are 2 + 1 + 4.
            Assert.Equal(7, full.ItemsCount);
            // Passing false leaves the order statistics out.
            Assert.Equal(0, _repository.GetRevenueNow(Morning, false).OrdersCount);
        }

        [Fact]
        public void PeriodsLongerThanADayReachTheLongFunction()
        {
            Insert(Orders);

            var twoDays = new Period(new DateTime(2026, 3, 1), new DateTime(2026, 3, 3));

            // Two days is longer than one day, so the name template gets Long.
            Assert.Equal("RevenueForLongPeriod", _repository.GetShortLongName("RevenueFor{0}Period", twoDays));
            // The whole range takes all four orders, 1000 at 13:00 included, and Now becomes
            // 130000 from that order.
            Assert.Equal(1170m, _repository.GetBasicRevenueNow(twoDays).PerDay);
            Assert.Equal(130000, _repository.GetBasicRevenueNow(twoDays).Now);
        }

        [Fact]
        public void CountryAndSaleStatisticsAreOrderedByRevenue()
        {
            Insert(Orders + @"
                INSERT INTO users (registered_at, country) VALUES ('2026-03-02 09:10', 'NL'), ('2026-03-02 09:50', 'DE'), ('2026-03-02 11:00', 'DE');");

            var countries = _repository.GetCountriesStatistics(Morning).ToList();
            var sales = _repository.GetSalesStatistics(Morning).ToList();

            // Countries are sorted by revenue, largest first, with lower-case ids; the order from
            // AS is reported under the id oz. DE appears through its two registrations alone.
            Assert.Equal(new[] { "nl", "oz", "de" }, countries.Select(c => c.ID));
            Assert.Equal(new[] { 120m, 50m, 0m }, countries.Select(c => c.Revenue));
            // nl has two orders, 100 + 20, with 2 + 4 items.
            Assert.Equal(new[] { 2, 1, 0 }, countries.Select(c => c.Orders));
            Assert.Equal(new[] { 6, 1, 0 }, countries.Select(c => c.Items));
            Assert.Equal(new[] { 1, 0, 2 }, countries.Select(c => c.NewMembers));
            Assert.Equal(new[] { "Shoes", "Hats" }, sales.Select(s => s.Name));
            Assert.Equal(new[] { 150m, 20m }, sales.Select(s => s.Revenue));
            // Shoes' total revenue includes the 1000 order at 13:00, outside the morning, while
            // its Revenue keeps to the morning: 100 + 50.
            Assert.Equal(new[] { 1150m, 20m }, sales.Select(s => s.TotalRevenue));
            Assert.Equal(Guid.Parse("5a1e0000-0000-0000-0000-00000000000a"), sales[0].ID);
        }

        [Fact]
        public void RevenueSeriesHasTodayAndTheSevenDaysBeforeSplitOrCumulative()
        {
            var today = DateTime.Now.Date;
            // The order eight days back is one day before the earliest series' day.
            Insert(string.Format(@"INSERT INTO orders (created_at, country, origin, revenue) VALUES
                ('{0:yyyy-MM-dd} 01:30', 'NL', 0, 10), ('{1:yyyy-MM-dd} 05:10', 'NL', 1, 30), ('{1:yyyy-MM-dd} 05:20', 'DE', 0, 5),
                ('{2:yyyy-MM-dd} 05:20', 'NL', 0, 99);", today, today.AddDays(-1), today.AddDays(-8)));

            var split = _repository.GetRevenueSeries(false, null, null).ToList();
            // A country of a single space still counts DE's 5 together with NL's 30, so here it
            // acts as no filter.
            var cumulative = _repository.GetRevenueSeries(true, " ", null).ToDictionary(p => p.name);
            var byCountry = _repository.GetRevenueSeries(false, "NL", null).ToDictionary(p => p.name);
            var byOrigin = _repository.GetRevenueSeries(true, "NL", 0).ToDictionary(p => p.name);

            Assert.Equal(8, split.Count);
            // The series run from seven days back to today, and the older ones are named by
            // weekday.
            Assert.Equal(today.AddDays(-7).DayOfWeek.ToString(), split[0].name);
            Assert.Equal(new[] { "Yesterday", "Today" }, split.Skip(6).Select(p => p.name));
            Assert.All(split, p => Assert.Equal(Enumerable.Range(0, 25), p.data.Select(d => d.x)));
            // Yesterday's orders at 05:10 and 05:20 give 35 at x 6, so point x holds the hour
            // before it; in split mode point 7 falls back to 0.
            Assert.Equal(35m, split[6].data[6].y);
            Assert.Equal(0m, split[6].data[7].y);
            Assert.Equal(35m, cumulative["Yesterday"].data[24].y);
            // Cumulative today: the 01:30 order shows from x 2 onward, and x 1 is still 0.
            Assert.Equal(10m, cumulative["Today"].data[2].y);
            Assert.Equal(0m, cumulative["Today"].data[1].y);
            // Country NL keeps only the 30 and drops DE's 5.
            Assert.Equal(30m, byCountry["Yesterday"].data[6].y);
            // Yesterday's NL order has origin 1, so origin 0 gets nothing from it; today's 10 has
            // origin 0.
            Assert.Equal(0m, byOrigin["Yesterday"].data[24].y);
            Assert.Equal(10m, byOrigin["Today"].data[24].y);
        }

        [Fact]
        public void SpeedometerSectorsSpanTheTwentyEightDaysBefore()
        {
            // Hour 10 gets 56 on 9 March and 28 on 8 March. The 1000 order on 10 March itself and
            // the 1000 refund on 9 February lie outside the 28 days from 10 February to 9 March.
            Insert(@"INSERT INTO orders (created_at, country, revenue, voucher_amount) VALUES
                    ('2026-03-09 10:15', 'NL', 56, 14), ('2026-03-08 10:40', 'NL', 28, 0), ('2026-03-10 10:40', 'NL', 1000, 1000),
                    ('2026-03-29 23:30', 'NL', 7, 0);
                INSERT INTO refunds VALUES ('2026-03-07 08:00', 28), ('2026-02-09 08:00', 1000);");
            var date = new DateTime(2026, 3, 10, 15, 0, 0);

            var revenue = _repository.GetRevenueSectors(date);
            var vouchers = _repository.GetOrderVouchersSectors(date);
            var refunds = _repository.GetRefundsSectors(date);

            // One sector per hour of the day, 0 to 23.
            Assert.Equal(Enumerable.Range(0, 24), revenue.Keys.OrderBy(k => k));
            // Avg spreads the hour's total over all 28 days, (56 + 28) / 28 = 3, and min is 0 from
            // the days without an order.
            Assert.Equal(new[] { 10, 0m, 3m, 56m }, new object[] { revenue[10].Time, revenue[10].Min, revenue[10].Avg, revenue[10].Max }.Select(Convert.ToDecimal));
            Assert.Equal(0m, revenue[9].Max);
            // Vouchers average 14 / 28 = 0.5.
            Assert.Equal(new[] { 0m, 0.5m, 14m }, new[] { vouchers[10].Min, vouchers[10].Avg, vouchers[10].Max });
            // The refund of 28 at 08:00 on 7 March gives 28 / 28 = 1.
            Assert.Equal(new[] { 0m, 1m, 28m }, new[] { refunds[8].Min, refunds[8].Avg, refunds[8].Max });
            // the hours stay plain after a daylight-saving switch in the session's time zone
            var afterSwitch = new DBMeasureDataRepository(ConnectionString + ";Timezone=Europe/Amsterdam").GetRevenueSectors(new DateTime(2026, 3, 30));
            // The 23:30 order on 29 March, the last of the 28 days before 30 March, is expected in
            // sector 23.
            Assert.Equal(7m, afterSwitch[23].Max);
        }

        [Fact]
        public void HourlyRevenueAndRegistrations()
        {
            Insert(Orders + @"
                INSERT INTO users (registered_at, country) VALUES ('2026-03-02 09:10', 'NL'), ('2026-03-02 09:50', 'DE'), ('2026-03-02 11:00', 'DE');");

            var revenue = _repository.GetHourRevenue(Morning).ToList();
            var registrations = _repository.GetHourRegistrations(Morning).ToList();

            // Only hours with orders appear; the 13:00 order lies outside the morning.
            Assert.Equal(new[] { 9, 11 }, revenue.Select(r => r.Hour.Hour));
            Assert.Equal(new[] { 100m, 70m }, revenue.Select(r => r.Revenue));
            Assert.Equal(new[] { 1, 2 }, revenue.Select(r => r.Orders));
            Assert.Equal(new[] { 9, 11 }, registrations.Select(r => r.Hour.Hour));
            // The registrations at 09:10 and 09:50 count together in hour 9.
            Assert.Equal(new[] { 2, 1 }, registrations.Select(r => r.Registrations));
        }

        [Fact]
        public void DispatchedOrdersAndConsolidation()
        {
            Insert(Orders);

            var atNoon = _repository.GetDispatchedOrdersStats(Morning.StrictTo).ToDictionary(s => s.Period, s => s.DispatchedOrders);
            var earlyMorning = _repository.GetDispatchedOrdersStats(Morning.StrictFrom, new DateTime(2026, 3, 2, 11, 50, 0)).ToDictionary(s => s.Period, s => s.DispatchedOrders);
            var byDay = _repository.GetDispatchedOrdersByDate("day").Single();
            var locations = _repository.GetConsolidationLocationStatistics(Morning.StrictFrom, Morning.StrictTo).ToList();
            var costs = _repository.GetTotalDeliveryCosts();

            // At noon the day has three dispatched orders, two of which share consignment 1 and so
            // count as consolidated; the hour from 11:00 holds both consignments.
            Assert.Equal(new[] { 2m, 3m }, new[] { atNoon[InstantPeriods.Now].ConsolidatedOrdersCount, atNoon[InstantPeriods.Now].AllOrdersCount });
            Assert.Equal(new[] { 2m, 3m }, new[] { atNoon[InstantPeriods.Hour].ConsolidatedOrdersCount, atNoon[InstantPeriods.Hour].AllOrdersCount });
            // The minute from 11:59 holds only consignment 2, dispatched at 11:59:45, with its
            // single order.
            Assert.Equal(new[] { 0m, 1m }, new[] { atNoon[InstantPeriods.Minute].ConsolidatedOrdersCount, atNoon[InstantPeriods.Minute].AllOrdersCount });
            // Up to 11:50 only consignment 1, dispatched at 11:45, counts for the day and the
            // hour; the minute before 11:50 has none.
            Assert.Equal(new[] { 2m, 2m, 0m }, new[] { earlyMorning[InstantPeriods.Now].AllOrdersCount, earlyMorning[InstantPeriods.Hour].AllOrdersCount, earlyMorning[InstantPeriods.Minute].AllOrdersCount });
            // Without arguments the call still gives one entry per instant period, three here.
            Assert.Equal(3, _repository.GetDispatchedOrdersStats().Count());
            Assert.Equal(new DateTime(2026, 3, 2), byDay.Date);
            // 66.67 is 2 / 3 as a percentage, rounded to two places.
            Assert.Equal(new[] { 2m, 3m, 66.67m }, new[] { byDay.ConsolidatedOrders, byDay.AllOrders, byDay.Percentage });
            Assert.Equal(new[] { "L1", "L2" }, locations.Select(l => l.LocationCode));
            // L1 has two orders, both in its one consignment, with 2 + 1 units and one dispatch.
            Assert.Equal(new[] { 2, 2, 1, 3, 1 }, new[] { locations[0].OrdersQty, locations[0].OrdersConsolidatedQty, locations[0].ConsignmentsQty, locations[0].UnitsQty, locations[0].DispatchCount });
            Assert.Equal(2m, locations[0].Savings);
            // Creation to dispatch takes 2.75 and 0.25 hours, an average of 1.5 hours or 0.0625
            // days, shown as 0.06.
            Assert.Equal(0.06m, locations[0].AvgDaysFromApprovedToDispatched);
            // Delivery costs 5 + 7 and savings 2 + 0 over all consignments.
            Assert.Equal(new[] { 12m, 2m }, new[] { costs.DeliveryCosts, costs.Savings });
        }

        [Fact]
        public void DistributionCentreDataPerLocationAndPerInterval()
        {
            // From the sums below, receipts hold time, location, a type code and quantity; picks
            // hold time, location, units and seconds; staff_hours holds date, location, activity,
            // staff and hours. The 20 and 21 March rows and the 3 March staff row lie outside the
            // morning and show only in the per-interval statistics.
            Insert(Orders + @"
                INSERT INTO receipts VALUES ('2026-03-02 08:00', 'L1', 'A', 10), ('2026-03-02 08:00', 'L1', 'B', 5),
                    ('2026-03-02 08:00', 'L2', 'A', 7), ('2026-03-20 08:00', 'L2', 'A', 3);
                INSERT INTO picks VALUES ('2026-03-02 09:00', 'L1', 10, 50), ('2026-03-02 09:00', 'L2', 5, 40), ('2026-03-21 09:00', 'L2', 1, 4);
                INSERT INTO staff_hours VALUES ('2026-03-02', 'L1', 'receiving', 3, 24), ('2026-03-02', 'L2', 'receiving', 1, 8),
                    ('2026-03-02', 'L1', 'picking', 2, 16), ('2026-03-02', 'L1', 'dispatch', 1, 6), ('2026-03-03', 'L1', 'dispatch', 9, 9);");

            var receiving = _repository.GetReceivingData(Morning, "A", "L1");
            var allReceiving = _repository.GetReceivingData(Morning);
            var picking = _repository.GetPickingData(Morning, "L1");
            var dispatch = _repository.GetDispatchData(Morning, "L2");

            // Received quantity is L1's type A only, while the totals take all receipts of the
            // morning, 10 + 5 + 7, and all receiving staff rows, 3 + 1 staff and 24 + 8 hours.
            Assert.Equal(new[] { 10, 22, 4, 32 }, new[] { receiving.receivedQty, receiving.receivedQtyTotal, receiving.staffQtyUsedTotal, receiving.workHoursTotal });
            Assert.Equal(22, allReceiving.receivedQty);
            // Picking totals are 10 + 5 units; the only picking staff row is L1's.
            Assert.Equal(new[] { 10, 15, 2, 16 }, new[] { picking.pickedQty, picking.pickedQtyTotal, picking.staffQtyUsedTotal, picking.workHoursTotal });
            // Dispatch totals cover both consignments of the morning. Staff comes from L1's 2
            // March dispatch row even though L2 is asked for, and the 3 March row is left out.
            Assert.Equal(new[] { 1, 2, 1, 6 }, new[] { dispatch.consignmentsDispatchedQty, dispatch.consignmentsDispatchedQtyTotal, dispatch.staffQtyUsedTotal, dispatch.workHoursTotal });

            // Per day there are 22 on 2 March and 3 on 20 March; per month there are 25, dated the
            // first of March.
            Assert.Equal(new[] { 22, 3 }, _repository.GetReceivedUnitsStatistics("day").Select(s => s.Units));
            Assert.Equal(new[] { 25 }, _repository.GetReceivedUnitsStatistics("month").Select(s => s.Units));
            Assert.Equal(new DateTime(2026, 3, 1), _repository.GetReceivedUnitsStatistics("month").Single().Date);
            // Dispatched units are the items of orders in dispatched consignments: 2 + 1 + 4.
            Assert.Equal(new[] { 7 }, _repository.GetDispatchedUnitsStatistics("day").Select(s => s.Units));
            Assert.Equal(new[] { 15, 1 }, _repository.GetPickedUnitsStatistics("day").Select(s => s.Units));
            // Seconds are divided by units, both summed per interval: (50 + 40) / (10 + 5) = 6 on
            // 2 March, not the mean of 5 and 8. The month gives (50 + 40 + 4) / 16 = 5.875, shown
            // as 5.88.
            Assert.Equal(new[] { 6m, 4m }, _repository.GetPickingTimeStatistics("day").Select(s => s.AvgSeconds));
            Assert.Equal(new[] { 5.88m }, _repository.GetPickingTimeStatistics("month").Select(s => s.AvgSeconds));
        }
    }
}
