using DraririxKernel.DataMapper.Memory;
using DraririxKernel.Dataspace;
using DraririxKernel.Repositories;
using Now.Entities.Measure;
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
            var result = new MeasureDataSource();
            switch ( groupping ) {
                case MeasureSummaryGrouppingTypes.Maand:
                    result.Current = dataSource.CurrentTime.GroupJoin( dataSource.Current.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.Budget = dataSource.BudgetTime.GroupJoin( dataSource.Budget.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.LastYear = dataSource.LastYearTime.GroupJoin( dataSource.LastYear.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    break;

                case MeasureSummaryGrouppingTypes.Week:
                    result.Current = dataSource.CurrentTime.GroupJoin( dataSource.Current.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.Budget = dataSource.BudgetTime.GroupJoin( dataSource.Budget.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.LastYear = dataSource.LastYearTime.GroupJoin( dataSource.LastYear.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    break;

                case MeasureSummaryGrouppingTypes.Day:
                    result.Current = dataSource.CurrentTime.GroupJoin( dataSource.Current.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.Budget = dataSource.BudgetTime.GroupJoin( dataSource.Budget.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.LastYear = dataSource.LastYearTime.GroupJoin( dataSource.LastYear.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    break;

                case MeasureSummaryGrouppingTypes.Jaar:
                    result.Current = dataSource.CurrentTime.GroupJoin( dataSource.Current.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.Budget = dataSource.BudgetTime.GroupJoin( dataSource.Budget.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.LastYear = dataSource.LastYearTime.GroupJoin( dataSource.LastYear.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    break;

                case MeasureSummaryGrouppingTypes.YearWeek:
                    result.Current = dataSource.CurrentTime.GroupJoin( dataSource.Current.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.Budget = dataSource.BudgetTime.GroupJoin( dataSource.Budget.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.LastYear = dataSource.LastYearTime.GroupJoin( dataSource.LastYear.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    break;

                case MeasureSummaryGrouppingTypes.YearMonth:
                    result.Current = dataSource.CurrentTime.GroupJoin( dataSource.Current.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.Budget = dataSource.BudgetTime.GroupJoin( dataSource.Budget.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    result.LastYear = dataSource.LastYearTime.GroupJoin( dataSource.LastYear.Where( f => f.Group == value ), f => f.Key, s => s.Date.Key, ( f, res ) => new { time = f, summary = res } ).SelectMany( a => a.summary, ( a, r ) => new { time = a, result = r } ).OrderBy( a => a.result.Date.Key ).Select( a => a.result );
                    break;

                case MeasureSummaryGrouppingTypes.None:
                    result.Current = dataSource.Current.OrderBy( a => a.Date.Key );
                    result.Budget = dataSource.Budget.OrderBy( a => a.Date.Key );
                    result.LastYear = dataSource.LastYear.OrderBy( a => a.Date.Key );
                    break;
            }

            return result;
        }
    }
}
