/*
 * Turns sales measure data into flash rows. Current, last-year and budget records are first cut to
 * the requested month (up to a day) or week, with last year taken from year - 1, and then each
 * filter produces one object[] row, in filter order. The Custom methods take strings and narrow
 * all three sequences to records whose Region, Site, StockLocation, StockType, Team or TeamCountry
 * matches the string, chosen by the grouping, then apply one MeasureDataFilters operation. The
 * Global methods skip that narrowing and treat each filter as the operation itself. Month rows
 * turn three calculated values into five columns, either as they are (MTD) or scaled by monthDays
 * / day (RR), while week rows are whatever MeasureCalculations.GetFlashCalculations returns.
 */
#region using directives

using Now.Entities.Measure;

using System;
using System.Linq;
using System.Collections.Generic;
using DraririxKernel.Extensions;

#endregion

namespace Now.Repositories.CSV
{
    public partial class CsvSalesMeasureRepository : CsvBaseMeasureRepository
    {
        #region Custom methods

        /// <summary>
        /// Gets specific Flash data.
        /// </summary>
        /// <param name="ds">Data source.</param>
        /// <param name="filters">Filters.</param>
        /// <param name="operation">Operation type.</param>
        /// <param name="groupping">Data group type.</param>
        /// <param name="day">Day value.</param>
        /// <param name="month">Month value.</param>
        /// <param name="year">Year value.</param>
        /// <param name="flashType">Flash Type.</param>
        /// <param name="monthDays">Count of month days.</param>
        /// <returns>Flash values.</returns>
        private List<object[]> GetCustomMonthFlashData(MeasureDataSource ds, string[] filters,
                                                       MeasureDataFilters operation,
                                                       MeasureSummaryGrouppingTypes groupping, int day, int month,
                                                       int year, FlashType flashType, int monthDays = 0)
        {
            var retObj = new List<object[]>();

            // The date cut happens once, before the loop, so every filter row is computed from the
            // same window, and last year uses the same month and day in year - 1. For RR the
            // budget is cut with 32 instead of day, a number larger than any day of a month, so if
            // FilterFlashDataMonth treats the day as a cutoff the budget spans the whole month
            // rather than its first days.
            var dataSource = new MeasureDataSource
                {
                    Current = FilterFlashDataMonth(ds.Current, year, month, day),
                    LastYear = FilterFlashDataMonth(ds.LastYear, year - 1, month, day),
                    Budget = FilterFlashDataMonth(ds.Budget, year, month, (flashType == FlashType.RR) ? 32 : day)
                };

            // One row is added per filter, in the order given, duplicates included; with an empty
            // filters array the result is an empty list and neither switch runs, so an unsupported
            // grouping or flash type goes unreported.
            foreach (var filter in filters)
            {
                // typedSource starts as default and every supported case below assigns all three
                // sequences before they are read; the default branch throws instead, so
                // GetFlashGeneralCalculations never sees a half-filled source.
                var typedSource = default(MeasureDataSource);

                // Each case applies the same IsIgnoreCaseEqual test on one column to Current,
                // LastYear and Budget, so the three sequences stay narrowed to the same group and
                // remain comparable; a new grouping case has to set all three.
                switch (groupping)
                {
                    case MeasureSummaryGrouppingTypes.Region:

                        // These LINQ queries are not run here; they execute when
                        // MeasureCalculations enumerates them, against the date-cut sequences held
                        // in dataSource.
                        typedSource.Current = from t in dataSource.Current
                                              where t.Region.IsIgnoreCaseEqual(filter)
                                              select t;

                        typedSource.LastYear = from t in dataSource.LastYear
                                               where t.Region.IsIgnoreCaseEqual(filter)
                                               select t;

                        typedSource.Budget = from t in dataSource.Budget
                                             where t.Region.IsIgnoreCaseEqual(filter)
                                             select t;

                        break;

                    case MeasureSummaryGrouppingTypes.Site:

                        typedSource.Current = from t in dataSource.Current
                                              where t.Site.IsIgnoreCaseEqual(filter)
                                              select t;

                        typedSource.LastYear = from t in dataSource.LastYear
                                               where t.Site.IsIgnoreCaseEqual(filter)
                                               select t;

                        typedSource.Budget = from t in dataSource.Budget
                                             where t.Site.IsIgnoreCaseEqual(filter)
                                             select t;

                        break;

                    case MeasureSummaryGrouppingTypes.StockLocation:

                        typedSource.Current = from t in dataSource.Current
                                              where t.StockLocation.IsIgnoreCaseEqual(filter)
                                              select t;

                        typedSource.LastYear = from t in dataSource.LastYear
                                               where t.StockLocation.IsIgnoreCaseEqual(filter)
                                               select t;

                        typedSource.Budget = from t in dataSource.Budget
                                             where t.StockLocation.IsIgnoreCaseEqual(filter)
                                             select t;

                        break;

                    case MeasureSummaryGrouppingTypes.StockType:

                        typedSource.Current = from t in dataSource.Current
                                              where t.StockType.IsIgnoreCaseEqual(filter)
                                              select t;

                        typedSource.LastYear = from t in dataSource.LastYear
                                               where t.StockType.IsIgnoreCaseEqual(filter)
                                               select t;

                        typedSource.Budget = from t in dataSource.Budget
                                             where t.StockType.IsIgnoreCaseEqual(filter)
                                             select t;

                        break;

                    case MeasureSummaryGrouppingTypes.Team:

                        typedSource.Current = from t in dataSource.Current
                                              where t.Team.IsIgnoreCaseEqual(filter)
                                              select t;

                        typedSource.LastYear = from t in dataSource.LastYear
                                               where t.Team.IsIgnoreCaseEqual(filter)
                                               select t;

                        typedSource.Budget = from t in dataSource.Budget
                                             where t.Team.IsIgnoreCaseEqual(filter)
                                             select t;

                        break;

                    case MeasureSummaryGrouppingTypes.TeamCountry:

                        typedSource.Current = from t in dataSource.Current
                                              where t.TeamCountry.IsIgnoreCaseEqual(filter)
                                              select t;

                        typedSource.LastYear = from t in dataSource.LastYear
                                               where t.TeamCountry.IsIgnoreCaseEqual(filter)
                                               select t;

                        typedSource.Budget = from t in dataSource.Budget
                                             where t.TeamCountry.IsIgnoreCaseEqual(filter)
                                             select t;

                        break;

                    default:
                        // Because groupping does not change across iterations, this throws on the
                        // first filter, before any row is added.
                        throw new ArgumentOutOfRangeException("groupping");
                }

                // The result is read by index, positions 0, 1 and 2 feeding the five columns
                // below, so GetFlashGeneralCalculations has to return at least three values.
                var arr = MeasureCalculations.GetFlashGeneralCalculations(typedSource, operation);

                // Row layout for both flash types: [0] the primary value, [1] the index-1 value
                // unchanged, [2] the difference [0] - [1], [3] the percent change of [0] against
                // [1], [4] the percent change of [0] against the index-2 value; derived columns
                // are rounded to two places.
                var dataObj = new object[5];

                switch (flashType)
                {
                    case FlashType.MTD:
                        dataObj[0] = arr[0];
                        dataObj[1] = arr[1];
                        // The difference is forced to 0 when arr[0] is 0, so an empty primary
                        // value shows 0 rather than -arr[1]. Example: arr = {120, 100, 150} gives
                        // 20 here.
                        dataObj[2] = Math.Round(arr[0] != 0 ? arr[0] - arr[1] : 0, 2);
                        // Both operands are checked, so a zero divisor never reaches the division
                        // and a zero arr[0] yields 0 instead of -100. With arr = {120, 100, 150}:
                        // (120 / 100 - 1) * 100 = 20.
                        dataObj[3] = Math.Round(arr[1] != 0 && arr[0] != 0 ?
                                                (arr[0] / arr[1] - 1) * 100 : 0, 2);
                        // Same guard against the index-2 value; with arr = {120, 100, 150}: (120 /
                        // 150 - 1) * 100 = -20.
                        dataObj[4] = Math.Round(arr[2] != 0 && arr[0] != 0 ?
                                                (arr[0] / arr[2] - 1) * 100 : 0, 2);

                        break;

                    case FlashType.RR:

                        // The index-0 and index-2 values are both scaled by monthDays / day and
                        // rounded, while the index-1 value stays unscaled. Example: arr = {300,
                        // 1000, 250}, day 10, monthDays 30 gives arrRR 900 and lastYearRR 750.
                        // With the default monthDays of 0 and a nonzero day both become 0, so
                        // columns 2 to 4 fall to 0 through the guards.
                        var arrRR = Math.Round(arr[0] / day * monthDays, 2);
                        var lastYearRR = Math.Round(arr[2] / day * monthDays, 2);

                        dataObj[0] = arrRR;
                        dataObj[1] = arr[1];
                        // Uses the scaled value; in the example, 900 - 1000 = -100.
                        dataObj[2] = Math.Round(arrRR != 0 ? arrRR - arr[1] : 0, 2);
                        // In the example, (900 / 1000 - 1) * 100 = -10.
                        dataObj[3] = Math.Round(arr[1] != 0 && arrRR != 0 ?
                                                (arrRR / arr[1] - 1) * 100 : 0, 2);
                        // Compared against the scaled index-2 value, not the raw one, so both
                        // sides use the same scaling: (900 / 750 - 1) * 100 = 20.
                        dataObj[4] = Math.Round(lastYearRR != 0 && arrRR != 0 ?
                                                (arrRR / lastYearRR - 1) * 100 : 0, 2);

                        break;

                    default:
                        // Like the grouping check, this fires on the first filter, since flashType
                        // does not change in the loop.
                        throw new ArgumentOutOfRangeException("flashType");
                }

                // Row i therefore belongs to filters[i].
                retObj.Add(dataObj);
            }

            return retObj;
        }

