/*
 * Loads a sites lookup and three CSV measure files from a folder, takes the latest day of the
 * current data, and prints for it a monthly revenue tree by region and a global flash of revenue,
 * orders and average order value for that day's week. One empty filter and that date feed all
 * three repository calls.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DraririxKernel.Dataspace;
using DraririxKernel.Date;
using DraririxKernel.Globalization;
using Now.Entities.Measure;
using Now.Repositories.CSV;
using Now.Repositories.DB;
using Now.Repositories.DC;

// Uses the repositories as the dashboard does: the CSV sales measures of a folder (the sample by default),
// then the database when NOW_CONNECTION_STRING is set and the recommendations when NOW_RECOMMENDATION_DIR is set.
var folder = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "sample");

CsvSitesLookup.Instance.Load(Path.Combine(folder, "sites.csv"));
var measures = new CsvSalesMeasureRepository();
measures.LoadCurrentData(Path.Combine(folder, "current.csv"));
measures.LoadBudgetData(Path.Combine(folder, "budget.csv"));
measures.LoadLastYearData(Path.Combine(folder, "lastyear.csv"));

// the latest day of the current data
var date = DataHelper.ReadCsv(Path.Combine(folder, "current.csv"))
    .Select(p => new DateTime(Convert.ToInt32(p["year"]), Convert.ToInt32(p["month"]), Convert.ToInt32(p["day"]))).Max();
var all = new MeasureObjectFilter();

var source = measures.GetDataSource(MeasureSummaryPeriods.Monthly, date, all);
Console.WriteLine("Revenue per region, months " + string.Join(" ", source.CurrentTime.Select(t => t.Key)));
// Each top node is printed with its children, indented two more spaces per level.
foreach (var node in measures.GetSummary(source, MeasureSummaryGrouppingTypes.Region, MeasureSummaryPeriods.Monthly, MeasureDataFilters.Revenue, date, all))
    PrintNode(node, "  ");

var flash = measures.GetFlash(MeasureSummaryGrouppingTypes.Global, new[] { MeasureDataFilters.Revenue, MeasureDataFilters.Orders, MeasureDataFilters.AvgOrderValue },
    "Sales flash", CultureHelper.GetWeekOfYear(date), ISOWeek.GetYear(date), all);
Console.WriteLine();
Console.WriteLine(flash.Title);
foreach (var node in flash.Nodes)
{
    Console.WriteLine("  " + string.Join(" | ", node.Labels));
    // Row i of a node is labelled flash.Labels[i], so a node with more rows than labels throws
    // IndexOutOfRangeException.
    for (var i = 0; i < node.Data.Count; i++)
        Console.WriteLine("  " + flash.Labels[i] + ": " + string.Join(" | ", node.Data[i]));
}

var connectionString = Environment.GetEnvironmentVariable("NOW_CONNECTION_STRING");
if (!string.IsNullOrEmpty(connectionString))
{
    var db = new DBMeasureDataRepository(connectionString);
    Console.WriteLine();
    Console.WriteLine("Database: " + db.GetRepositoryState());
    Console.WriteLine("Countries over the last 7 days:");
    foreach (var country in db.GetCountriesStatistics(new Period(DateTime.Now.AddDays(-7), DateTime.Now)))
        Console.WriteLine($"  {country.ID}: revenue {country.Revenue}, orders {country.Orders}, items {country.Items}, new members {country.NewMembers}");
}

if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("NOW_RECOMMENDATION_DIR")))
{
    // Only the variable's presence is checked here; the repository is built without arguments.
    var recommendations = new RecommendationSystemRepository().GetRecommendationData();
    Console.WriteLine();
    Console.WriteLine("Recommendations as of " + recommendations.UtcTime.ToString("u") + ":");
    foreach (var r in recommendations.Recommendations)
        Console.WriteLine($"  {r.Rank}. {r.SaleName} ({r.Suppliers}): revenue {r.Revenue}, count {r.Count}, lap time {r.LapTime}");
}

// Prints depth first, each node before its children; Data must be an object array or an array of a
// reference type, else the cast throws, and a null Data makes string.Join throw.
static void PrintNode(MeasureTreeNode node, string indent)
{
    Console.WriteLine(indent + node.Name + ": " + string.Join(" ", (object[])node.Data));
    foreach (var child in node.Nodes)
        PrintNode(child, indent + "  ");
}
