/*
 * Loads site rows from a CSV file into one lazily created shared lookup that maps site codes to
 * names and lists sites by sort order. The file also declares plain data holders for sites and
 * summary figures. Load must run before the lookup's queries return anything but fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraririxKernel;
using DraririxKernel.Dataspace;
using DraririxKernel.Extensions;
using Now.Entities.Measure;

namespace Now.Repositories.CSV
{
    public partial class CsvSalesMeasureRepository : CsvBaseMeasureRepository
    {
        private enum FlashType { MTD, RR }
    }

    /// <summary>
    /// Sites Lookup
    /// </summary>
    public class CsvSitesLookup
    {
        private static CsvSitesLookup GetInstance()
        {
            return new CsvSitesLookup();
        }

        /// <summary>
        /// Lazy creates the single instance on the first read of Instance and reuses it afterwards;
        /// GetInstance exists because the constructor is private.
        /// </summary>
        private static readonly Lazy<CsvSitesLookup> _instance = new Lazy<CsvSitesLookup>(GetInstance);
        /// <summary>
        /// Starts empty, so before Load, GetNameByCode returns its argument and GetSites yields
        /// nothing.
        /// </summary>
        private List<SitesLookup> _sites = new List<SitesLookup>();

        private CsvSitesLookup() { }

        public static CsvSitesLookup Instance { get { return _instance.Value; } }

        public void Load(string fileName)
        {
            var result = DataHelper.ReadCsv(fileName);

            // Each CSV row becomes one site read from its code, name, isopen and sortorder
            // columns, and the new list replaces the old one, so a second Load discards earlier
            // sites.
            _sites = result.Select(p => new SitesLookup
            {
                Code = MeasureCalculations.GetDataPointString(p, "code"),
                Name = MeasureCalculations.GetDataPointString(p, "name"),
                IsOpen = MeasureCalculations.GetDataPointBool(p, "isopen"),
                SortOrder = MeasureCalculations.GetDataPointInt(p, "sortorder")
            }).ToList();
        }

        public string GetNameByCode(string code)
        {
            // Codes match case-insensitively, and with duplicate codes the first loaded row wins.
            var site = _sites.FirstOrDefault(s => s.Code.IsIgnoreCaseEqual(code));

            // An unknown code comes back unchanged, so "X1" with no match returns "X1".
            return site != null ? site.Name : code;
        }


        public IEnumerable<SitesLookup> GetSites(bool onlyOpen)
        {
            var q = onlyOpen ? _sites.Where(s => s.IsOpen) : _sites;

            // OrderBy is stable, so sites with equal SortOrder keep their file order.
            return q.OrderBy(s => s.SortOrder);
        }
    }

    /// <summary>
    /// Sites
    /// </summary>
    public class SitesLookup
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public bool IsOpen { get; set; }
        public int SortOrder { get; set; }
    }

    /// <summary>
    /// Summary Data
    /// </summary>
    public class CsvSummaryData : ISummaryData
    {
        public TimeData Date { get; set; }
        public string Group { get; set; }
        public string Site { get; set; }
        public string Region { get; set; }
        public string StockLocation { get; set; }
        public string StockType { get; set; }
        public string TeamCountry { get; set; }
        public string Team { get; set; }
        public FinanceData Total { get; set; }
        public FinanceData Items { get; set; }
        public FinanceData Delivery { get; set; }
        public decimal Returns { get; set; }
        public decimal Refunds { get; set; }
        public decimal RefundsUFF { get; set; }
        public decimal RefundsOther { get; set; }
        public int Invoices { get; set; }
        public int Orders { get; set; }
        public int Buyers { get; set; }
    }

}
