/*
 * Lists the chart kinds a report can be drawn as, numbered from 1.
 */
namespace Halo3StatisticsViewer
{
    enum ReportTypes
    {
        IncrementingOverTime = 1,LinearBarChart = 2,CategoryBarChart = 3,PieChart = 4
    }
}