        /// <summary>
        /// Gets specific Flash data.
        /// </summary>
        /// <param name="ds">Data source.</param>
        /// <param name="groupping">Data group type.</param>
        /// <param name="filters">Filters.</param>
        /// <param name="operation">Operation type.</param>
        /// <param name="week">Selected week.</param>
        /// <param name="year">Selected year.</param>
        /// <returns>Flash data.</returns>
        private List<object[]> GetCustomWeekFlashData(MeasureDataSource ds, MeasureSummaryGrouppingTypes groupping,
                                                      string[] filters,
                                                      MeasureDataFilters operation, int week, int year)
        {
            var retObj = new List<object[]>();

            // The budget is cut with the same week as current, with no substitute day as in the
            // month RR case, and last year uses the same week number in year - 1.
            var dataSource = new MeasureDataSource
                {
                    Current = FilterFlashDataWeek(ds.Current, year, week),
                    LastYear = FilterFlashDataWeek(ds.LastYear, year - 1, week),
                    Budget = FilterFlashDataWeek(ds.Budget, year, week)
                };

            // Same per-filter grouping as the month version: one row per filter in order, and an
            // empty filters array skips the grouping check and returns an empty list.
            foreach (var filter in filters)
            {
                var typedSource = default(MeasureDataSource);

                switch (groupping)
                {
                    case MeasureSummaryGrouppingTypes.Region:

                        typedSource.Current = from t in dataSource.Current
                                              where t.Region.IsIgnoreCaseEqual(filter)
                                              select t;

                        typedSource.LastYear = from t in dataSource.LastYear
                                               where t.Region.IsIgnoreCaseEqual(filter)
                                               select t;

                        typedSource.Budget = from t in dataSource.Budget
                                             where t.Region.IsIgnoreCaseEqual(filter)
                                             select t;

                        break;

                    case MeasureSummaryGrouppingTypes.Site:

                        typedSource.Current = from t in dataSource.Current
                                              where t.Site.IsIgnoreCaseEqual(filter)
                                              select t;

                        typedSource.LastYear = from t in dataSource.LastYear
                                               where t.Site.IsIgnoreCaseEqual(filter)
                                               select t;

                        typedSource.Budget = from t in dataSource.Budget
                                             where t.Site.IsIgnoreCaseEqual(filter)
                                             select t;

                        break;

                    case MeasureSummaryGrouppingTypes.StockLocation:

                        typedSource.Current = from t in dataSource.Current
                                              where t.StockLocation.IsIgnoreCaseEqual(filter)
                                              select t;

                        typedSource.LastYear = from t in dataSource.LastYear
                                               where t.StockLocation.IsIgnoreCaseEqual(filter)
                                               select t;

                        typedSource.Budget = from t in dataSource.Budget
                                             where t.StockLocation.IsIgnoreCaseEqual(filter)
                                             select t;

                        break;

                    case MeasureSummaryGrouppingTypes.StockType:

                        typedSource.Current = from t in dataSource.Current
                                              where t.StockType.IsIgnoreCaseEqual(filter)
                                              select t;

                        typedSource.LastYear = from t in dataSource.LastYear
                                               where t.StockType.IsIgnoreCaseEqual(filter)
                                               select t;

                        typedSource.Budget = from t in dataSource.Budget
                                             where t.StockType.IsIgnoreCaseEqual(filter)
                                             select t;

                        break;

                    case MeasureSummaryGrouppingTypes.Team:

                        typedSource.Current = from t in dataSource.Current
                                              where t.Team.IsIgnoreCaseEqual(filter)
                                              select t;

                        typedSource.LastYear = from t in dataSource.LastYear
                                               where t.Team.IsIgnoreCaseEqual(filter)
                                               select t;

                        typedSource.Budget = from t in dataSource.Budget
                                             where t.Team.IsIgnoreCaseEqual(filter)
                                             select t;

                        break;

                    case MeasureSummaryGrouppingTypes.TeamCountry:

                        typedSource.Current = from t in dataSource.Current
                                              where t.TeamCountry.IsIgnoreCaseEqual(filter)
                                              select t;

                        typedSource.LastYear = from t in dataSource.LastYear
                                               where t.TeamCountry.IsIgnoreCaseEqual(filter)
                                               select t;

                        typedSource.Budget = from t in dataSource.Budget
                                             where t.TeamCountry.IsIgnoreCaseEqual(filter)
                                             select t;

                        break;

                    default:
                        throw new ArgumentOutOfRangeException("groupping");
                }

                // Week rows get no MTD or RR post-processing; the values GetFlashCalculations
                // returns are copied into the row by ToArray, so row length and column meaning are
                // set by that call.
                var arr = MeasureCalculations.GetFlashCalculations(typedSource, operation);

                retObj.Add(arr.ToArray());
            }

            return retObj;
        }

