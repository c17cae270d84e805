/*
 * Declares the queries that a measure data store must answer, on top of the members inherited from
 * IRepository. Most queries are scoped by a Period, an explicit DateTime range or a string
 * interval. Several also take optional filters. The interface holds no state and fixes no call
 * order, so implementations decide how periods, intervals and null filters are read.
 */
using System;
using System.Collections.Generic;
using DraririxKernel.Date;
using Now.Entities;
using Now.Repositories.AccessEntities;
using DraririxKernel.Repositories;

namespace Now.Repositories
{
    public interface IMeasureDataRepository : IRepository
    {
        string GetRepositoryState();

        TotalDeliveryCosts GetTotalDeliveryCosts();

        /// <summary>
        /// The date may be omitted, in which case null is passed; the overload below takes an
        /// explicit from/to range instead.
        /// </summary>
        IEnumerable<DispatchedOrdersForPeriod> GetDispatchedOrdersStats(DateTime? date = null);

        IEnumerable<DispatchedOrdersForPeriod> GetDispatchedOrdersStats(DateTime dateFrom, DateTime dateTo);

        RevenueNow GetRevenueNow(Period period, bool isFull);

        RevenueNow GetBasicRevenueNow(Period period);

        /// <summary>
        /// Stock type and location code both default to null, so a caller can ask for a whole
        /// period without naming either filter.
        /// </summary>
        ReceivingData GetReceivingData(Period period, string stockType = null, string locationCode = null);

        PickingData GetPickingData(Period period, string locationCode = null);

        DispatchData GetDispatchData(Period period, string locationCode = null);

        IEnumerable<CountrySummary> GetCountriesStatistics(Period period);

        IEnumerable<ConsolidationLocationSummary> GetConsolidationLocationStatistics(DateTime dateFrom, DateTime dateTo);

        IEnumerable<SaleSummary> GetSalesStatistics(Period period);

        /// <summary>
        /// Origin is a nullable byte, so callers may pass null for it.
        /// </summary>
        IEnumerable<DailyPart> GetRevenueSeries(bool accrual, string country, byte? origin);

        IEnumerable<DispatchedOrdersInPeriod> GetDispatchedOrdersByDate(string interval);

        IEnumerable<ReceivedUnitsInPeriod> GetReceivedUnitsStatistics(string interval);

        IEnumerable<DispatchedUnitsInPeriod> GetDispatchedUnitsStatistics(string interval);

        IEnumerable<PickedUnitsInPeriod> GetPickedUnitsStatistics(string interval);

        IEnumerable<PickingTimeInPeriod> GetPickingTimeStatistics(string interval);

        /// <summary>
        /// The returned dictionary is keyed by int and built for a single date.
        /// </summary>
        Dictionary<int, SpeedoSectors> GetRevenueSectors(DateTime date);

        IEnumerable<RevenueData> GetHourRevenue(Period period);

        IEnumerable<RegistrationData> GetHourRegistrations(Period period);
    }
}
