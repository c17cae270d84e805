/*
 * Builds the per-period figures behind measure reports. GetFilterTimes picks twelve periods around
 * a date: days, a run of weeks that wraps using ISO week counts, or July through June.
 * FilterByPeriod left-joins summary rows onto those periods and sums them per period and
 * dimension. The GetSummary* methods fold rows into one rounded decimal per distinct Date.Key. The
 * flash methods pick a summary by filter for the current, budget and last-year sets and keep the
 * first period's value. CountDiffs and CleanZeros reshape MeasureTreeNode trees whose Data arrays
 * hold boxed decimals.
 */
namespace Now.Repositories
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using DraririxKernel.Dataspace;
    using DraririxKernel.Extensions;
    using Entities.Measure;
    using Repositories.CSV;

    /// <summary>
    /// Holds no fields, so every method works only from its arguments and no call depends on
    /// another having run first; several members are extension methods on MeasureTreeNode and
    /// DataPoint.
    /// </summary>
    internal static class MeasureCalculations
    {
        #region Summary

        /// <summary>
        /// Sums Delivery.Cogs per Date.Key and rounds each sum to two places with decimal.Round's
        /// default to-even rule, so 1.125 becomes 1.12 and 1.135 becomes 1.14. The array has one
        /// slot per distinct key, in the order each key is first met in the input, not a fixed
        /// twelve; only the empty case falls back to twelve zeros.
        /// </summary>
        internal static object[] GetSummaryDeliveryCogs(IEnumerable<ISummaryData> summaryData)
        {
            // Every GetSummary* method has this shape. Input that IsAny accepts is grouped and
            // folded, and any other input yields GetEmptyDecimalArray(12). Both branches box
            // decimals, which the (decimal) unboxing casts in the flash methods depend on.
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(g => decimal.Round(g.Sum(p => p.Delivery.Cogs), 2))
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Same per-key fold over Items.Cogs. Items and delivery costs are each summed from their
        /// own fields rather than derived from Total.Cogs, and nothing here checks that they add up
        /// to the total.
        /// </summary>
        internal static object[] GetSummaryItemsCogs(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key).Select(g => decimal.Round(g.Sum(p => p.Items.Cogs), 2))
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Per-key sum of Total.Cogs, the cost that GetSummaryMargin, GetSummaryMarginPercentage
        /// and both net margin methods subtract from Total.Revenue.
        /// </summary>
        internal static object[] GetSummaryCogs(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key).Select(g => decimal.Round(g.Sum(p => p.Total.Cogs), 2))
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Per-key sum of Invoices. Rounding to two places leaves whole counts unchanged, and the
        /// result is still a boxed decimal like every other summary.
        /// </summary>
        internal static object[] GetSummaryInvoices(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key).Select(g => decimal.Round(g.Sum(p => p.Invoices), 2)).Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Per-key sum of Buyers, the divisor in the three AvgPerBuyer methods. Counts are added
        /// across rows and dimensions, so a buyer present in two rows is counted twice.
        /// </summary>
        internal static object[] GetSummaryBuyers(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key).Select(g => decimal.Round(g.Sum(p => p.Buyers), 2)).Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Per-key sum of Orders, the divisor used by the three AvgOrders methods.
        /// </summary>
        internal static object[] GetSummaryOrders(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key).Select(g => decimal.Round(g.Sum(p => p.Orders), 2)).Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Divides summed Total.Revenue by summed Buyers per key and rounds once after dividing, so
        /// the result is a ratio of sums, not a mean of per-row averages. A key with zero buyers
        /// gives 0 instead of throwing DivideByZeroException. Revenue 1000 over 3 buyers gives
        /// 333.33.
        /// </summary>
        internal static object[] GetSummaryAvgPerBuyer(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(g => new {revenue = g.Sum(p => p.Total.Revenue), buyers = g.Sum(p => p.Buyers)})
                    .Select(
                        a => a.buyers != 0 ? decimal.Round(a.revenue/
                                                           a.buyers, 2)
                            : 0)
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }


        /// <summary>
        /// Total.Revenue over Invoices per key, with the same ratio-of-sums rule and zero guard;
        /// revenue 250 over 4 invoices gives 62.50.
        /// </summary>
        internal static object[] GetSummaryAvgInvoice(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(g => new {revenue = g.Sum(p => p.Total.Revenue), invoices = g.Sum(p => p.Invoices)})
                    .Select(
                        a => a.invoices != 0 ? decimal.Round(
                            a.revenue/
                            a.invoices, 2)
                            : 0)
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Total.Revenue over Orders per key. Zero orders yield 0 rather than an exception, and
        /// revenue 100 over 3 orders gives 33.33 after rounding the full quotient once.
        /// </summary>
        internal static object[] GetSummaryAvgOrders(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(g => new {revenue = g.Sum(p => p.Total.Revenue), orders = g.Sum(p => p.Orders)})
                    .Select(
                        a => a.orders != 0 ? decimal.Round(
                            a.revenue/
                            a.orders, 2)
                            : 0)
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Net margin as a percent of Total.Revenue per key: (revenue − cogs − refunds − returns) /
        /// revenue × 100, rounded only at the end. Revenue 1000, cogs 600, refunds 50 and returns
        /// 30 give 320 / 1000 × 100 = 32.00. Only Refunds and Returns are deducted; RefundsUFF and
        /// RefundsOther play no part. Zero revenue yields 0.
        /// </summary>
        internal static object[] GetSummaryNetMarginPercentage(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(
                        g =>
                            new
                            {
                                revenue = g.Sum(p => p.Total.Revenue),
                                margin =
                                    g.Sum(p => p.Total.Revenue) -
                                    g.Sum(p => p.Total.Cogs) -
                                    g.Sum(p => p.Refunds) -
                                    g.Sum(p => p.Returns)
                            })
                    .Select(a => a.revenue != 0 ? decimal.Round(a.margin/
                                                                  a.revenue*
                                                                  100, 2)
                        : 0)
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Delivery.Revenue per buyer per key. The divisor is the row's whole Buyers count, the
        /// same one the total and items variants use, so delivery revenue 90 with 4 buyers gives
        /// 22.50.
        /// </summary>
        internal static object[] GetSummaryDeliveryAvgPerBuyer(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(g => new {revenue = g.Sum(p => p.Delivery.Revenue), buyers = g.Sum(p => p.Buyers)})
                    .Select(
                        a => a.buyers != 0 ? decimal.Round(a.revenue/
                                                           a.buyers, 2)
                            : 0)
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Delivery.Revenue over summed Invoices per key; 0 when the invoice sum for that key is
        /// zero.
        /// </summary>
        internal static object[] GetSummaryDeliveryAvgInvoice(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(g => new {revenue = g.Sum(p => p.Delivery.Revenue), invoices = g.Sum(p => p.Invoices)})
                    .Select(
                        a => a.invoices != 0 ? decimal.Round(
                            a.revenue/
                            a.invoices, 2)
                            : 0)
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Delivery.Revenue over summed Orders per key; 0 when no orders are summed for that key.
        /// </summary>
        internal static object[] GetSummaryDeliveryAvgOrders(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(g => new {revenue = g.Sum(p => p.Delivery.Revenue), orders = g.Sum(p => p.Orders)})
                    .Select(
                        a => a.orders != 0 ? decimal.Round(
                            a.revenue/
                            a.orders, 2)
                            : 0)
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Items.Revenue per buyer per key, with the same divisor and zero guard as the total
        /// version.
        /// </summary>
        internal static object[] GetSummaryItemsAvgPerBuyer(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(g => new {revenue = g.Sum(p => p.Items.Revenue), buyers = g.Sum(p => p.Buyers)})
                    .Select(
                        a => a.buyers != 0 ? decimal.Round(a.revenue/
                                                           a.buyers, 2)
                            : 0)
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Items.Revenue over summed Invoices per key; 0 when there are no invoices.
        /// </summary>
        internal static object[] GetSummaryItemsAvgInvoice(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(g => new {revenue = g.Sum(p => p.Items.Revenue), invoices = g.Sum(p => p.Invoices)})
                    .Select(
                        a => a.invoices != 0 ? decimal.Round(
                            a.revenue/
                            a.invoices, 2)
                            : 0)
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Items.Revenue over summed Orders per key; revenue 10 over 3 orders gives 3.333…, which
        /// rounds to 3.33.
        /// </summary>
        internal static object[] GetSummaryItemsAvgOrders(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(g => new {revenue = g.Sum(p => p.Items.Revenue), orders = g.Sum(p => p.Orders)})
                    .Select(
                        a => a.orders != 0 ? decimal.Round(
                            a.revenue/
                            a.orders, 2)
                            : 0)
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Net margin amount per key: Total.Revenue minus Total.Cogs, Refunds and Returns. Each
        /// term is summed separately, then combined and rounded once. Negative results pass through
        /// unchanged.
        /// </summary>
        internal static object[] GetSummaryNetMargin(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(
                        g =>
                            decimal.Round(
                                g.Sum(p => p.Total.Revenue) - g.Sum(p => p.Total.Cogs) - g.Sum(p => p.Refunds) - g.Sum(
                                    p => p.Returns), 2))
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Net revenue per key is Total.Revenue less Refunds and Returns. Cost is not deducted,
        /// which is what separates it from GetSummaryNetMargin; 1000 − 50 − 30 gives 920.00.
        /// </summary>
        internal static object[] GetSummaryNetRevenue(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(
                        g =>
                            decimal.Round(g.Sum(p => p.Total.Revenue) - g.Sum(p => p.Refunds) - g.Sum(p => p.Returns), 2))
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Per-key sum of Returns, the amount the net revenue and net margin methods deduct.
        /// </summary>
        internal static object[] GetSummaryReturns(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key).Select(g => decimal.Round(g.Sum(p => p.Returns), 2)).Cast<object>
                    ()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Per-key sum of Refunds. RefundsUFF and RefundsOther are summed by their own methods, and
        /// nothing here ties them to this total.
        /// </summary>
        internal static object[] GetSummaryRefunds(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key).Select(g => decimal.Round(g.Sum(p => p.Refunds), 2)).Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Refunds as a percent of Total.Revenue per key: refunds 25 on revenue 400 give 6.25. Zero
        /// revenue gives 0 even when refunds are nonzero.
        /// </summary>
        internal static object[] GetSummaryRefundsPercentage(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(
                        g => new {revenue = g.Sum(p => p.Total.Revenue), refunds = g.Sum(p => p.Refunds)})
                    .Select(
                        a => a.revenue != 0 ? decimal.Round(a.refunds/
                                                              a.revenue*
                                                              100, 2)
                            : 0)
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Returns as a percent of Total.Revenue per key, with the same zero-revenue rule; returns
        /// 30 on 1200 give 2.50.
        /// </summary>
        internal static object[] GetSummaryReturnsPercentage(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(
                        g => new {revenue = g.Sum(p => p.Total.Revenue), returns = g.Sum(p => p.Returns)})
                    .Select(
                        a => a.revenue != 0 ? decimal.Round(a.returns/
                                                              a.revenue*
                                                              100, 2)
                            : 0)
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Delivery margin percent per key: (Delivery.Revenue − Delivery.Cogs) / Delivery.Revenue ×
        /// 100. The denominator is delivery revenue, not total revenue. Delivery revenue 80 with
        /// cogs 100 gives −25.00, so negative percentages come through.
        /// </summary>
        internal static object[] GetSummaryDeliveryMarginPercentage(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(g => new {revenue = g.Sum(p => p.Delivery.Revenue), margin = g.Sum(p => p.Delivery.Revenue) - g.Sum(p => p.Delivery.Cogs)})
                    .Select(
                        a => a.revenue != 0 ? decimal.Round(
                            a.margin/
                            a.revenue*100, 2)
                            : 0)
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Delivery.Revenue less Delivery.Cogs per key; refunds and returns are not deducted here.
        /// </summary>
        internal static object[] GetSummaryDeliveryMargin(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(g => decimal.Round(g.Sum(p => p.Delivery.Revenue) - g.Sum(p => p.Delivery.Cogs), 2))
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Per-key sum of Delivery.Revenue, the numerator of the three delivery averages.
        /// </summary>
        internal static object[] GetSummaryDeliveryRevenue(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key).Select(g => decimal.Round(g.Sum(p => p.Delivery.Revenue), 2))
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Items margin as a percent of Items.Revenue per key: revenue 500 with cogs 350 gives 150
        /// / 500 × 100 = 30.00. Zero items revenue gives 0.
        /// </summary>
        internal static object[] GetSummaryItemsMarginPercentage(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(
                        g => new
                    {
                        revenue = g.Sum(p => p.Items.Revenue),
                        margin = g.Sum(p => p.Items.Revenue) - g.Sum(p => p.Items.Cogs)
                    })
                    .Select(a => a.revenue != 0 ? decimal.Round(a.margin/
                                                                  a.revenue*
                                                                  100, 2)
                        : 0)
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Items.Revenue minus Items.Cogs per key, rounded to two places. Unlike its siblings it is
        /// private, so only members of this class can call it.
        /// </summary>
        private static object[] GetSummaryItemsMargin(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(g => decimal.Round(g.Sum(p => p.Items.Revenue) - g.Sum(p => p.Items.Cogs), 2))
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Per-key sum of Items.Revenue, the numerator of the three items averages.
        /// </summary>
        internal static object[] GetSummaryItemsRevenue(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key).Select(g => decimal.Round(g.Sum(p => p.Items.Revenue), 2))
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Gross margin as a percent of Total.Revenue per key, before refunds and returns: revenue
        /// 1000 and cogs 600 give 40.00. The net version differs from it whenever refunds or
        /// returns are nonzero.
        /// </summary>
        internal static object[] GetSummaryMarginPercentage(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(
                        g => new
                    {
                        revenue = g.Sum(p => p.Total.Revenue),
                        margin = g.Sum(p => p.Total.Revenue) - g.Sum(p => p.Total.Cogs)
                    })
                    .Select(a => a.revenue != 0 ? decimal.Round(a.margin/
                                                                  a.revenue*
                                                                  100, 2)
                        : 0)
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Total.Revenue minus Total.Cogs per key, rounded to two places, without refunds or
        /// returns.
        /// </summary>
        internal static object[] GetSummaryMargin(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(g => decimal.Round(g.Sum(p => p.Total.Revenue) - g.Sum(p => p.Total.Cogs), 2))
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Per-key sum of Total.Revenue, the base every total-level percentage method divides by.
        /// </summary>
        internal static object[] GetSummaryRevenue(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key).Select(g => decimal.Round(g.Sum(p => p.Total.Revenue), 2)).Cast
                    <object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Per-key sum of RefundsUFF, summed independently of Refunds.
        /// </summary>
        internal static object[] GetSummaryRefundsUFF(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key).Select(g => decimal.Round(g.Sum(p => p.RefundsUFF), 2)).Cast
                    <object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Per-key sum of RefundsOther, summed independently of Refunds.
        /// </summary>
        internal static object[] GetSummaryRefundsOther(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key).Select(g => decimal.Round(g.Sum(p => p.RefundsOther), 2)).Cast
                    <object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// RefundsUFF as a percent of Total.Revenue per key: 12 on revenue 300 gives 4.00. It is 0
        /// when revenue sums to zero.
        /// </summary>
        internal static object[] GetSummaryRefundsUFFPercentage(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(
                        g => new {revenue = g.Sum(p => p.Total.Revenue), refunds = g.Sum(p => p.RefundsUFF)})
                    .Select(
                        a => a.revenue != 0 ? decimal.Round(a.refunds/
                                                              a.revenue*
                                                              100, 2)
                            : 0)
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// RefundsOther as a percent of Total.Revenue per key, with the same zero-revenue guard.
        /// </summary>
        internal static object[] GetSummaryRefundsOtherPercentage(IEnumerable<ISummaryData> summaryData)
        {
            return summaryData.IsAny()
                ? summaryData.GroupBy(p => p.Date.Key)
                    .Select(
                        g => new {revenue = g.Sum(p => p.Total.Revenue), refunds = g.Sum(p => p.RefundsOther)})
                    .Select(
                        a => a.revenue != 0 ? decimal.Round(a.refunds/
                                                              a.revenue*
                                                              100, 2)
                            : 0)
                    .Cast<object>()
                    .ToArray()
                : GetEmptyDecimalArray(12);
        }

        /// <summary>
        /// Returns length boxed decimal zeros, the fallback for empty input. Because the elements
        /// are decimals, callers can unbox them with (decimal) exactly like computed values. A
        /// negative length throws OverflowException from the array allocation.
        /// </summary>
        internal static object[] GetEmptyDecimalArray(int length)
        {
            return new decimal[length].Cast<object>().ToArray();
        }

        /// <summary>
        /// Returns length boxed int zeros. These unbox only as int, so a (decimal) cast like those
        /// in CountDiffs, CleanZeros or the flash methods throws InvalidCastException on them.
        /// </summary>
        internal static object[] GetEmptyIntArray(int length)
        {
            return new int[length].Cast<object>().ToArray();
        }

        #endregion

        #region Tree

        /// <summary>
        /// For each direct child, appends two nodes that compare the parent's Data with the
        /// child's, position by position. DiffValue holds parent − child and DiffPercentage holds
        /// (parent / child − 1) × 100, both rounded to two places. Parent 120 against child 100
        /// gives 20.00 and 20.00. Zip stops at the shorter array. Children are changed in place and
        /// the same node is returned, so a second call appends a second pair.
        /// </summary>
        internal static MeasureTreeNode CountDiffs(this MeasureTreeNode node)
        {
            foreach (MeasureTreeNode cn in node.Nodes)
            {
                // Only the parent value a is checked: parent 0 against child 50 gives 0, not −50.
                // Both Data values must be object[] arrays of boxed decimals, or the casts throw
                // InvalidCastException.
                cn.Nodes.Add(new MeasureTreeNode(MeasureLabels.DiffValue)
                {
                    Data = ((object[]) node.Data).Zip((object[]) cn.Data, (a, b) => decimal.Round((decimal) a != 0 ? (decimal) a - (decimal) b : 0, 2)).Cast<object>().ToArray()
                });
                // Both operands must be nonzero before dividing, which avoids
                // DivideByZeroException; parent 90 against child 100 gives (0.9 − 1) × 100 =
                // −10.00. The values come from cn.Data, not from the DiffValue node just added,
                // which sits in cn.Nodes.
                cn.Nodes.Add(new MeasureTreeNode(MeasureLabels.DiffPercentage)
                {
                    Data = ((object[]) node.Data).Zip((object[]) cn.Data,
                        (a, b) =>
                            decimal.Round((
                                (decimal) b != 0 && (decimal) a != 0 ?
                                ((decimal) a/(decimal) b) - 1
                                : 0)*100, 2)).Cast<object>().ToArray()
                });
            }
            // Returns the receiver so the call can be chained, for example into CleanZeros.
            return node;
        }

        /// <summary>
        /// Builds a new node with the same Name, Filter and Data array reference. It copies over
        /// only the direct children whose Data holds at least one nonzero decimal. Kept children
        /// are the same objects, with their own children untouched, and nothing below the first
        /// level is filtered. A child with an empty Data array has nothing nonzero and is dropped.
        /// The input node is not modified.
        /// </summary>
        internal static MeasureTreeNode CleanZeros(this MeasureTreeNode node)
        {
            MeasureTreeNode rNode = new MeasureTreeNode(node.Name, node.Filter)
            {
                Data = (object[])node.Data
            };

            // The predicate unboxes each element as decimal, so Data holding boxed ints or nulls
            // throws here instead of counting as zero.
            foreach (var cn in from treeNode in node.Nodes
                               where ((object[]) treeNode.Data).Any(o => (decimal) o != 0)
                               select treeNode)
            {
                rNode.Nodes.Add(cn);
            }
            return rNode;
        }

        #endregion

        #region Csv

        /// <summary>
        /// Left-joins each TimeData in filterArray with the source rows that share its period
        /// fields. Rows are then grouped by those fields plus Region, Site, StockType,
        /// StockLocation, Team and TeamCountry, and every amount is summed into a new
        /// CsvSummaryData. Source rows whose period is not in filterArray are dropped. The returned
        /// query is deferred, so each enumeration reruns the join against source.
        /// </summary>
        internal static IEnumerable<ISummaryData> FilterByPeriod(IEnumerable<ISummaryData> source, MeasureSummaryPeriods period, TimeData[] filterArray)
        {
            // Each case joins only on the fields that identify its period, so other TimeData
            // fields on source rows, such as Day in the monthly case, do not affect matching.
            switch (period)
            {
                case MeasureSummaryPeriods.Monthly:
                    // The join walks filterArray in order and GroupBy keeps first-seen order, so
                    // output follows filterArray. A twelve-entry array from GetFilterTimes thus
                    // feeds the GetSummary* methods one Date.Key per period, in order. A period
                    // listed twice in filterArray would join the same source rows twice and double
                    // their sums. An unmatched period gets a CsvSummaryData carrying only Date =
                    // f, so its other values are CsvSummaryData's defaults.
                    return
                        (from f in filterArray
                         join s in source on new { f.Month, f.Year } equals new { s.Date.Month, s.Date.Year } into results
                         from r in results.DefaultIfEmpty(new CsvSummaryData { Date = f })
                         select new { f, r })
                            .GroupBy(
                                a =>
                                    new
                                    {
                                        a.r.Date.Year,
                                        a.r.Date.Month,
                                        a.r.Region,
                                        a.r.Site,
                                        a.r.StockType,
                                        a.r.StockLocation,
                                        a.r.Team,
                                        a.r.TeamCountry
                                    },
                                a => a.r).Select(
                                    g =>
                                        new CsvSummaryData
                                        {
                                            Date =
                                                new TimeData
                                                {
                                                    Year = g.Key.Year,
                                                    Month = g.Key.Month,
                                                    Key = g.Key.Year + "-" + g.Key.Month.ToString("00")
                                                },
                                            Region = g.Key.Region,
                                            Site = g.Key.Site,
                                            StockType = g.Key.StockType,
                                            StockLocation = g.Key.StockLocation,
                                            Team = g.Key.Team,
                                            TeamCountry = g.Key.TeamCountry,
                                            Total =
                                                new FinanceData
                                                {
                                                    Cogs = g.Sum(s => s.Total.Cogs),
                                                    Revenue = g.Sum(s => s.Total.Revenue)
                                                },
                                            Items =
                                                new FinanceData
                                                {
                                                    Cogs = g.Sum(s => s.Items.Cogs),
                                                    Revenue = g.Sum(s => s.Items.Revenue)
                                                },
                                            Delivery =
                                                new FinanceData
                                                {
                                                    Cogs = g.Sum(s => s.Delivery.Cogs),
                                                    Revenue = g.Sum(s => s.Delivery.Revenue)
                                                },
                                            Refunds = g.Sum(s => s.Refunds),
                                            RefundsUFF = g.Sum(s => s.RefundsUFF),
                                            RefundsOther = g.Sum(s => s.RefundsOther),
                                            Returns = g.Sum(s => s.Returns),
                                            Invoices = g.Sum(s => s.Invoices),
                                            Buyers = g.Sum(s => s.Buyers),
                                            Orders = g.Sum(s => s.Orders)
                                        });
                // Weekly matches on Week and Year together, so source rows must carry the same
                // year GetFilterTimes assigns to a week, including weeks that wrap into the
                // previous or next year.
                case MeasureSummaryPeriods.Weekly:
                    // The rebuilt Key is the year, a dash and the week padded to two digits, so
                    // week 3 ends in "-03". Month and Day are not set on these rebuilt TimeData
                    // values.
                    return (from f in filterArray
                            join s in source on new { f.Week, f.Year } equals new { s.Date.Week, s.Date.Year } into results
                            from r in results.DefaultIfEmpty(new CsvSummaryData { Date = f })
                            select new { f, r }
                           )
                            .GroupBy(
                                a => new
                                {
                                    a.r.Date.Year,
                                    a.r.Date.Week,
                                    a.r.Region,
                                    a.r.Site,
                                    a.r.StockType,
                                    a.r.StockLocation,
                                    a.r.Team,
                                    a.r.TeamCountry
                                },
                                a => a.r).Select(
                                    g =>
                                        new CsvSummaryData
                                        {
                                            Date =
                                                new TimeData
                                                {
                                                    Year = g.Key.Year,
                                                    Week = g.Key.Week,
                                                    Key = g.Key.Year + "-" + g.Key.Week.ToString("00")
                                                },
                                            Region = g.Key.Region,
                                            Site = g.Key.Site,
                                            StockType = g.Key.StockType,
                                            StockLocation = g.Key.StockLocation,
                                            Team = g.Key.Team,
                                            TeamCountry = g.Key.TeamCountry,
                                            Total =
                                                new FinanceData
                                                {
                                                    Cogs = g.Sum(s => s.Total.Cogs),
                                                    Revenue = g.Sum(s => s.Total.Revenue)
                                                },
                                            Items =
                                                new FinanceData
                                                {
                                                    Cogs = g.Sum(s => s.Items.Cogs),
                                                    Revenue = g.Sum(s => s.Items.Revenue)
                                                },
                                            Delivery =
                                                new FinanceData
                                                {
                                                    Cogs = g.Sum(s => s.Delivery.Cogs),
                                                    Revenue = g.Sum(s => s.Delivery.Revenue)
                                                },
                                            Refunds = g.Sum(s => s.Refunds),
                                            RefundsUFF = g.Sum(s => s.RefundsUFF),
                                            RefundsOther = g.Sum(s => s.RefundsOther),
                                            Returns = g.Sum(s => s.Returns),
                                            Invoices = g.Sum(s => s.Invoices),
                                            Buyers = g.Sum(s => s.Buyers),
                                            Orders = g.Sum(s => s.Orders)
                                        });
                // Daily matches on Day, Month and Year. These three, with the dimensions, form the
                // group key, and Key is rebuilt as year-MM-dd from them.
                case MeasureSummaryPeriods.Daily:
                    // For a day with no rows, the placeholder carries the filter's own TimeData,
                    // so the rebuilt key equals the one GetFilterTimes produced for that day.
                    return (from f in filterArray
                            join s in source on new { f.Day, f.Month, f.Year } equals new { s.Date.Day, s.Date.Month, s.Date.Year } into results
                            from r in results.DefaultIfEmpty(new CsvSummaryData { Date = f })
                            select new { f, r }
                           )
                            .GroupBy(
                                a => new
                                {
                                    a.r.Date.Year,
                                    a.r.Date.Month,
                                    a.r.Date.Day,
                                    a.r.Region,
                                    a.r.Site,
                                    a.r.StockType,
                                    a.r.StockLocation,
                                    a.r.Team,
                                    a.r.TeamCountry
                                },
                                a => a.r).Select(
                                    g =>
                                        new CsvSummaryData
                                        {
                                            Date =
                                                new TimeData
                                                {
                                                    Year = g.Key.Year,
                                                    Month = g.Key.Month,
                                                    Day = g.Key.Day,
                                                    Key = g.Key.Year + "-" + g.Key.Month.ToString("00") + "-" + g.Key.Day.ToString("00")
                                                },
                                            Region = g.Key.Region,
                                            Site = g.Key.Site,
                                            StockType = g.Key.StockType,
                                            StockLocation = g.Key.StockLocation,
                                            Team = g.Key.Team,
                                            TeamCountry = g.Key.TeamCountry,
                                            Total =
                                                new FinanceData
                                                {
                                                    Cogs = g.Sum(s => s.Total.Cogs),
                                                    Revenue = g.Sum(s => s.Total.Revenue)
                                                },
                                            Items =
                                                new FinanceData
                                                {
                                                    Cogs = g.Sum(s => s.Items.Cogs),
                                                    Revenue = g.Sum(s => s.Items.Revenue)
                                                },
                                            Delivery =
                                                new FinanceData
                                                {
                                                    Cogs = g.Sum(s => s.Delivery.Cogs),
                                                    Revenue = g.Sum(s => s.Delivery.Revenue)
                                                },
                                            Refunds = g.Sum(s => s.Refunds),
                                            RefundsUFF = g.Sum(s => s.RefundsUFF),
                                            RefundsOther = g.Sum(s => s.RefundsOther), 
                                            Returns = g.Sum(s => s.Returns),
                                            Invoices = g.Sum(s => s.Invoices),
                                            Buyers = g.Sum(s => s.Buyers),
                                            Orders = g.Sum(s => s.Orders)
                                        });
                // Any other period throws ArgumentOutOfRangeException when the method is called,
                // not later at enumeration, because the switch runs before any query is built.
                default:
                    throw new ArgumentOutOfRangeException(nameof(period));
            }
        }

        /// <summary>
        /// Returns a new array of exactly twelve TimeData values in ascending order around
        /// currentDate. Key is formatted to match FilterByPeriod's rebuilt keys. Daily gives
        /// consecutive days, weekly a run of weeks with the current week at index 5, and monthly
        /// the twelve months from July to June.
        /// </summary>
        internal static TimeData[] GetFilterTimes(MeasureSummaryPeriods period, DateTime currentDate)
        {
            // Twelve slots, the same count as the zero array GetSummary* returns for empty input.
            TimeData[] output = new TimeData[12];
            switch (period)
            {
                case MeasureSummaryPeriods.Daily:
                    // DayOfWeek counts Sunday as 0 through Saturday as 6.
                    int todayDayOfTheWeek = (int) currentDate.DayOfWeek;
                    // Today's index is 7 plus that number, so the seven days before today always
                    // fit ahead of it; Sunday lands at 7 and Thursday at 11.
                    int todayInArray = 7 + todayDayOfTheWeek;
                    // Friday (12) and Saturday (13) would push today past the last slot, so they
                    // are capped at 11 and the window then ends on today.
                    if (todayInArray > 11)
                    {
                        todayInArray = 11;
                    }
                    for (int i = 0; i < output.Length; i++)
                    {
                        // Slot i is i − todayInArray days from today. For a Wednesday todayInArray
                        // is 10, so slot 0 is ten days back and slot 11 is tomorrow. AddDays
                        // carries across month and year boundaries.
                        DateTime date = currentDate.AddDays(i - todayInArray);
                        // Key is year-MM-dd with zero-padded month and day, the same shape
                        // FilterByPeriod rebuilds for daily rows.
                        output[i] = new TimeData
                        {
                            Day = date.Day,
                            Month = date.Month,
                            Year = date.Year,
                            Key = date.Year + "-" + date.Month.ToString("00") + "-" + date.Day.ToString("00")
                        };
                    }
                    return output;
                case MeasureSummaryPeriods.Weekly:
                    // The week number comes from CultureHelper.GetWeekOfYear, while the year and
                    // the wrap lengths come from ISOWeek. The wrap below takes currentWeek to lie
                    // within 1..weeksInYear of that ISO year.
                    int currentWeek = DraririxKernel.Globalization.CultureHelper.GetWeekOfYear(currentDate, null);
                    // ISOWeek.GetYear can differ from currentDate.Year in the first days of
                    // January and the last days of December.
                    int currentYear = ISOWeek.GetYear(currentDate);
                    // An ISO year has 52 or 53 weeks, which decides when later slots roll into the
                    // next year.
                    int weeksInYear = ISOWeek.GetWeeksInYear(currentYear);
                    for (int i = 0; i < output.Length; i++)
                    {
                        // Offsets run from −5 to +6, so slot 5 is the current week; with week 20
                        // the slots hold weeks 15 to 26.
                        int weekToFind = currentWeek + (i - 5);
                        bool isLastYear = false;
                        bool isNextYear = false;
                        // Going back past week 1 counts down from the previous ISO year's last
                        // week. With current week 2 and a 52-week previous year, slot 0 is −3,
                        // which becomes 49, so slots 0 to 5 read 49, 50, 51, 52, 1, 2. Zero maps
                        // to that last week itself.
                        if (weekToFind < 1)
                        {
                            weekToFind = ISOWeek.GetWeeksInYear(currentYear - 1) - Math.Abs(weekToFind);
                            isLastYear = true;
                        }
                        else if (weekToFind > weeksInYear)
                        {
                            // Past the year's last week the count restarts at 1. With 52 weeks and
                            // current week 50, slot 11 is 56, which becomes week 4 of the next
                            // year. One step is enough because offsets never exceed 6.
                            weekToFind -= weeksInYear;
                            isNextYear = true;
                        }
                        // The flags move the year by one to match the wrapped week, so keys stay
                        // distinct and ordered across the boundary.
                        int yearToFind = currentYear - (isLastYear ? 1 : 0) + (isNextYear ? 1 : 0);
                        output[i] = new TimeData
                        {
                            Week = weekToFind,
                            Year = yearToFind,
                            Key = yearToFind + "-" + weekToFind.ToString("00")
                        };
                    }
                    return output;
                case MeasureSummaryPeriods.Monthly:
                    // Dates from January to June belong to the run that started the previous July;
                    // a March date gives July of the previous year through June of the current
                    // one.
                    var fyStart = currentDate.Month >= 7 ? new DateTime(currentDate.Year, 7, 1) : new DateTime(currentDate.Year - 1, 7, 1);
                    for (int i = 0; i < output.Length; i++)
                    {
                        // AddMonths from the first of a month never has to clamp the day, so each
                        // slot is exactly one calendar month on.
                        DateTime date = fyStart.AddMonths(i);
                        output[i] = new TimeData
                        {
                            Month = date.Month,
                            Year = date.Year,
                            Key = date.Year + "-" + date.Month.ToString("00")
                        };
                    }
                    return output;
                default:
                    // Any other period value throws ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException(nameof(period));
            }
        }

        #endregion

        #region DataPoints

        /// <summary>
        /// Reads a field by its upper-cased name, so any casing of the same name reaches the same
        /// key. ToUpper uses the current culture, which can map letters such as i differently under
        /// some cultures. Convert.ToInt32 throws FormatException for a non-numeric string, and
        /// rounds a decimal to the nearest integer with halves to even.
        /// </summary>
        internal static int GetDataPointInt(this DataPoint p, string fieldName)
        {
            fieldName = fieldName.ToUpper();
            return Convert.ToInt32(p[fieldName]);
        }

        /// <summary>
        /// Same upper-casing rule; Convert.ToString formats numeric values with the current
        /// culture.
        /// </summary>
        internal static string GetDataPointString(this DataPoint p, string fieldName)
        {
            fieldName = fieldName.ToUpper();
            return Convert.ToString(p[fieldName]);
        }

        /// <summary>
        /// Same upper-casing rule; Convert.ToDecimal parses a string value with the current
        /// culture, so the expected decimal separator depends on it.
        /// </summary>
        internal static decimal GetDataPointDecimal(this DataPoint p, string fieldName)
        {
            fieldName = fieldName.ToUpper();
            return Convert.ToDecimal(p[fieldName]);
        }

        /// <summary>
        /// Same upper-casing rule; Convert.ToBoolean accepts "True" or "False" in any casing for
        /// strings and treats any nonzero number as true.
        /// </summary>
        internal static bool GetDataPointBool(this DataPoint p, string fieldName)
        {
            fieldName = fieldName.ToUpper();
            return Convert.ToBoolean(p[fieldName]);
        }

        #endregion

        #region General Filter Calculation

        /// <summary>
        /// Picks the summary method matching filter, runs it on dataSource.Current, Budget and
        /// LastYear, and keeps element 0 of each result. It returns five boxed decimals: current,
        /// budget, the budget difference, the budget variance percent and the last-year variance
        /// percent. The raw last-year value itself is not among them.
        /// </summary>
        internal static IEnumerable<object> GetFlashCalculations(MeasureDataSource dataSource, MeasureDataFilters filter)
        {
            // Each case assigns all three locals and the default throws, so they are definitely
            // assigned after the switch.
            decimal current;
            decimal budget;
            decimal lastYear;
            switch (filter)
            {
                #region Summary

                // Each case calls one GetSummary* method per data set. The method computes the
                // whole array of periods and only its first entry is kept, so a set spanning
                // several periods contributes only the period met first, or 0 when the set is
                // empty.
                case MeasureDataFilters.Revenue:
                    // The (decimal) casts unbox; they succeed because every GetSummary* method
                    // boxes decimals, including its empty fallback.
                    current = (decimal)GetSummaryRevenue(dataSource.Current).First();
                    budget = (decimal)GetSummaryRevenue(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryRevenue(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.Margin:
                    current = (decimal)GetSummaryMargin(dataSource.Current).First();
                    budget = (decimal)GetSummaryMargin(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryMargin(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.MarginPercentage:
                    current = (decimal)GetSummaryMarginPercentage(dataSource.Current).First();
                    budget = (decimal)GetSummaryMarginPercentage(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryMarginPercentage(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.ItemsRevenue:
                    current = (decimal)GetSummaryItemsRevenue(dataSource.Current).First();
                    budget = (decimal)GetSummaryItemsRevenue(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryItemsRevenue(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.ItemsMarginPercentage:
                    current = (decimal)GetSummaryItemsMarginPercentage(dataSource.Current).First();
                    budget = (decimal)GetSummaryItemsMarginPercentage(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryItemsMarginPercentage(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.DeliveryRevenue:
                    current = (decimal)GetSummaryDeliveryRevenue(dataSource.Current).First();
                    budget = (decimal)GetSummaryDeliveryRevenue(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryDeliveryRevenue(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.DeliveryMarginPercentage:
                    current = (decimal)GetSummaryDeliveryMarginPercentage(dataSource.Current).First();
                    budget = (decimal)GetSummaryDeliveryMarginPercentage(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryDeliveryMarginPercentage(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.Refunds:
                    current = (decimal)GetSummaryRefunds(dataSource.Current).First();
                    budget = (decimal)GetSummaryRefunds(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryRefunds(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.Returns:
                    current = (decimal)GetSummaryReturns(dataSource.Current).First();
                    budget = (decimal)GetSummaryReturns(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryReturns(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.NetRevenue:
                    current = (decimal)GetSummaryNetRevenue(dataSource.Current).First();
                    budget = (decimal)GetSummaryNetRevenue(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryNetRevenue(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.NetMargin:
                    current = (decimal)GetSummaryNetMargin(dataSource.Current).First();
                    budget = (decimal)GetSummaryNetMargin(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryNetMargin(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.NetMarginPercentage:
                    current = (decimal)GetSummaryNetMarginPercentage(dataSource.Current).First();
                    budget = (decimal)GetSummaryNetMarginPercentage(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryNetMarginPercentage(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.AvgOrderValue:
                    current = (decimal)GetSummaryAvgOrders(dataSource.Current).First();
                    budget = (decimal)GetSummaryAvgOrders(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryAvgOrders(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.AvgPerBuyers:
                    current = (decimal)GetSummaryAvgPerBuyer(dataSource.Current).First();
                    budget = (decimal)GetSummaryAvgPerBuyer(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryAvgPerBuyer(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.Cogs:
                    current = (decimal)GetSummaryCogs(dataSource.Current).First();
                    budget = (decimal)GetSummaryCogs(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryCogs(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.ItemsCogs:
                    current = (decimal)GetSummaryItemsCogs(dataSource.Current).First();
                    budget = (decimal)GetSummaryItemsCogs(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryItemsCogs(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.DeliveryCogs:
                    current = (decimal)GetSummaryDeliveryCogs(dataSource.Current).First();
                    budget = (decimal)GetSummaryDeliveryCogs(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryDeliveryCogs(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.AvgPerInvoice:
                    current = (decimal)GetSummaryAvgInvoice(dataSource.Current).First();
                    budget = (decimal)GetSummaryAvgInvoice(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryAvgInvoice(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.DeliveryAvgPerInvoice:
                    current = (decimal)GetSummaryDeliveryAvgInvoice(dataSource.Current).First();
                    budget = (decimal)GetSummaryDeliveryAvgInvoice(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryDeliveryAvgInvoice(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.DeliveryAvgOrderValue:
                    current = (decimal)GetSummaryDeliveryAvgOrders(dataSource.Current).First();
                    budget = (decimal)GetSummaryDeliveryAvgOrders(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryDeliveryAvgOrders(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.DeliveryAvgPerBuyers:
                    current = (decimal)GetSummaryDeliveryAvgPerBuyer(dataSource.Current).First();
                    budget = (decimal)GetSummaryDeliveryAvgPerBuyer(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryDeliveryAvgPerBuyer(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.ItemsAvgPerInvoice:
                    current = (decimal)GetSummaryItemsAvgInvoice(dataSource.Current).First();
                    budget = (decimal)GetSummaryItemsAvgInvoice(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryItemsAvgInvoice(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.ItemsAvgOrderValue:
                    current = (decimal)GetSummaryItemsAvgOrders(dataSource.Current).First();
                    budget = (decimal)GetSummaryItemsAvgOrders(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryItemsAvgOrders(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.ItemsAvgPerBuyers:
                    current = (decimal)GetSummaryItemsAvgPerBuyer(dataSource.Current).First();
                    budget = (decimal)GetSummaryItemsAvgPerBuyer(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryItemsAvgPerBuyer(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.RefundsPercentage:
                    current = (decimal)GetSummaryRefundsPercentage(dataSource.Current).First();
                    budget = (decimal)GetSummaryRefundsPercentage(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryRefundsPercentage(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.ReturnsPercentage:
                    current = (decimal)GetSummaryReturnsPercentage(dataSource.Current).First();
                    budget = (decimal)GetSummaryReturnsPercentage(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryReturnsPercentage(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.RefundsUFFPercentage:
                    current = (decimal)GetSummaryRefundsUFFPercentage(dataSource.Current).First();
                    budget = (decimal)GetSummaryRefundsUFFPercentage(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryRefundsUFFPercentage(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.RefundsOtherPercentage:
                    current = (decimal)GetSummaryRefundsOtherPercentage(dataSource.Current).First();
                    budget = (decimal)GetSummaryRefundsOtherPercentage(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryRefundsOtherPercentage(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.RefundsUFF:
                    current = (decimal)GetSummaryRefundsUFF(dataSource.Current).First();
                    budget = (decimal)GetSummaryRefundsUFF(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryRefundsUFF(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.RefundsOther:
                    current = (decimal)GetSummaryRefundsOther(dataSource.Current).First();
                    budget = (decimal)GetSummaryRefundsOther(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryRefundsOther(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.Buyers:
                    current = (decimal)GetSummaryBuyers(dataSource.Current).First();
                    budget = (decimal)GetSummaryBuyers(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryBuyers(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.Orders:
                    current = (decimal)GetSummaryOrders(dataSource.Current).First();
                    budget = (decimal)GetSummaryOrders(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryOrders(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.Invoices:
                    current = (decimal)GetSummaryInvoices(dataSource.Current).First();
                    budget = (decimal)GetSummaryInvoices(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryInvoices(dataSource.LastYear).First();
                    break;
                #endregion
                // An unmatched filter throws ArgumentOutOfRangeException before any summary is
                // computed.
                default:
                    throw new ArgumentOutOfRangeException(nameof(filter));
            }
            // The difference is current − budget, forced to 0 when current is 0; current 110 and
            // budget 100 give 10.00.
            var varianceBudget = decimal.Round(current != 0 ? current - budget : 0, 2);
            // Percent change against budget, 0 unless both values are nonzero: 110 against 100
            // gives (1.1 − 1) × 100 = 10.00.
            var varianceBudgetPercentage = decimal.Round((!(budget != 0 && current != 0) ? 0 : ((current / budget) - 1)) * 100, 2);
            // Same percent-change rule against last year: 110 against 88 gives 25.00. For
            // percentage filters this is the relative change of a percentage, not a difference in
            // points.
            var varianceLastYear = decimal.Round((!(lastYear != 0 && current != 0) ? 0 : ((current / lastYear) - 1)) * 100, 2);
            return new object[] { current, budget, varianceBudget, varianceBudgetPercentage, varianceLastYear };

        }

        /// <summary>
        /// Runs the same filter-to-summary selection as GetFlashCalculations but returns the three
        /// raw first values, current, budget and last year, without variances or further rounding.
        /// The two switches map each filter to the same method, so a new filter needs a case in
        /// both.
        /// </summary>
        internal static decimal[] GetFlashGeneralCalculations(MeasureDataSource dataSource, MeasureDataFilters filter)
        {
            decimal current;
            decimal budget;
            decimal lastYear;
            switch (filter)
            {
                #region Summary

                case MeasureDataFilters.Revenue:
                    // As in GetFlashCalculations, each cast unboxes element 0 of a decimal array,
                    // which is never empty because an empty set still returns twelve zeros.
                    current = (decimal)GetSummaryRevenue(dataSource.Current).First();
                    budget = (decimal)GetSummaryRevenue(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryRevenue(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.Margin:
                    current = (decimal)GetSummaryMargin(dataSource.Current).First();
                    budget = (decimal)GetSummaryMargin(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryMargin(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.MarginPercentage:
                    current = (decimal)GetSummaryMarginPercentage(dataSource.Current).First();
                    budget = (decimal)GetSummaryMarginPercentage(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryMarginPercentage(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.ItemsRevenue:
                    current = (decimal)GetSummaryItemsRevenue(dataSource.Current).First();
                    budget = (decimal)GetSummaryItemsRevenue(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryItemsRevenue(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.ItemsMarginPercentage:
                    current = (decimal)GetSummaryItemsMarginPercentage(dataSource.Current).First();
                    budget = (decimal)GetSummaryItemsMarginPercentage(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryItemsMarginPercentage(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.DeliveryRevenue:
                    current = (decimal)GetSummaryDeliveryRevenue(dataSource.Current).First();
                    budget = (decimal)GetSummaryDeliveryRevenue(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryDeliveryRevenue(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.DeliveryMarginPercentage:
                    current = (decimal)GetSummaryDeliveryMarginPercentage(dataSource.Current).First();
                    budget = (decimal)GetSummaryDeliveryMarginPercentage(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryDeliveryMarginPercentage(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.Refunds:
                    current = (decimal)GetSummaryRefunds(dataSource.Current).First();
                    budget = (decimal)GetSummaryRefunds(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryRefunds(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.Returns:
                    current = (decimal)GetSummaryReturns(dataSource.Current).First();
                    budget = (decimal)GetSummaryReturns(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryReturns(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.NetRevenue:
                    current = (decimal)GetSummaryNetRevenue(dataSource.Current).First();
                    budget = (decimal)GetSummaryNetRevenue(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryNetRevenue(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.NetMargin:
                    current = (decimal)GetSummaryNetMargin(dataSource.Current).First();
                    budget = (decimal)GetSummaryNetMargin(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryNetMargin(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.NetMarginPercentage:
                    current = (decimal)GetSummaryNetMarginPercentage(dataSource.Current).First();
                    budget = (decimal)GetSummaryNetMarginPercentage(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryNetMarginPercentage(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.AvgOrderValue:
                    current = (decimal)GetSummaryAvgOrders(dataSource.Current).First();
                    budget = (decimal)GetSummaryAvgOrders(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryAvgOrders(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.AvgPerBuyers:
                    current = (decimal)GetSummaryAvgPerBuyer(dataSource.Current).First();
                    budget = (decimal)GetSummaryAvgPerBuyer(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryAvgPerBuyer(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.Cogs:
                    current = (decimal)GetSummaryCogs(dataSource.Current).First();
                    budget = (decimal)GetSummaryCogs(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryCogs(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.ItemsCogs:
                    current = (decimal)GetSummaryItemsCogs(dataSource.Current).First();
                    budget = (decimal)GetSummaryItemsCogs(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryItemsCogs(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.DeliveryCogs:
                    current = (decimal)GetSummaryDeliveryCogs(dataSource.Current).First();
                    budget = (decimal)GetSummaryDeliveryCogs(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryDeliveryCogs(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.AvgPerInvoice:
                    current = (decimal)GetSummaryAvgInvoice(dataSource.Current).First();
                    budget = (decimal)GetSummaryAvgInvoice(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryAvgInvoice(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.DeliveryAvgPerInvoice:
                    current = (decimal)GetSummaryDeliveryAvgInvoice(dataSource.Current).First();
                    budget = (decimal)GetSummaryDeliveryAvgInvoice(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryDeliveryAvgInvoice(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.DeliveryAvgOrderValue:
                    current = (decimal)GetSummaryDeliveryAvgOrders(dataSource.Current).First();
                    budget = (decimal)GetSummaryDeliveryAvgOrders(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryDeliveryAvgOrders(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.DeliveryAvgPerBuyers:
                    current = (decimal)GetSummaryDeliveryAvgPerBuyer(dataSource.Current).First();
                    budget = (decimal)GetSummaryDeliveryAvgPerBuyer(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryDeliveryAvgPerBuyer(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.ItemsAvgPerInvoice:
                    current = (decimal)GetSummaryItemsAvgInvoice(dataSource.Current).First();
                    budget = (decimal)GetSummaryItemsAvgInvoice(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryItemsAvgInvoice(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.ItemsAvgOrderValue:
                    current = (decimal)GetSummaryItemsAvgOrders(dataSource.Current).First();
                    budget = (decimal)GetSummaryItemsAvgOrders(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryItemsAvgOrders(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.ItemsAvgPerBuyers:
                    current = (decimal)GetSummaryItemsAvgPerBuyer(dataSource.Current).First();
                    budget = (decimal)GetSummaryItemsAvgPerBuyer(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryItemsAvgPerBuyer(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.RefundsPercentage:
                    current = (decimal)GetSummaryRefundsPercentage(dataSource.Current).First();
                    budget = (decimal)GetSummaryRefundsPercentage(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryRefundsPercentage(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.ReturnsPercentage:
                    current = (decimal)GetSummaryReturnsPercentage(dataSource.Current).First();
                    budget = (decimal)GetSummaryReturnsPercentage(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryReturnsPercentage(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.RefundsUFFPercentage:
                    current = (decimal)GetSummaryRefundsUFFPercentage(dataSource.Current).First();
                    budget = (decimal)GetSummaryRefundsUFFPercentage(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryRefundsUFFPercentage(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.RefundsOtherPercentage:
                    current = (decimal)GetSummaryRefundsOtherPercentage(dataSource.Current).First();
                    budget = (decimal)GetSummaryRefundsOtherPercentage(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryRefundsOtherPercentage(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.RefundsUFF:
                    current = (decimal)GetSummaryRefundsUFF(dataSource.Current).First();
                    budget = (decimal)GetSummaryRefundsUFF(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryRefundsUFF(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.RefundsOther:
                    current = (decimal)GetSummaryRefundsOther(dataSource.Current).First();
                    budget = (decimal)GetSummaryRefundsOther(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryRefundsOther(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.Buyers:
                    current = (decimal)GetSummaryBuyers(dataSource.Current).First();
                    budget = (decimal)GetSummaryBuyers(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryBuyers(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.Orders:
                    current = (decimal)GetSummaryOrders(dataSource.Current).First();
                    budget = (decimal)GetSummaryOrders(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryOrders(dataSource.LastYear).First();
                    break;
                case MeasureDataFilters.Invoices:
                    current = (decimal)GetSummaryInvoices(dataSource.Current).First();
                    budget = (decimal)GetSummaryInvoices(dataSource.Budget).First();
                    lastYear = (decimal)GetSummaryInvoices(dataSource.LastYear).First();
                    break;
                #endregion
                // An unmatched filter throws ArgumentOutOfRangeException here as well.
                default:
                    throw new ArgumentOutOfRangeException(nameof(filter));
            }
            // Position 2 holds the last-year value here, whereas in GetFlashCalculations position
            // 2 is the budget difference.
            return new[] { current, budget, lastYear };
        }

        #endregion

    }
}