        #endregion

        #region Flash Data

        /// <summary>
        /// Gets Global Flash data.
        /// </summary>
        /// <param name="ds">Data source.</param>
        /// <param name="filters">Filters.</param>
        /// <param name="day">Day value.</param>
        /// <param name="month">Month value.</param>
        /// <param name="year">Year value.</param>
        /// <param name="flashType">Flash Type.</param>
        /// <param name="monthDays">Count of month days.</param>
        /// <returns>Flash data.</returns>
        private List<object[]> GetGlobalMonthFlashData(MeasureDataSource ds, IEnumerable<MeasureDataFilters> filters, int day, int month, int year, FlashType flashType, int monthDays = 0)
        {
            // Same month window as GetCustomMonthFlashData, including the 32 budget day for RR,
            // but with no narrowing by group, so every record in the window counts.
            var dataSource = new MeasureDataSource
                {
                    Current = FilterFlashDataMonth(ds.Current, year, month, day),
                    LastYear = FilterFlashDataMonth(ds.LastYear, year - 1, month, day),
                    Budget = FilterFlashDataMonth(ds.Budget, year, month, (flashType == FlashType.RR) ? 32 : day)
                };

            var retObj = new List<object[]>();

            // Here each filter is a MeasureDataFilters operation rather than a group key, so rows
            // differ by calculation, not by group; one row per operation, in the order of the
            // enumeration.
            foreach (var filter in filters)
            {
                // The same dataSource is shared, unchanged, by every operation.
                var arr = MeasureCalculations.GetFlashGeneralCalculations(dataSource, filter);

                var dataObj = new object[5];

                // The five columns are built exactly as in GetCustomMonthFlashData, so a formula
                // change has to be made in both places to keep custom and global rows consistent.
                switch (flashType)
                {
                    case FlashType.MTD:
                        dataObj[0] = arr[0];
                        dataObj[1] = arr[1];
                        dataObj[2] = Math.Round(arr[0] != 0 ? arr[0] - arr[1] : 0, 2);
                        dataObj[3] = Math.Round(arr[1] != 0 && arr[0] != 0 ?
                                                (arr[0] / arr[1] - 1) * 100 : 0, 2);
                        dataObj[4] = Math.Round(arr[2] != 0 && arr[0] != 0 ?
                                                (arr[0] / arr[2] - 1) * 100 : 0, 2);

                        break;

                    case FlashType.RR:

                        // Same scaling as the custom path: a value of 300 with day 10 and
                        // monthDays 30 becomes 900.
                        var arrRR = Math.Round(arr[0] / day * monthDays, 2);
                        var lastYearRR = Math.Round(arr[2] / day * monthDays, 2);

                        dataObj[0] = arrRR;
                        dataObj[1] = arr[1];
                        dataObj[2] = Math.Round(arrRR != 0 ? arrRR - arr[1] : 0, 2);
                        dataObj[3] = Math.Round(arr[1] != 0 && arrRR != 0 ?
                                                (arrRR / arr[1] - 1) * 100 : 0, 2);
                        dataObj[4] = Math.Round(lastYearRR != 0 && arrRR != 0 ?
                                                (arrRR / lastYearRR - 1) * 100 : 0, 2);

                        break;

                    default:
                        // Reached only when filters is non-empty, and then on its first element.
                        throw new ArgumentOutOfRangeException("flashType");
                }

                retObj.Add(dataObj);
            }

            return retObj;
        }


        /// <summary>
        /// Gets Global Flash data.
        /// </summary>
        /// <param name="ds">Data source.</param>
        /// <param name="filters">Filters.</param>
        /// <param name="week">Selected week.</param>
        /// <param name="year">Selected year.</param>
        /// <returns>Flash data.</returns>
        private List<object[]> GetGlobalWeekFlashData(MeasureDataSource ds, IEnumerable<MeasureDataFilters> filters,
                                                      int week, int year)
        {
            // Same week window as GetCustomWeekFlashData, without group narrowing.
            var dataSource = new MeasureDataSource
                {
                    Current = FilterFlashDataWeek(ds.Current, year, week),
                    LastYear = FilterFlashDataWeek(ds.LastYear, year - 1, week),
                    Budget = FilterFlashDataWeek(ds.Budget, year, week)
                };

            // ToList enumerates filters once; each operation yields one row from
            // GetFlashCalculations, in order, and an empty sequence gives an empty list.
            return filters.Select(filter => MeasureCalculations.GetFlashCalculations(dataSource, filter).ToArray()).ToList();
        }

        #endregion
    }
}
