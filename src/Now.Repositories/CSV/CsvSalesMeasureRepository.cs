/*
 * Provides the CSV-backed sales measures: summary trees per group and flash reports for one week.
 * GetSummary asks GetSummaryGroups for group labels and builds one node per label. Each node gets
 * Budget and LastYear children, is filled by GetCalculations from prefiltered data, then has zeros
 * cleaned and differences counted. GetFlash applies the object filter to the imported current,
 * last-year and budget rows and picks column labels by grouping. It then builds three nodes in a
 * fixed order: the week, month-to-date and RR. The two FilterFlashData helpers collapse rows into
 * one summed row per period and dimension combination.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using DraririxKernel;
using DraririxKernel.Dataspace;
using DraririxKernel.Date;
using DraririxKernel.Extensions;
using DraririxKernel.Globalization;
using Now.Entities;
using Now.Entities.Measure;

namespace Now.Repositories.CSV
{
    public partial class CsvSalesMeasureRepository : CsvBaseMeasureRepository
    {
        /// <summary>
        /// Builds one summary tree per group label returned by GetSummaryGroups, in the order that
        /// sequence yields them.
        /// </summary>
        public override IEnumerable<MeasureTreeNode> GetSummary(MeasureDataSource dataSource, MeasureSummaryGrouppingTypes groupping, MeasureSummaryPeriods period,
            MeasureDataFilters measureFilter, DateTime currentDate, MeasureObjectFilter objFilter, MeasureTreeNode global = null)
        {
            var output = new List<MeasureTreeNode>();
            // A null group sequence gives an empty result rather than an exception.
            var groups = GetSummaryGroups(dataSource, groupping, global);
            if (groups == null)
                return output;
            foreach (var label in groups)
            {
                // When a global node is passed in, it is the root for every label instead of a
                // fresh node named after the label.
                var mainNode = global ?? new MeasureTreeNode(label, "");
                // The Budget and LastYear children are added before GetCalculations runs, so it
                // receives a root that already has them.
                mainNode.Nodes.Add(new MeasureTreeNode(MeasureLabels.Budget, ""));
                mainNode.Nodes.Add(new MeasureTreeNode(MeasureLabels.LastYear, ""));
                // The data source is narrowed to the current label first, so each node's
                // calculations only see that group's rows.
                GetCalculations(measureFilter, mainNode, PreFilterDatasource(dataSource, groupping, label));
                // Zeros are cleaned before differences are counted, and the resulting node is what
                // gets added.
                output.Add(MeasureCalculations.CountDiffs(MeasureCalculations.CleanZeros(mainNode)));
            }
            return output;
        }

        /// <summary>
        /// Keeps rows whose Date.Year and Date.Week match. It then groups them by year, week and
        /// the six dimension fields and emits one summed row per group. Rows that differ only in
        /// day or any other field are merged.
        /// </summary>
        private static IEnumerable<ISummaryData> FilterFlashDataWeek(IEnumerable<ISummaryData> source, int year, int week)
        {

            return
            (from s in source.Where(p => p.Date.Year == year && p.Date.Week == week)
             group s by new
             {
                 s.Date.Year,
                 s.Date.Week,
                 s.Region,
                 s.Site,
                 s.StockType,
                 s.StockLocation,
                 s.Team,
                 s.TeamCountry,
             }
                 into grp
                 select new CsvSummaryData()
                 {
                     // Only Year, Week and Key are set on the date; the key pads the week to two
                     // digits, so week 5 of year Y becomes "Y-05".
                     Date = new TimeData() { Year = grp.Key.Year, Week = grp.Key.Week, Key = grp.Key.Year + "-" + grp.Key.Week.ToString("00") },
                     Region = grp.Key.Region,
                     Site = grp.Key.Site,
                     StockType = grp.Key.StockType,
                     StockLocation = grp.Key.StockLocation,
                     Team = grp.Key.Team,
                     TeamCountry = grp.Key.TeamCountry,

                     Total = new FinanceData
                     {
                         Cogs = grp.Sum(s => s.Total.Cogs),
                         Revenue = grp.Sum(s => s.Total.Revenue)
                     },
                     Items = new FinanceData
                     {
                         Cogs = grp.Sum(s => s.Items.Cogs),
                         Revenue = grp.Sum(s => s.Items.Revenue)
                     },
                     Delivery = new FinanceData
                     {
                         Cogs = grp.Sum(s => s.Delivery.Cogs),
                         Revenue = grp.Sum(s => s.Delivery.Revenue)
                     },
                     Refunds = grp.Sum(s => s.Refunds),
                     RefundsUFF = grp.Sum(s => s.RefundsUFF),
                     RefundsOther = grp.Sum(s => s.RefundsOther),
                     Returns = grp.Sum(s => s.Returns),

                     Invoices = grp.Sum(s => s.Invoices),
                     Buyers = grp.Sum(s => s.Buyers),
                     Orders = grp.Sum(s => s.Orders),
                 });
        }

        /// <summary>
        /// Same aggregation as the weekly helper but by calendar month. Rows after maxDay are
        /// dropped, so maxDay 10 sums days 1 to 10; the default of 31 takes the whole month.
        /// </summary>
        private static IEnumerable<ISummaryData> FilterFlashDataMonth(IEnumerable<ISummaryData> source, int year, int month, int maxDay = 31)
        {

            return
            (from s in source.Where(p => p.Date.Year == year && p.Date.Month == month && p.Date.Day <= maxDay)
             group s by new
             {
                 s.Date.Year,
                 s.Date.Month,
                 s.Region,
                 s.Site,
                 s.StockType,
                 s.StockLocation,
                 s.Team,
                 s.TeamCountry,
             }
                 into grp
                 select new CsvSummaryData()
                 {
                     // The key pads the month to two digits, so month 3 of year Y becomes "Y-03";
                     // Day is left unset.
                     Date = new TimeData() { Year = grp.Key.Year, Month = grp.Key.Month, Key = grp.Key.Year + "-" + grp.Key.Month.ToString("00") },
                     Region = grp.Key.Region,
                     Site = grp.Key.Site,
                     StockType = grp.Key.StockType,
                     StockLocation = grp.Key.StockLocation,
                     Team = grp.Key.Team,
                     TeamCountry = grp.Key.TeamCountry,

                     Total = new FinanceData
                     {
                         Cogs = grp.Sum(s => s.Total.Cogs),
                         Revenue = grp.Sum(s => s.Total.Revenue)
                     },
                     Items = new FinanceData
                     {
                         Cogs = grp.Sum(s => s.Items.Cogs),
                         Revenue = grp.Sum(s => s.Items.Revenue)
                     },
                     Delivery = new FinanceData
                     {
                         Cogs = grp.Sum(s => s.Delivery.Cogs),
                         Revenue = grp.Sum(s => s.Delivery.Revenue)
                     },
                     Refunds = grp.Sum(s => s.Refunds),
                     RefundsUFF = grp.Sum(s => s.RefundsUFF),
                     RefundsOther = grp.Sum(s => s.RefundsOther),
                     Returns = grp.Sum(s => s.Returns),

                     Invoices = grp.Sum(s => s.Invoices),
                     Buyers = grp.Sum(s => s.Buyers),
                     Orders = grp.Sum(s => s.Orders),
                 });
        }

        /// <summary>
        /// Produces the flash report for one week: a week node, a month-to-date node and an RR
        /// node, each with one data block built for the chosen grouping.
        /// </summary>
        public override MeasureFlashData GetFlash(MeasureSummaryGrouppingTypes groupping, MeasureDataFilters[] filters, string mainTitle, int week, int year, MeasureObjectFilter objFilter)
        {
            // Global uses the caller's title; every other grouping uses the grouping's display
            // name.
            var output = new MeasureFlashData() { Title = groupping == MeasureSummaryGrouppingTypes.Global ? mainTitle : groupping.GetDisplayName() };

            // The object filter is applied to all three datasets up front, so labels and every
            // figure below come from the same filtered rows.
            var source = new MeasureDataSource()
                         {
                             Current = ApplyObjectFilter(ImportedCurrent, objFilter),
                             LastYear = ApplyObjectFilter(ImportedLastYear, objFilter),
                             Budget = ApplyObjectFilter(ImportedBudget, objFilter)
                         };

            switch (groupping)
            {
                case MeasureSummaryGrouppingTypes.Global:
                    // For Global the column labels are the display names of the filters, one per
                    // filter.
                    output.Labels = filters.Select(filter => filter.GetDisplayName()).ToArray();
                    break;
                case MeasureSummaryGrouppingTypes.Region:
                    // Group labels come only from the filtered current rows, distinct and
                    // non-blank. A value present only in last-year or budget data gets no column.
                    output.Labels = source.Current.Where(p => p.Region.IsNotNullOrTrimEmpty()).Select(p => p.Region).Distinct().ToArray();
                    break;
                case MeasureSummaryGrouppingTypes.Site:
                    output.Labels = source.Current.Where(p => p.Site.IsNotNullOrTrimEmpty()).Select(p => p.Site).Distinct().ToArray();
                    break;
                case MeasureSummaryGrouppingTypes.Team:
                    output.Labels = source.Current.Where(p => p.Team.IsNotNullOrTrimEmpty()).Select(p => p.Team).Distinct().ToArray();
                    break;
                case MeasureSummaryGrouppingTypes.TeamCountry:
                    output.Labels = source.Current.Where(p => p.TeamCountry.IsNotNullOrTrimEmpty()).Select(p => p.TeamCountry).Distinct().ToArray();
                    break;
                case MeasureSummaryGrouppingTypes.StockLocation:
                    output.Labels = source.Current.Where(p => p.StockLocation.IsNotNullOrTrimEmpty()).Select(p => p.StockLocation).Distinct().ToArray();
                    break;
                case MeasureSummaryGrouppingTypes.StockType:
                    output.Labels = source.Current.Where(p => p.StockType.IsNotNullOrTrimEmpty()).Select(p => p.StockType).Distinct().ToArray();
                    break;
                default:
                    // Any grouping outside the listed ones throws, here and in each later switch.
                    throw new ArgumentOutOfRangeException("groupping");
            }


            List<MeasureFlashNode> nodes = new List<MeasureFlashNode>();

            // The week is padded to two digits, so week 7 gives "Week 07".
            var node = new MeasureFlashNode() { Title = "Week " + week.ToString("00") };
            // Each node's labels are its own title followed by flashLabels.
            node.Labels = (new List<string>() { node.Title }).Concat(flashLabels).ToArray();
            switch (groupping)
            {
                case MeasureSummaryGrouppingTypes.Global:
                    node.Data = GetGlobalWeekFlashData(source, filters, week, year);
                    break;
                case MeasureSummaryGrouppingTypes.Region:
                case MeasureSummaryGrouppingTypes.Site:
                case MeasureSummaryGrouppingTypes.StockType:
                case MeasureSummaryGrouppingTypes.StockLocation:
                case MeasureSummaryGrouppingTypes.Team:
                case MeasureSummaryGrouppingTypes.TeamCountry:
                    // Non-global groupings use only the first filter; an empty filters array
                    // throws here.
                    node.Data = GetCustomWeekFlashData(source, groupping, output.Labels, filters[0], week, year);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("groupping");
            }
            nodes.Add(node);


            // The month and its year are taken from the week's first day, so a week that spans two
            // months is reported against the month it starts in.
            var period = CultureHelper.GetWeekPeriod(year, week);
            var month = period.StrictFrom.Month;
            var monthYear = period.StrictFrom.Year;
            var currentWeek = CultureHelper.GetWeekOfYear(DateTime.Today);

            // Sets how many days of the month the MTD and RR figures use. If the requested week is
            // this week of this ISO year and starts in the current month, it uses today's day of
            // month. Otherwise, a week that ends in the same month it starts uses its last day,
            // for example 14. A week that runs into the next month uses the full month length, for
            // example 31. The year check sends a December-to-January week to the full-month case
            // even though January's month number is smaller.
            var daysCount = week == currentWeek && year == ISOWeek.GetYear(DateTime.Today) && month == DateTime.Today.Month
                ? DateTime.Today.Day
                : (period.StrictTo.Month <= period.StrictFrom.Month && period.StrictTo.Year <= period.StrictFrom.Year
                    ? period.StrictTo.Day
                    : DateTime.DaysInMonth(monthYear, month));

            // The full month length is passed only to the RR calculation, alongside the elapsed
            // day count.
            var fullDayCount = DateTime.DaysInMonth(monthYear, month);

            // The title is the month name, a non-breaking space and "MTD", so it does not wrap
            // between the two.
            node = new MeasureFlashNode() { Title = CultureHelper.MonthName(period.StrictFrom) + SpecialSymbols.NBSP + "MTD" };
            node.Labels = (new List<string>() { node.Title }).Concat(flashLabels).ToArray();
            // The same variable holds the MTD block and is then reassigned for the RR block; each
            // is attached to its node before being replaced.
            List<object[]> data = null;
            switch (groupping)
            {
                case MeasureSummaryGrouppingTypes.Global:
                    data = GetGlobalMonthFlashData(source, filters, daysCount, month, monthYear, FlashType.MTD);
                    break;
                case MeasureSummaryGrouppingTypes.Region:
                case MeasureSummaryGrouppingTypes.Site:
                case MeasureSummaryGrouppingTypes.StockType:
                case MeasureSummaryGrouppingTypes.StockLocation:
                case MeasureSummaryGrouppingTypes.Team:
                case MeasureSummaryGrouppingTypes.TeamCountry:
                    data = GetCustomMonthFlashData(source, output.Labels, filters[0], groupping, daysCount, month, monthYear, FlashType.MTD);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("groupping");
            }
            node.Data = data;
            nodes.Add(node);

            // The RR node uses the same grouping rules and daysCount as MTD and also passes
            // fullDayCount.
            node = new MeasureFlashNode() { Title = CultureHelper.MonthName(period.StrictFrom) + SpecialSymbols.NBSP + "RR" };
            node.Labels = (new List<string>() { node.Title }).Concat(flashLabels).ToArray();
            switch (groupping)
            {
                case MeasureSummaryGrouppingTypes.Global:
                    data = GetGlobalMonthFlashData(source, filters, daysCount, month, monthYear, FlashType.RR, fullDayCount);
                    break;
                case MeasureSummaryGrouppingTypes.Region:
                case MeasureSummaryGrouppingTypes.Site:
                case MeasureSummaryGrouppingTypes.StockType:
                case MeasureSummaryGrouppingTypes.StockLocation:
                case MeasureSummaryGrouppingTypes.Team:
                case MeasureSummaryGrouppingTypes.TeamCountry:
                    data = GetCustomMonthFlashData(source, output.Labels, filters[0], groupping, daysCount, month, monthYear, FlashType.RR, fullDayCount);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("groupping");
            }
            node.Data = data;
            nodes.Add(node);

            // Nodes end up in the order week, MTD, RR.
            output.Nodes = nodes.ToArray();

            return output;
        }
    }

}
