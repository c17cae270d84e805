/*
 * Plain data holder with three decimal amounts and two integer counts, carrying no logic of its
 * own.
 */
namespace Now.Repositories.AccessEntities
{
    /// <summary>
    /// Order statistics
    /// </summary>
    internal class OrderStatistics
    {
        public decimal origin_0 { get; set; }

        public decimal origin_not_0 { get; set; }

        public decimal avg_order { get; set; }

        public int qty_orders { get; set; }

        public int qty_items { get; set; }
    }
}
