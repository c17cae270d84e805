/*
 * Checks the CSV-backed sales measure repository and the site lookup against a small set of files
 * written to a new temporary folder. CsvFiles is an xUnit class fixture shared by every test of
 * the class. It writes the sites, current, budget and last-year files once, loads the process-wide
 * site lookup from them, and deletes the folder when disposed. Each test instance gets its own
 * repository through Load, then calls GetDataSource and passes the result to GetSummary, or calls
 * GetFlash and GetLabelsByDimention directly. The decimals in the resulting nodes are compared
 * with sums worked out by hand from the rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Now.Entities.Measure;
using Now.Repositories.CSV;
using Xunit;

namespace Now.Tests
{
    /// <summary>
    /// Sites, current, budget and last year CSV files around one ISO week of September 2026
    /// </summary>
    public class CsvFiles : IDisposable
    {
        /// <summary>
        /// Row fills these columns value by value, 23 in all, so a column added here needs a
        /// matching value in Row.
        /// </summary>
        public const string Header = "year,month,day,week,com,region,stock_location,stocktype,team_country,team,total_revenue,total_COGS,item_revenue,item_COGS,delivery_revenue,delivery_COGS,returns,refunds,UFF_refunds,other_refunds,invoices,buyers,orders";

        /// <summary>
        /// The fresh Guid gives each fixture its own folder, so two runs don't share files; Dispose
        /// removes the folder with everything in it.
        /// </summary>
        public readonly string Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "now-csv-" + Guid.NewGuid().ToString("N"));

        // the flash report treats the current week apart, so the week under test never has its number
        public readonly int Week = ISOWeek.GetWeekOfYear(DateTime.Today) == 37 ? 38 : 37;
        /// <summary>
        /// Week 37 of 2026 starts on Monday 7 September and week 38 on the 14th. Both weeks end in
        /// September, on the 13th or the 20th, so every expected September sum is the same
        /// whichever week is chosen.
        /// </summary>
        public DateTime Monday => ISOWeek.ToDateTime(2026, Week, DayOfWeek.Monday);

        // the day that the month of today's week number in 2020 counts to: the week's Sunday, or its month's end where the week runs on
        public DateTime PastWeekEnd
        {
            get
            {
                var monday = ISOWeek.ToDateTime(2020, ISOWeek.GetWeekOfYear(DateTime.Today), DayOfWeek.Monday);
                // For example, if that Monday were 28 September 2020, its Sunday 4 October lies in
                // the next month, so 30 September is returned.
                return monday.AddDays(6).Month == monday.Month ? monday.AddDays(6) : new DateTime(monday.Year, monday.Month, 1).AddMonths(1).AddDays(-1);
            }
        }

        /// <summary>
        /// xUnit builds the fixture before any test constructor runs, so the site lookup is already
        /// loaded when a test's Load reads the sales files.
        /// </summary>
        public CsvFiles()
        {
            Directory.CreateDirectory(Folder);
            // Sort order puts Berlin (1) before Amsterdam (2); S3 is closed and has no sales rows.
            File.WriteAllLines(Path("sites.csv"), new[] { "code,name,isopen,sortorder", "S1,Amsterdam,true,2", "S2,Berlin,true,1", "S3,Closed,false,0" });
            // July and August feed the first two months of the 2026 financial year, and the test
            // week's Tuesday and Wednesday give 300 and 50. Five days before Monday is the
            // previous week's Wednesday, still in September (the 2nd or the 9th). The 2020 row
            // serves only the past-week flash, and 29 December 2025 is the Monday of ISO week 1 of
            // 2026.
            File.WriteAllLines(Path("current.csv"), new[]
            {
                Header,
                Row(new DateTime(2026, 7, 6), "S1", 100, 4),
                Row(new DateTime(2026, 8, 3), "S1", 200, 5),
                Row(Monday.AddDays(1), "S1", 300, 3),
                Row(Monday.AddDays(2), "S2", 50, 1),
                Row(Monday.AddDays(-5), "S2", 40, 2),
                Row(PastWeekEnd, "S1", 300, 3),
                Row(new DateTime(2025, 12, 29), "S1", 70, 1),
            });
            // Budget has S1 rows only. Tuesday's 250 lies in the test week, while Monday plus 13
            // is the next week's Sunday, still in September, so its 100 counts for the month and
            // the next week but not for the week or the month to date.
            File.WriteAllLines(Path("budget.csv"), new[]
            {
                Header,
                Row(new DateTime(2026, 7, 6), "S1", 80, 0),
                Row(Monday.AddDays(1), "S1", 250, 0),
                Row(Monday.AddDays(13), "S1", 100, 0),
            });
            // The second last-year row lies on the Tuesday of the same ISO week number in 2025 (9
            // or 16 September), so it lines up with both the current week and the current month.
            File.WriteAllLines(Path("lastyear.csv"), new[]
            {
                Header,
                Row(new DateTime(2025, 7, 7), "S1", 50, 0),
                Row(ISOWeek.ToDateTime(2025, Week, DayOfWeek.Tuesday), "S1", 150, 0),
            });
            CsvSitesLookup.Instance.Load(Path("sites.csv"));
        }

        public string Path(string name) => System.IO.Path.Combine(Folder, name);

        /// <summary>
        /// A row of site S1 (region North) or S2 (region South) with its revenue and orders
        /// </summary>
        public static string Row(DateTime date, string site, int revenue, int orders)
        {
            var north = site == "S1";
            // Costs come from revenue by integer division, with revenue / 2 in both COGS columns.
            // Item revenue is revenue minus the fixed delivery revenue of 10, and orders fills
            // invoices, buyers and orders alike. A revenue of 300 thus gives 150 COGS and 290 item
            // revenue; the year column holds the calendar year and the week column the ISO week.
            return string.Join(",", date.Year, date.Month, date.Day, ISOWeek.GetWeekOfYear(date), site,
                north ? "North,L1,A,NL,T1" : "South,L2,B,DE,T2", revenue, revenue / 2, revenue - 10, revenue / 2, 10, 0, 0, 0, 0, 0, orders, orders, orders);
        }

        /// <summary>
        /// Each call builds a new repository, so a reload in one test doesn't reach another;
        /// lastYear false leaves the last-year file out so the fallback to current data can be
        /// tested.
        /// </summary>
        public CsvSalesMeasureRepository Load(bool lastYear = true)
        {
            var repository = new CsvSalesMeasureRepository();
            repository.LoadCurrentData(Path("current.csv"));
            repository.LoadBudgetData(Path("budget.csv"));
            if (lastYear)
                repository.LoadLastYearData(Path("lastyear.csv"));
            return repository;
        }

        /// <summary>
        /// xUnit calls this once, after the last test of the class, and the folder is deleted
        /// recursively.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// xUnit creates a new instance of this class for each test, so each test gets a fresh
    /// repository from the shared fixture.
    /// </summary>
    public class CsvSalesMeasureRepositoryTests : IClassFixture<CsvFiles>
    {
        private readonly CsvFiles _files;
        private readonly CsvSalesMeasureRepository _repository;
        private static readonly DateTime September15 = new DateTime(2026, 9, 15);

        public CsvSalesMeasureRepositoryTests(CsvFiles files)
        {
            _files = files;
            _repository = files.Load();
        }

        /// <summary>
        /// Cast throws unless every cell is a boxed decimal, so these helpers also check the cell
        /// type.
        /// </summary>
        private static decimal[] Values(MeasureTreeNode node) => ((object[])node.Data).Cast<decimal>().ToArray();

        private static decimal[] Values(object[] row) => row.Cast<decimal>().ToArray();

        [Fact]
        public void SitesLookupResolvesCodesAndListsSitesInSortOrder()
        {
            // Codes match regardless of case, and an unknown code comes back as itself rather than
            // as null.
            Assert.Equal("Amsterdam", CsvSitesLookup.Instance.GetNameByCode("s1"));
            Assert.Equal("X9", CsvSitesLookup.Instance.GetNameByCode("X9"));
            // Open sites only, in sortorder; passing false adds the closed site, whose 0 puts it
            // first.
            Assert.Equal(new[] { "Berlin", "Amsterdam" }, CsvSitesLookup.Instance.GetSites(true).Select(s => s.Name));
            Assert.Equal(new[] { "Closed", "Berlin", "Amsterdam" }, CsvSitesLookup.Instance.GetSites(false).Select(s => s.Name));
        }

        [Fact]
        public void DataSourceHasTwelveMonthsOfTheFinancialYearWithSiteNames()
        {
            // 15 July 2026 lies in the financial year that runs from July 2026 to June 2027, which
            // gives the twelve keys 2026-07 to 2027-06 and last-year keys starting at 2025-07.
            var source = _repository.GetDataSource(MeasureSummaryPeriods.Monthly, new DateTime(2026, 7, 15), new MeasureObjectFilter());

            Assert.Equal(Enumerable.Range(0, 12).Select(i => new DateTime(2026, 7, 1).AddMonths(i).ToString("yyyy-MM")), source.CurrentTime.Select(t => t.Key));
            Assert.Equal("2025-07", source.LastYearTime[0].Key);
            var september = source.Current.Where(s => s.Date.Key == "2026-09").ToList();
            Assert.Equal(new[] { "Amsterdam", "Berlin" }, september.Select(s => s.Site).OrderBy(s => s));
            // September has Amsterdam's 300 and Berlin's 50 plus the 40 from the week before, 390
            // in all; the budget is 250 + 100 and last year is 150.
            Assert.Equal(390m, september.Sum(s => s.Total.Revenue));
            Assert.Equal(350m, source.Budget.Where(s => s.Date.Key == "2026-09").Sum(s => s.Total.Revenue));
            Assert.Equal(150m, source.LastYear.Where(s => s.Date.Key == "2025-09").Sum(s => s.Total.Revenue));

            // a data source taken before a reload keeps its rows
            _repository.LoadCurrentData(_files.Path("current.csv"));
            _repository.LoadBudgetData(_files.Path("budget.csv"));
            _repository.LoadLastYearData(_files.Path("lastyear.csv"));
            Assert.Equal(390m, source.Current.Where(s => s.Date.Key == "2026-09").Sum(s => s.Total.Revenue));
            Assert.Equal(350m, source.Budget.Where(s => s.Date.Key == "2026-09").Sum(s => s.Total.Revenue));
            Assert.Equal(150m, source.LastYear.Where(s => s.Date.Key == "2025-09").Sum(s => s.Total.Revenue));
        }

        [Fact]
        public void DailyDataSourceHasTwelveDaysAroundTheDate()
        {
            var tuesday = _files.Monday.AddDays(1);

            var source = _repository.GetDataSource(MeasureSummaryPeriods.Daily, tuesday, new MeasureObjectFilter());

            var days = source.CurrentTime.Select(t => new DateTime(t.Year, t.Month, t.Day)).ToList();
            // Twelve consecutive days: for Tuesday 8 September (week 37) the window runs from
            // Sunday 30 August to Thursday 10 September.
            Assert.Equal(Enumerable.Range(0, 12).Select(i => days[0].AddDays(i)), days);
            // the date stands at 7 plus its own weekday, Tuesday at 9 and Sunday at 7, whatever day today is
            Assert.Equal(tuesday, days[9]);
            var sunday = _files.Monday.AddDays(6);
            // For Sunday 13 September the window starts on Sunday 6 September.
            Assert.Equal(sunday.ToString("yyyy-MM-dd"), _repository.GetDataSource(MeasureSummaryPeriods.Daily, sunday, new MeasureObjectFilter()).CurrentTime[7].Key);
            // Only site S1's 300 falls on the Tuesday.
            Assert.Equal(300m, source.Current.Where(s => s.Date.Key == tuesday.ToString("yyyy-MM-dd")).Sum(s => s.Total.Revenue));
        }

        [Fact]
        public void ObjectFilterNarrowsTheDataSource()
        {
            // The filter takes the site's name from sites.csv, not its code S2.
            var source = _repository.GetDataSource(MeasureSummaryPeriods.Monthly, September15, new MeasureObjectFilter { Site = "Berlin" });

            // Berlin has 50 in the test week and 40 in the week before; its budget is 0 because
            // budget.csv has S1 rows only.
            Assert.Equal(90m, source.Current.Sum(s => s.Total.Revenue));
            Assert.All(source.Current.Where(s => s.Total.Revenue != 0), s => Assert.Equal("South", s.Region));
            Assert.Equal(0m, source.Budget.Sum(s => s.Total.Revenue));
        }

        [Fact]
        public void LastYearFallsBackToTheCurrentDataWhenNoLastYearFileIsLoaded()
        {
            var repository = _files.Load(lastYear: false);

            // A September 2027 date makes the last-year window the 2026-27 financial year, which
            // comes from current.csv, so September 2026 shows 390.
            var source = repository.GetDataSource(MeasureSummaryPeriods.Monthly, new DateTime(2027, 9, 15), new MeasureObjectFilter());

            Assert.Equal(390m, source.LastYear.Where(s => s.Date.Key == "2026-09").Sum(s => s.Total.Revenue));
        }

        [Fact]
        public void GlobalMonthlySummaryHasTheValuesAndTheirBudgetAndLastYearDifferences()
        {
            var source = _repository.GetDataSource(MeasureSummaryPeriods.Monthly, September15, new MeasureObjectFilter());

            var node = _repository.GetSummary(source, MeasureSummaryGrouppingTypes.Global, MeasureSummaryPeriods.Monthly,
                MeasureDataFilters.Revenue, September15, new MeasureObjectFilter()).Single();

            Assert.Equal("Total", node.Name);
            // July 100, August 200, September 390, and zeros for the nine later months, which keep
            // their slots.
            Assert.Equal(new[] { 100m, 200m, 390m }.Concat(new decimal[9]), Values(node));
            Assert.Equal(new[] { MeasureLabels.Budget, MeasureLabels.LastYear }, node.Nodes.Select(n => n.Name));
            var budget = node.Nodes[0];
            // Budget has 80 in July, nothing in August, and 250 + 100 in September.
            Assert.Equal(new[] { 80m, 0m, 350m }, Values(budget).Take(3));
            Assert.Equal(new[] { MeasureLabels.DiffValue, MeasureLabels.DiffPercentage }, budget.Nodes.Select(n => n.Name));
            // Value minus budget: 100 - 80 = 20, 200 - 0 = 200, 390 - 350 = 40, and 0 for an empty
            // month.
            Assert.Equal(new[] { 20m, 200m, 40m, 0m }, Values(budget.Nodes[0]).Take(4));
            // The difference over the budget, times 100 and rounded to two places: 20 / 80 gives
            // 25 and 40 / 350 gives 11.43. With a budget of 0 the percentage is 0 rather than a
            // division by zero.
            Assert.Equal(new[] { 25m, 0m, 11.43m }, Values(budget.Nodes[1]).Take(3));
            Assert.Equal(new[] { 50m, 0m, 150m }, Values(node.Nodes[1]).Take(3));
            // Last year has July 2025's 50 and September 2025's 150, so September's percentage is
            // (390 - 150) / 150 * 100 = 160.
            Assert.Equal(160m, Values(node.Nodes[1].Nodes[1])[2]);
        }

        [Fact]
        public void SummaryPerRegionKeepsTheTwelveSlotsAndDropsAllZeroChildren()
        {
            var source = _repository.GetDataSource(MeasureSummaryPeriods.Monthly, September15, new MeasureObjectFilter());

            var nodes = _repository.GetSummary(source, MeasureSummaryGrouppingTypes.Region, MeasureSummaryPeriods.Monthly,
                MeasureDataFilters.Orders, September15, new MeasureObjectFilter()).ToDictionary(n => n.Name);

            Assert.Equal(new[] { "North", "South" }, nodes.Keys.OrderBy(k => k));
            // North orders are 4 in July, 5 in August and 3 on the Tuesday; South has 1 + 2, in
            // September only.
            Assert.Equal(new[] { 4m, 5m, 3m }.Concat(new decimal[9]), Values(nodes["North"]));
            Assert.Equal(new[] { 0m, 0m, 3m }.Concat(new decimal[9]), Values(nodes["South"]));
            // South has no budget or last-year rows, so both of its children are all zero and are
            // dropped.
            Assert.Empty(nodes["South"].Nodes);
        }

        [Fact]
        public void WeeklySummaryHasTheWeeksAroundTheDate()
        {
            var source = _repository.GetDataSource(MeasureSummaryPeriods.Weekly, _files.Monday, new MeasureObjectFilter());

            var node = _repository.GetSummary(source, MeasureSummaryGrouppingTypes.Global, MeasureSummaryPeriods.Weekly,
                MeasureDataFilters.Revenue, _files.Monday, new MeasureObjectFilter(), new MeasureTreeNode("All sites")).Single();

            Assert.Equal("All sites", node.Name);
            // The window starts five weeks before the date's week, so the test week sits at index
            // 5.
            Assert.Equal(2026 + "-" + (_files.Week - 5).ToString("00"), source.CurrentTime[0].Key);
            // Indexes 3 to 6 are weeks Week-2 to Week+1: nothing, the 40 from the week before, 300
            // + 50, and nothing.
            Assert.Equal(new[] { 0m, 40m, 350m, 0m }, Values(node).Skip(3).Take(4));
            // Budget at the test week is the Tuesday's 250, and at the next week it is the 100 on
            // that week's Sunday.
            Assert.Equal(new[] { 250m, 100m }, Values(node.Nodes[0]).Skip(5).Take(2));
        }

        [Fact]
        public void WeeklyWindowRunsOverTheTurnOfTheYear()
        {
            var early = _repository.GetDataSource(MeasureSummaryPeriods.Weekly, new DateTime(2026, 1, 5), new MeasureObjectFilter());
            var late = _repository.GetDataSource(MeasureSummaryPeriods.Weekly, new DateTime(2027, 1, 1), new MeasureObjectFilter());

            // 5 January 2026 is in ISO week 2, so five weeks back reaches 2025-49; 2025 has 52 ISO
            // weeks.
            Assert.Equal(new[] { "2025-49", "2025-50", "2025-51", "2025-52", "2026-01", "2026-02" }, early.CurrentTime.Take(6).Select(t => t.Key));
            // 1 January 2027 is a Friday in ISO week 53 of 2026, so keys follow the ISO week-year
            // and 2026-53 comes before 2027-01.
            Assert.Equal(new[] { "2026-52", "2026-53", "2027-01" }, late.CurrentTime.Skip(4).Take(3).Select(t => t.Key));
        }

        [Fact]
        public void GlobalFlashHasWeekMonthToDateAndRunRateRowsPerMeasure()
        {
            var flash = _repository.GetFlash(MeasureSummaryGrouppingTypes.Global, new[] { MeasureDataFilters.Revenue, MeasureDataFilters.Orders },
                "Sales", _files.Week, 2026, new MeasureObjectFilter());

            Assert.Equal("Sales", flash.Title);
            Assert.Equal(new[] { "Revenue", "Orders" }, flash.Labels);
            Assert.Equal(3, flash.Nodes.Length);
            var week = flash.Nodes[0];
            Assert.Equal("Week " + _files.Week, week.Title);
            Assert.Equal(new[] { week.Title, MeasureLabels.Budget, MeasureLabels.DiffValue, MeasureLabels.DiffPercentage, MeasureLabels.Yoy }, week.Labels);
            // Week revenue 350 against a budget of 250 gives a difference of 100 and 40 percent;
            // year on year is (350 / 150 - 1) * 100 = 133.33.
            Assert.Equal(new[] { 350m, 250m, 100m, 40m, 133.33m }, Values(week.Data[0]));
            // Orders are 3 + 1, with no budget and no last-year orders, so both percentages fall
            // back to 0.
            Assert.Equal(new[] { 4m, 0m, 4m, 0m, 0m }, Values(week.Data[1]));

            // The day of the month of the week's Sunday, 13 or 20.
            var sunday = _files.Monday.AddDays(6).Day;
            Assert.EndsWith("\u00A0MTD", flash.Nodes[1].Title);
            // Month to date runs from 1 September to the week's Sunday: 40 + 300 + 50 = 390. The
            // budget of 250 leaves out the 100 on the next Sunday. That gives 140 / 250 = 56
            // percent, and (390 / 150 - 1) * 100 = 160 year on year.
            Assert.Equal(new[] { 390m, 250m, 140m, 56m, 160m }, Values(flash.Nodes[1].Data[0]));

            Assert.EndsWith("\u00A0RR", flash.Nodes[2].Title);
            // The run rate scales month to date by the days elapsed and September's 30 days: for
            // week 37, Sunday the 13th, 390 / 13 * 30 = 900. The budget column stays at the full
            // month's 350 without scaling, and last year's run rate uses the same day count on its
            // 150.
            var runRate = Math.Round(390m / sunday * 30, 2);
            var lastYearRunRate = Math.Round(150m / sunday * 30, 2);
            Assert.Equal(new[] { runRate, 350m, runRate - 350m, Math.Round((runRate / 350m - 1) * 100, 2), Math.Round((runRate / lastYearRunRate - 1) * 100, 2) },
                Values(flash.Nodes[2].Data[0]));
        }

        [Fact]
        public void FlashMonthOfAPastWeekCountsToTheWeeksEndInTheMonthsOwnYear()
        {
            // The only 2020 row lies on PastWeekEnd, so month to date for that week is 300.
            var pastWeek = _repository.GetFlash(MeasureSummaryGrouppingTypes.Global, new[] { MeasureDataFilters.Revenue },
                "Sales", ISOWeek.GetWeekOfYear(DateTime.Today), 2020, new MeasureObjectFilter());

            var end = _files.PastWeekEnd;
            Assert.Equal(300m, Values(pastWeek.Nodes[1].Data[0])[0]);
            // The run rate uses the day reached and that month's own length: a week ending on
            // Sunday 11 October would give 300 / 11 * 31 = 845.45.
            Assert.Equal(Math.Round(300m / end.Day * DateTime.DaysInMonth(end.Year, end.Month), 2), Values(pastWeek.Nodes[2].Data[0])[0]);

            // week 1 of 2026 starts on Monday 29 December 2025
            var firstWeek = _repository.GetFlash(MeasureSummaryGrouppingTypes.Global, new[] { MeasureDataFilters.Revenue },
                "Sales", 1, 2026, new MeasureObjectFilter());

            // Month to date is December 2025's 70, counted in the month of that Monday.
            Assert.Equal(70m, Values(firstWeek.Nodes[1].Data[0])[0]);
        }

        [Fact]
        public void FlashPerDimensionHasARowPerLabelForTheFirstMeasure()
        {
            var flash = _repository.GetFlash(MeasureSummaryGrouppingTypes.Region, new[] { MeasureDataFilters.Revenue, MeasureDataFilters.Orders },
                "Sales", _files.Week, 2026, new MeasureObjectFilter());

            // The title is the dimension name and the labels are the regions; each node holds one
            // row per label, and only Revenue, the first measure, is shown.
            Assert.Equal("Region", flash.Title);
            Assert.Equal(new[] { "North", "South" }, flash.Labels);
            // North in the week is 300 against a budget of 250: 50, 20 percent, and (300 / 150 -
            // 1) * 100 = 100 year on year. South has no budget or last year.
            Assert.Equal(new[] { 300m, 250m, 50m, 20m, 100m }, Values(flash.Nodes[0].Data[0]));
            Assert.Equal(new[] { 50m, 0m, 50m, 0m, 0m }, Values(flash.Nodes[0].Data[1]));
            Assert.Equal(new[] { 300m, 250m, 50m, 20m, 100m }, Values(flash.Nodes[1].Data[0]));
            // South's month to date adds the 40 from the week before: 50 + 40 = 90.
            Assert.Equal(new[] { 90m, 0m, 90m, 0m, 0m }, Values(flash.Nodes[1].Data[1]));

            var perTeamCountry = _repository.GetFlash(MeasureSummaryGrouppingTypes.TeamCountry, new[] { MeasureDataFilters.Orders },
                "Sales", _files.Week, 2026, new MeasureObjectFilter());

            // NL comes before DE, so the labels are not sorted alphabetically.
            Assert.Equal(new[] { "NL", "DE" }, perTeamCountry.Labels);
            // Week orders are NL 3 and DE 1; month to date gives DE the 2 orders from the week
            // before as well.
            Assert.Equal(new[] { 3m, 1m }, perTeamCountry.Nodes[0].Data.Select(row => (decimal)row[0]));
            Assert.Equal(new[] { 3m, 3m }, perTeamCountry.Nodes[1].Data.Select(row => (decimal)row[0]));
        }

        [Fact]
        public void FlashMeasuresUseTheSummaryMeasureNames()
        {
            var flash = _repository.GetFlash(MeasureSummaryGrouppingTypes.Global, new[] { MeasureDataFilters.AvgOrderValue, MeasureDataFilters.Invoices, MeasureDataFilters.Cogs },
                "Sales", _files.Week, 2026, new MeasureObjectFilter());

            // Average order value is 350 / 4 = 87.5, invoices equal orders at 4, and COGS is half
            // the revenue: 150 + 25 = 175.
            Assert.Equal(new[] { 87.5m, 4m, 175m }, flash.Nodes[0].Data.Select(row => (decimal)row[0]));
        }

        [Fact]
        public void LabelsPerDimension()
        {
            Assert.Equal(new[] { "North", "South" }, _repository.GetLabelsByDimention(MeasureSummaryGrouppingTypes.Region));
            // Site labels are names, not codes, and Closed, which has no sales rows, is not among
            // them.
            Assert.Equal(new[] { "Amsterdam", "Berlin" }, _repository.GetLabelsByDimention(MeasureSummaryGrouppingTypes.Site));
            Assert.Equal(new[] { "T1", "T2" }, _repository.GetLabelsByDimention(MeasureSummaryGrouppingTypes.Team));
            Assert.Equal(new[] { "NL", "DE" }, _repository.GetLabelsByDimention(MeasureSummaryGrouppingTypes.TeamCountry));
        }

        [Fact]
        public void UnsupportedGroupingsThrow()
        {
            // Global has no dimension to list and None has no grouping for the flash, so both
            // throw ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => _repository.GetLabelsByDimention(MeasureSummaryGrouppingTypes.Global));
            Assert.Throws<ArgumentOutOfRangeException>(() => _repository.GetFlash(MeasureSummaryGrouppingTypes.None, new[] { MeasureDataFilters.Revenue }, "Sales", _files.Week, 2026, new MeasureObjectFilter()));
        }
    }
}
