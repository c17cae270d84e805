/*
 * Narrows a measure data source to the rows for one grouping value, across its current, budget and
 * last-year series, each paired with its own array of time slots. Time groupings keep rows whose
 * Group equals the value and whose date key matches a slot, sorted by date key. Label groupings
 * hand off to ForLabel, which filters on one label property and yields a placeholder row for each
 * slot that has no data. Global and None skip filtering and only sort. Every result is a deferred
 * LINQ query, so it runs only when enumerated and runs again on each enumeration.
 */
using DraririxKernel.Dataspace;
using DraririxKernel.Repositories;
using Now.Entities.Measure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Now.Repositories.CSV {
    /// <summary>
    /// Repository implementation for the CSV storage of the time based measures
    /// </summary>
    public partial class CsvSalesMeasureRepository : CsvBaseMeasureRepository {
        /// <summary>
        /// Prefilter the datasource by given parameters
        /// </summary>
        private static MeasureDataSource PreFilterDatasource( MeasureDataSource dataSource, MeasureSummaryGrouppingTypes groupping, string value ) {
            // Enum values that no case handles fall out of the switch and return this instance as
            // the constructor leaves it, without reading dataSource or value.
            var result = new MeasureDataSource();
            switch ( groupping ) {
                case MeasureSummaryGrouppingTypes.Maand:
                    // GroupJoin pairs each time slot with the rows whose Date.Key equals its Key,
                    // and SelectMany flattens the pairs back to rows, so this acts as an inner
                    // join. A row whose key matches no slot is dropped, and a slot with no row
                    // yields nothing. If two slots share a key, their rows appear twice. Example:
                    // slot keys k1 and k2, with matching rows at k2, k1 and k9, give the k1 row
                    // and then the k2 row; the k9 row is lost.
                    result.Current = dataSource.CurrentTime.GroupJoin( dataSource.Current.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    // The same join is applied to the budget series against its own time array, so
                    // a slot missing from BudgetTime removes budget rows even when the current
                    // series has that key.
                    result.Budget = dataSource.BudgetTime.GroupJoin( dataSource.Budget.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.LastYear = dataSource.LastYearTime.GroupJoin( dataSource.LastYear.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    break;

                // The same query as in the Maand case. The grouping kind only picks the branch;
                // the slots come from the time arrays the caller put in dataSource.
                case MeasureSummaryGrouppingTypes.Week:
                    result.Current = dataSource.CurrentTime.GroupJoin( dataSource.Current.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.Budget = dataSource.BudgetTime.GroupJoin( dataSource.Budget.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.LastYear = dataSource.LastYearTime.GroupJoin( dataSource.LastYear.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    break;

                // Also the Maand query. Because OrderBy is stable, rows that share a Date.Key keep
                // the order the join gave them: slot order first, then source order.
                case MeasureSummaryGrouppingTypes.Day:
                    result.Current = dataSource.CurrentTime.GroupJoin( dataSource.Current.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.Budget = dataSource.BudgetTime.GroupJoin( dataSource.Budget.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.LastYear = dataSource.LastYearTime.GroupJoin( dataSource.LastYear.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    break;

                // Also the Maand query. Rows are matched on Group alone, so value must use the
                // same format as the Group strings stored for this time level.
                case MeasureSummaryGrouppingTypes.Jaar:
                    result.Current = dataSource.CurrentTime.GroupJoin( dataSource.Current.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.Budget = dataSource.BudgetTime.GroupJoin( dataSource.Budget.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.LastYear = dataSource.LastYearTime.GroupJoin( dataSource.LastYear.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    break;

                // Also the Maand query.
                case MeasureSummaryGrouppingTypes.YearWeek:
                    result.Current = dataSource.CurrentTime.GroupJoin( dataSource.Current.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.Budget = dataSource.BudgetTime.GroupJoin( dataSource.Budget.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.LastYear = dataSource.LastYearTime.GroupJoin( dataSource.LastYear.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    break;

                // Also the Maand query.
                case MeasureSummaryGrouppingTypes.YearMonth:
                    result.Current = dataSource.CurrentTime.GroupJoin( dataSource.Current.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.Budget = dataSource.BudgetTime.GroupJoin( dataSource.Budget.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.LastYear = dataSource.LastYearTime.GroupJoin( dataSource.LastYear.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    break;

                // From here on, rows are matched on a label property instead of Group. Unlike the
                // time cases, the output keeps every slot, even slots with no data.
                case MeasureSummaryGrouppingTypes.Region:
                    result = ForLabel( dataSource, f => f.Region == value );
                    break;

                case MeasureSummaryGrouppingTypes.Site:
                    result = ForLabel( dataSource, f => f.Site == value );
                    break;

                case MeasureSummaryGrouppingTypes.StockLocation:
                    result = ForLabel( dataSource, f => f.StockLocation == value );
                    break;

                case MeasureSummaryGrouppingTypes.StockType:
                    result = ForLabel( dataSource, f => f.StockType == value );
                    break;

                case MeasureSummaryGrouppingTypes.Team:
                    result = ForLabel( dataSource, f => f.Team == value );
                    break;

                case MeasureSummaryGrouppingTypes.TeamCountry:
                    result = ForLabel( dataSource, f => f.TeamCountry == value );
                    break;

                // Both kinds ignore value and the time arrays, and keep every row of each series,
                // including rows whose date matches no slot.
                case MeasureSummaryGrouppingTypes.Global:
                case MeasureSummaryGrouppingTypes.None:
                    result.Current = dataSource.Current.OrderBy( a => a.Date.Key );
                    result.Budget = dataSource.Budget.OrderBy( a => a.Date.Key );
                    result.LastYear = dataSource.LastYear.OrderBy( a => a.Date.Key );
                    break;
            }

            // Nothing has been enumerated yet; the filtering and sorting run when the caller
            // iterates the returned sequences.
            return result;
        }

        /// <summary>
        /// The rows of one label in the order of the time slots, with an empty row for a slot that has none
        /// </summary>
        private static MeasureDataSource ForLabel( MeasureDataSource dataSource, Func<ISummaryData, bool> isLabel ) {
            // Left outer join that keeps slot order and does no sort. Each slot yields its
            // matching rows, or a new CsvSummaryData that carries only that slot's Date when no
            // row matches. Rows whose key matches no slot are dropped. Example: slots k1, k2, k3
            // with label rows at k3 and k1 (twice) yield k1, k1, a placeholder for k2, then k3.
            IEnumerable<ISummaryData> InTimeSlots( TimeData[] times, IEnumerable<ISummaryData> rows ) =>
                times.GroupJoin( rows.Where( isLabel ), f => f.Key, s => s.Date.Key, ( f, res ) => res.DefaultIfEmpty( new CsvSummaryData { Date = f } ) ).SelectMany( a => a );

            // Each series is joined with its own time array, so the three series can have
            // different lengths and different placeholder positions.
            return new MeasureDataSource {
                Current = InTimeSlots( dataSource.CurrentTime, dataSource.Current ),
                Budget = InTimeSlots( dataSource.BudgetTime, dataSource.Budget ),
                LastYear = InTimeSlots( dataSource.LastYearTime, dataSource.LastYear )
            };
        }
    }
}
