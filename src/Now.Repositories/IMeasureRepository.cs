/*
 * Declares measure summary queries. GetDataSource returns the MeasureDataSource type that
 * GetSummary takes as its first argument, so a caller can obtain a source before summarising.
 */
using System.Collections.Generic;
using Now.Entities.Measure;

namespace Now.Repositories
{
	public interface IMeasureRepository {
		/// <summary>
		/// The global node defaults to null, so callers may omit it.
		/// </summary>
		IEnumerable<MeasureTreeNode> GetSummary(MeasureDataSource dataSource, MeasureSummaryGrouppingTypes groupping, MeasureSummaryPeriods period, MeasureDataFilters measureFilter, System.DateTime currentDate, MeasureObjectFilter objFilter, MeasureTreeNode global = null);
		MeasureFlashData GetFlash(MeasureSummaryGrouppingTypes groupping, MeasureDataFilters[] filters, string mainTitle, int week, int year, MeasureObjectFilter objFilter);
		IEnumerable<string> GetLabelsByDimention(MeasureSummaryGrouppingTypes groupType);
		MeasureDataSource GetDataSource(MeasureSummaryPeriods period, System.DateTime currentDate, MeasureObjectFilter objFilter);
	}
}
