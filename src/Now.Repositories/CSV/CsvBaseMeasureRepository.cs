/*
 * Abstract base for a measure repository that keeps three in-memory sets of summary rows (current,
 * budget and last year), each filled from a CSV file through the subclass's GetSummaryData
 * mapping. A query first narrows a set by the object filter and then by period dates, and
 * GetDataSource bundles the three narrowed sequences with the time filters that produced them.
 * GetCalculations then turns such a data source into one measure on a tree node: current data on
 * the node itself, budget on its first child and last year on its second. Loads must happen before
 * queries return anything, and the last-year set falls back to the current set while it has no
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraririxKernel.Dataspace;
using DraririxKernel.Extensions;
using Now.Entities.Measure;

namespace Now.Repositories.CSV
{
    /// <summary>
    /// Subclasses supply the row mapping, the summary tree and the flash data; everything else here
    /// is shared loading and filtering.
    /// </summary>
    public abstract class CsvBaseMeasureRepository : IMeasureRepository
    {

        /// <summary>
        /// Static, so one lock is shared by every instance of every subclass: a load in one
        /// repository waits for a load in any other. Only the Load methods take it; the protected
        /// properties and queries read the fields without locking.
        /// </summary>
        private static readonly object _lockObj = new object();

        /// <summary>
        /// The three lists start empty rather than null, so queries made before any load yield
        /// empty sequences instead of failing.
        /// </summary>
        private List<ISummaryData> _importedLastYear = new List<ISummaryData>();
        private List<ISummaryData> _importedBudget = new List<ISummaryData>();
        private List<ISummaryData> _importedCurrent = new List<ISummaryData>();

        /// <summary>
        /// When IsAny is false for the last-year list, for example before LoadLastYearData has run,
        /// last-year queries read the current rows instead, filtered with last year's dates by
        /// GetDataSource.
        /// </summary>
        protected List<ISummaryData> ImportedLastYear => _importedLastYear.IsAny() ? _importedLastYear: _importedCurrent;
        protected List<ISummaryData> ImportedBudget => _importedBudget;
        protected List<ISummaryData> ImportedCurrent => _importedCurrent;

        protected CsvBaseMeasureRepository()
        {
        }


        /// <summary>
        /// Protected and static, for subclasses to share; the order is Budget, DiffValue,
        /// DiffPercentage, Yoy.
        /// </summary>
        protected static string[] flashLabels = new[]
                                                {
                                                    MeasureLabels.Budget,
                                                    MeasureLabels.DiffValue,
                                                    MeasureLabels.DiffPercentage,
                                                    MeasureLabels.Yoy
                                                };

        /// <summary>
        /// Replaces the last-year rows with the rows of the given CSV file, each mapped by
        /// GetSummaryData. It returns true whenever it finishes; an exception from reading or
        /// mapping propagates to the caller instead of returning false.
        /// </summary>
        public bool LoadLastYearData(string fileName)
        {
            lock (_lockObj)
            {
                // The field is reset before reading, so if ReadCsv or the mapping throws, the
                // field is left as this empty list and ImportedLastYear falls back to the current
                // rows.
                _importedLastYear = new List<ISummaryData>();
                var result = DataHelper.ReadCsv(fileName, null);

                // ToList runs GetSummaryData for every row inside the lock, before the field is
                // replaced. Queries built earlier keep the list they were given and do not see the
                // new one.
                _importedLastYear = result.Select(GetSummaryData).ToList();
            }

            return true;
        }

        /// <summary>
        /// Same steps as LoadLastYearData for the budget rows; after a failed read the budget set
        /// stays empty, because this set has no fallback.
        /// </summary>
        public bool LoadBudgetData(string fileName)
        {
            lock (_lockObj)
            {
                _importedBudget = new List<ISummaryData>();
                var result = DataHelper.ReadCsv(fileName, null);

                _importedBudget = result.Select(GetSummaryData).ToList();
            }

            return true;
        }

        /// <summary>
        /// Same steps for the current rows, which also feed GetLabelsByDimention and, while the
        /// last-year set is empty, every last-year query.
        /// </summary>
        public bool LoadCurrentData(string fileName)
        {
            lock (_lockObj)
            {
                _importedCurrent = new List<ISummaryData>();
                var result = DataHelper.ReadCsv(fileName, null);

                _importedCurrent = result.Select(GetSummaryData).ToList();
            }

            return true;
        }

        /// <summary>
        /// Called once per CSV row during a load, while the shared lock is held; it turns one
        /// parsed DataPoint into a summary row.
        /// </summary>
        protected abstract ISummaryData GetSummaryData(DataPoint p);

        /// <summary>
        /// Budget rows are narrowed with the current-year dates that GetDataSource passes in, since
        /// budget and current cover the same period.
        /// </summary>
        protected IEnumerable<ISummaryData> GetBudgetByPeriod(MeasureSummaryPeriods period, TimeData[] filterDates,
                                                              MeasureObjectFilter objFilter)
        {
            // Only a deferred query is built here; no row is tested until the result is
            // enumerated.
            var imported = ApplyObjectFilter(ImportedBudget, objFilter);

            return MeasureCalculations.FilterByPeriod(imported, period, filterDates);
        }



        /// <summary>
        /// Last-year rows are narrowed with dates one year before the current date, as
        /// GetDataSource computes them.
        /// </summary>
        protected IEnumerable<ISummaryData> GetLastYearByPeriod(MeasureSummaryPeriods period, TimeData[] filterDates,
                                                                MeasureObjectFilter objFilter)
        {

            // Goes through the ImportedLastYear property, so with no last-year data this reads the
            // current rows under last year's dates.
            var imported = ApplyObjectFilter(ImportedLastYear, objFilter);

            return MeasureCalculations.FilterByPeriod(imported, period, filterDates);
        }

        protected IEnumerable<ISummaryData> GetCurrentByPeriod(MeasureSummaryPeriods period, TimeData[] filterDates,
                                                               MeasureObjectFilter objFilter)
        {
            // Current rows are narrowed with the current-year dates.
            var imported = ApplyObjectFilter(ImportedCurrent, objFilter);

            return MeasureCalculations.FilterByPeriod(imported, period, filterDates);
        }

        /// <summary>
        /// Each filter field that is not null or blank adds a Where clause, so a row must match
        /// every set field, compared case-insensitively. With Region "north" and Site "", only the
        /// region test applies and a row with Region "NORTH" is kept. If no field is set, the
        /// source list itself is returned. objFilter is dereferenced at once, so it must not be
        /// null.
        /// </summary>
        protected IEnumerable<ISummaryData> ApplyObjectFilter(List<ISummaryData> source, MeasureObjectFilter objFilter)
        {
            IEnumerable<ISummaryData> imported = source;

            //apply object filter
            if (objFilter.Region.IsNotNullOrTrimEmpty())
            {
                // The lambda captures objFilter itself, so its Region is read again at
                // enumeration; changing the filter object before the result is enumerated changes
                // what is returned.
                imported = imported.Where(s => s.Region.IsIgnoreCaseEqual(objFilter.Region));
            }

            if (objFilter.Site.IsNotNullOrTrimEmpty())
            {
                imported = imported.Where(s => s.Site.IsIgnoreCaseEqual(objFilter.Site));
            }

            if (objFilter.StockLocation.IsNotNullOrTrimEmpty())
            {
                imported = imported.Where(s => s.StockLocation.IsIgnoreCaseEqual(objFilter.StockLocation));
            }

            if (objFilter.StockType.IsNotNullOrTrimEmpty())
            {
                imported = imported.Where(s => s.StockType.IsIgnoreCaseEqual(objFilter.StockType));
            }

            if (objFilter.Team.IsNotNullOrTrimEmpty())
            {
                imported = imported.Where(s => s.Team.IsIgnoreCaseEqual(objFilter.Team));
            }

            if (objFilter.TeamCountry.IsNotNullOrTrimEmpty())
            {
                imported = imported.Where(s => s.TeamCountry.IsIgnoreCaseEqual(objFilter.TeamCountry));
            }

            return imported;
        }


        /// <summary>
        /// Writes one measure into node for current, budget and last year in one step: node.Data
        /// from Current, node.Nodes[0].Data from Budget and node.Nodes[1].Data from LastYear. node
        /// must already have at least two child nodes in that order, or the indexing throws.
        /// </summary>
        protected static void GetCalculations(MeasureDataFilters measureFilter, MeasureTreeNode node,
                                              MeasureDataSource dataSource)
        {
            // Every case calls the same MeasureCalculations function on all three sequences; the
            // deferred filters in the data source run when those functions enumerate them.
            switch (measureFilter)
            {
                case MeasureDataFilters.Revenue:
                    node.Data = MeasureCalculations.GetSummaryRevenue(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryRevenue(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryRevenue(dataSource.LastYear);
                    break;
                case MeasureDataFilters.Margin:
                    node.Data = MeasureCalculations.GetSummaryMargin(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryMargin(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryMargin(dataSource.LastYear);
                    break;
                case MeasureDataFilters.MarginPercentage:
                    node.Data = MeasureCalculations.GetSummaryMarginPercentage(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryMarginPercentage(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryMarginPercentage(dataSource.LastYear);
                    break;
                case MeasureDataFilters.ItemsRevenue:
                    node.Data = MeasureCalculations.GetSummaryItemsRevenue(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryItemsRevenue(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryItemsRevenue(dataSource.LastYear);
                    break;
                case MeasureDataFilters.ItemsMarginPercentage:
                    node.Data = MeasureCalculations.GetSummaryItemsMarginPercentage(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryItemsMarginPercentage(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryItemsMarginPercentage(dataSource.LastYear);
                    break;
                case MeasureDataFilters.DeliveryRevenue:
                    node.Data = MeasureCalculations.GetSummaryDeliveryRevenue(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryDeliveryRevenue(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryDeliveryRevenue(dataSource.LastYear);
                    break;
                case MeasureDataFilters.DeliveryMarginPercentage:
                    node.Data = MeasureCalculations.GetSummaryDeliveryMarginPercentage(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryDeliveryMarginPercentage(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryDeliveryMarginPercentage(dataSource.LastYear);
                    break;
                case MeasureDataFilters.Refunds:
                    node.Data = MeasureCalculations.GetSummaryRefunds(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryRefunds(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryRefunds(dataSource.LastYear);
                    break;
                case MeasureDataFilters.Returns:
                    node.Data = MeasureCalculations.GetSummaryReturns(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryReturns(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryReturns(dataSource.LastYear);
                    break;
                case MeasureDataFilters.NetRevenue:
                    node.Data = MeasureCalculations.GetSummaryNetRevenue(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryNetRevenue(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryNetRevenue(dataSource.LastYear);
                    break;
                case MeasureDataFilters.NetMargin:
                    node.Data = MeasureCalculations.GetSummaryNetMargin(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryNetMargin(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryNetMargin(dataSource.LastYear);
                    break;
                case MeasureDataFilters.NetMarginPercentage:
                    node.Data = MeasureCalculations.GetSummaryNetMarginPercentage(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryNetMarginPercentage(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryNetMarginPercentage(dataSource.LastYear);
                    break;
                case MeasureDataFilters.AvgOrderValue:
                    node.Data = MeasureCalculations.GetSummaryAvgOrders(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryAvgOrders(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryAvgOrders(dataSource.LastYear);
                    break;
                case MeasureDataFilters.AvgPerBuyers:
                    node.Data = MeasureCalculations.GetSummaryAvgPerBuyer(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryAvgPerBuyer(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryAvgPerBuyer(dataSource.LastYear);
                    break;
                case MeasureDataFilters.AvgPerInvoice:
                    node.Data = MeasureCalculations.GetSummaryAvgInvoice(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryAvgInvoice(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryAvgInvoice(dataSource.LastYear);
                    break;
                case MeasureDataFilters.Cogs:
                    node.Data = MeasureCalculations.GetSummaryCogs(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryCogs(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryCogs(dataSource.LastYear);
                    break;
                case MeasureDataFilters.ItemsCogs:
                    node.Data = MeasureCalculations.GetSummaryItemsCogs(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryItemsCogs(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryItemsCogs(dataSource.LastYear);
                    break;
                case MeasureDataFilters.DeliveryCogs:
                    node.Data = MeasureCalculations.GetSummaryDeliveryCogs(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryDeliveryCogs(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryDeliveryCogs(dataSource.LastYear);
                    break;
                case MeasureDataFilters.DeliveryAvgOrderValue:
                    node.Data = MeasureCalculations.GetSummaryDeliveryAvgOrders(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryDeliveryAvgOrders(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryDeliveryAvgOrders(dataSource.LastYear);
                    break;
                case MeasureDataFilters.DeliveryAvgPerBuyers:
                    node.Data = MeasureCalculations.GetSummaryDeliveryAvgPerBuyer(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryDeliveryAvgPerBuyer(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryDeliveryAvgPerBuyer(dataSource.LastYear);
                    break;
                case MeasureDataFilters.DeliveryAvgPerInvoice:
                    node.Data = MeasureCalculations.GetSummaryDeliveryAvgInvoice(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryDeliveryAvgInvoice(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryDeliveryAvgInvoice(dataSource.LastYear);
                    break;
                case MeasureDataFilters.ItemsAvgOrderValue:
                    node.Data = MeasureCalculations.GetSummaryItemsAvgOrders(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryItemsAvgOrders(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryItemsAvgOrders(dataSource.LastYear);
                    break;
                case MeasureDataFilters.ItemsAvgPerBuyers:
                    node.Data = MeasureCalculations.GetSummaryItemsAvgPerBuyer(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryItemsAvgPerBuyer(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryItemsAvgPerBuyer(dataSource.LastYear);
                    break;
                case MeasureDataFilters.ItemsAvgPerInvoice:
                    node.Data = MeasureCalculations.GetSummaryItemsAvgInvoice(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryItemsAvgInvoice(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryItemsAvgInvoice(dataSource.LastYear);
                    break;
                case MeasureDataFilters.RefundsPercentage:
                    node.Data = MeasureCalculations.GetSummaryRefundsPercentage(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryRefundsPercentage(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryRefundsPercentage(dataSource.LastYear);
                    break;
                case MeasureDataFilters.ReturnsPercentage:
                    node.Data = MeasureCalculations.GetSummaryReturnsPercentage(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryReturnsPercentage(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryReturnsPercentage(dataSource.LastYear);
                    break;
                case MeasureDataFilters.RefundsUFFPercentage:
                    node.Data = MeasureCalculations.GetSummaryRefundsUFFPercentage(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryRefundsUFFPercentage(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryRefundsUFFPercentage(dataSource.LastYear);
                    break;
                case MeasureDataFilters.RefundsOtherPercentage:
                    node.Data = MeasureCalculations.GetSummaryRefundsOtherPercentage(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryRefundsOtherPercentage(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryRefundsOtherPercentage(dataSource.LastYear);
                    break;
                case MeasureDataFilters.RefundsUFF:
                    node.Data = MeasureCalculations.GetSummaryRefundsUFF(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryRefundsUFF(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryRefundsUFF(dataSource.LastYear);
                    break;
                case MeasureDataFilters.RefundsOther:
                    node.Data = MeasureCalculations.GetSummaryRefundsOther(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryRefundsOther(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryRefundsOther(dataSource.LastYear);
                    break;
                case MeasureDataFilters.Buyers:
                    node.Data = MeasureCalculations.GetSummaryBuyers(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryBuyers(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryBuyers(dataSource.LastYear);
                    break;
                case MeasureDataFilters.Orders:
                    node.Data = MeasureCalculations.GetSummaryOrders(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryOrders(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryOrders(dataSource.LastYear);
                    break;
                case MeasureDataFilters.Invoices:
                    node.Data = MeasureCalculations.GetSummaryInvoices(dataSource.Current);
                    node.Nodes[0].Data = MeasureCalculations.GetSummaryInvoices(dataSource.Budget);
                    node.Nodes[1].Data = MeasureCalculations.GetSummaryInvoices(dataSource.LastYear);
                    break;
                // Any filter without a case gets zeros rather than an exception.
                default:
                    var budget = node.Nodes[0];
                    var last = node.Nodes[1];
                    // The chained assignment gives all three nodes the same 12-element array
                    // object, so changing it through one node changes it for the other two.
                    node.Data =
                        budget.Data =
                        last.Data = MeasureCalculations.GetEmptyDecimalArray(12);
                    break;
            }
        }

        /// <summary>
        /// Returns each distinct value of the chosen dimension, taken only from the current rows,
        /// never from budget or last-year rows. Distinct uses the default case-sensitive string
        /// comparison, so "North" and "NORTH" both appear even though ApplyObjectFilter treats them
        /// as equal.
        /// </summary>
        public IEnumerable<string> GetLabelsByDimention(MeasureSummaryGrouppingTypes groupType)
        {
            switch (groupType)
            {
                case MeasureSummaryGrouppingTypes.Region:
                    // ImportedCurrent is read when this method runs, so the returned sequence
                    // stays tied to that list even if a later load replaces it.
                    return ImportedCurrent.Select(p => p.Region).Distinct();
                case MeasureSummaryGrouppingTypes.Site:
                    return ImportedCurrent.Select(p => p.Site).Distinct();
                case MeasureSummaryGrouppingTypes.StockLocation:
                    return ImportedCurrent.Select(p => p.StockLocation).Distinct();
                case MeasureSummaryGrouppingTypes.Team:
                    return ImportedCurrent.Select(p => p.Team).Distinct();
                case MeasureSummaryGrouppingTypes.StockType:
                    return ImportedCurrent.Select(p => p.StockType).Distinct();
                case MeasureSummaryGrouppingTypes.TeamCountry:
                    return ImportedCurrent.Select(p => p.TeamCountry).Distinct();
                default:
                    // Any grouping type without a case here throws instead of returning an empty
                    // list.
                    throw new ArgumentOutOfRangeException("groupType");
            }
        }

        /// <summary>
        /// Builds the three period-filtered sequences for one date and object filter. The budget
        /// and current sets share the current dates and the last-year set gets dates one year
        /// earlier. The sequences are deferred and are only enumerated later, for example by
        /// GetCalculations.
        /// </summary>
        public MeasureDataSource GetDataSource(MeasureSummaryPeriods period, DateTime currentDate, MeasureObjectFilter objFilter)
        {
            var currentTimeFilters = MeasureCalculations.GetFilterTimes(period, currentDate);
            // AddYears(-1) moves the date back one calendar year; from 29 February it lands on 28
            // February, because the year before has no leap day.
            var lastYearTimeFilters = MeasureCalculations.GetFilterTimes(period, currentDate.AddYears(-1));

            // The time filters are stored next to the data, so consumers know which dates each
            // sequence was narrowed by.
            var dataSource = new MeasureDataSource
                                 {
                                     BudgetTime = currentTimeFilters,
                                     CurrentTime = currentTimeFilters,
                                     LastYearTime = lastYearTimeFilters,
                                     Budget = GetBudgetByPeriod(period, currentTimeFilters, objFilter),
                                     LastYear = GetLastYearByPeriod(period, lastYearTimeFilters, objFilter),
                                     Current = GetCurrentByPeriod(period, currentTimeFilters, objFilter)
                                 };
            return dataSource;
        }

        /// <summary>
        /// Subclasses build the summary tree from a data source made by GetDataSource; global is
        /// optional and defaults to null.
        /// </summary>
        public abstract IEnumerable<MeasureTreeNode> GetSummary(MeasureDataSource dataSource,
                                                                MeasureSummaryGrouppingTypes measureSummaryGrouppingTypes
                                                                , MeasureSummaryPeriods period,
                                                                MeasureDataFilters measureFilter, DateTime currentDate,
                                                                MeasureObjectFilter objFilter,

                                                                MeasureTreeNode global = null);

        /// <summary>
        /// Subclasses build the flash report for the given week and year, the measure filters and
        /// the object filter.
        /// </summary>
        public abstract MeasureFlashData GetFlash(MeasureSummaryGrouppingTypes groupping, MeasureDataFilters[] filters, string mainTitle,
                                         int week, int year, MeasureObjectFilter objFilter);
    }
}
