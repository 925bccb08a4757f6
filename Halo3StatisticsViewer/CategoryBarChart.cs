using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Windows.Forms;

using ZedGraph;

namespace Halo3StatisticsViewer
{
    /// <summary>
    /// Makes one bar series for each run of consecutive rows that share a category value, so rows
    /// need to arrive grouped by category or a category will show up as several series.
    /// </summary>
    class CategoryBarChart : ReportPrep
    {
        public CategoryBarChart(Report report, DataGridView data, GraphPane pane, Filter filter)
            : base(report, data, pane, filter)
        {

        }
        public override void PrepareReport(DataTable Column)
        {
            base.PrepareReport(Column);
            Pane.XAxis.Type = AxisType.Text;
            Pane.XAxis.Scale.IsVisible = true;
        }
        public override void ReadQuery(OleDbDataReader QueryResults, bool FullRefresh)
        {
            // Have to clear or they stack up when changing queries
            Pane.CurveList.Clear();
            DataTable schemaTable = QueryResults.GetSchemaTable();
            Dictionary<int, string> dic = new Dictionary<int, string>();
            PointPairList yValues = new PointPairList();
            int count = 0;
            object previous = null;
            // Have to clear or they stack up when changing queries
            Pane.CurveList.Clear();

            if (FullRefresh)
            {
                while (QueryResults.Read())
                {
                    object[] row = new object[schemaTable.Rows.Count];
                    for (int i = 0; i < row.Length; i++)
                    {
                        // Null database values become 0.0 so the conversions to double further
                        // down do not fail on DBNull.
                        row[i] = (QueryResults[i] == DBNull.Value ? 0d : QueryResults[i]);
                    }
                    Data.Rows.Add(row);
                }
            }

            List<string> labels = new List<string>();
            foreach (DataGridViewColumn column in Data.Columns)
            {
                if (report.Ignore != null && report.Ignore.Contains(column.Index)) continue;
                if (column.Index == report.Category) continue;
                if (column.Index == report.XAxis) continue;
                if (filter.IgnoredColumns().Contains(column.Index)) continue;
                // These labels name the columns that become bars, and they must follow the same
                // skipping rules as the value loop below or labels and bars will drift apart.
                labels.Add(column.Name);
            }
            // Loop the table for each dataseries
            foreach (DataGridViewRow row in Data.Rows)
            {
                // Check for visual filtering
                if (filter.IgnoredRows().Contains(row.Cells[report.Category == -1 ? 0 : report.Category].Value.ToString())) continue;

                // Keep adding the values to the curve as long as the category doesn't change
                if (previous != null && previous.ToString() != row.Cells[report.Category].Value.ToString())
                {
                    // Add previous curve to the graph
                    BarItem curve = Pane.AddBar(previous.ToString(), yValues, RandomColor());
                    // Each series keeps its own details dictionary, keyed by point index within
                    // that series.
                    curve.Tag = dic;
                    // Reset the input values
                    dic = new Dictionary<int, string>();
                    yValues = new PointPairList();
                    count = 0;
                }

                StringBuilder sb = new StringBuilder();
                int j = 0;
                for (int i = 0; i < row.Cells.Count; i++)
                {
                    // Filter out any visual filters
                    if (!filter.IgnoredColumns().Contains(i))
                    {
                        // The builder is started fresh for each column, so a bar's details show
                        // only the category, the X value and that bar's own column.
                        sb = new StringBuilder();
                        // Add the category to the inspector
                        if (report.Category != -1 && report.Category != i)
                        {
                            sb.Append(Data.Columns[report.Category].HeaderText);
                            sb.Append(":\t");
                            sb.AppendLine(row.Cells[report.Category].Value.ToString());
                        }
                        if (report.XAxis != -1 && report.XAxis != i)
                        {
                            sb.Append(Data.Columns[report.XAxis].HeaderText);
                            sb.Append(":\t");
                            sb.AppendLine(row.Cells[report.XAxis].Value.ToString());
                        }
                        sb.Append(Data.Columns[i].HeaderText);
                        sb.Append(":\t");
                        sb.AppendLine(row.Cells[i].Value.ToString());

                        if (i != report.XAxis && i != report.Category)
                        {
                            if (report.Ignore == null || !report.Ignore.Contains(i))
                            {
                                if (row.Cells[i].Value.ToString() == "")
                                {
                                    // An empty cell is drawn as a bar of height 0, so the bar
                                    // positions stay lined up with the labels.
                                    yValues.Add(report.XAxis == -1 ? j++ : Convert.ToDouble(row.Cells[report.XAxis].Value), 0);
                                }
                                else
                                {
                                    yValues.Add(report.XAxis == -1 ? j++ : Convert.ToDouble(row.Cells[report.XAxis].Value), Convert.ToDouble(row.Cells[i].Value));
                                }
                                // count only goes up when a point is added, so the keys keep
                                // matching the indexes in yValues.
                                dic.Add(count++, sb.ToString());
                            }
                        }
                    }
                }
                // The category is read directly without checking for -1, so this chart needs a
                // category column to be set.
                previous = row.Cells[report.Category].Value;
            }
            // Add the remaining data
            if (yValues.Count > 0)
            {
                // The last group never sees a category change, so it is added here after the loop.
                BarItem curve = Pane.AddBar(previous.ToString(), yValues, RandomColor());
                curve.Tag = dic;
            }

            // Turn the legend off if we have more than 50 series (otherwise the legend menu slows us down)
            if (Pane.CurveList.Count > 50)
            {
                Pane.Legend.IsVisible = false;
            }

            Pane.Chart.Fill = new Fill(Color.White, Color.FromArgb(220, 220, 255), 45.0f);
            Pane.Fill = new Fill(Color.White, Color.FromArgb(255, 255, 225), 45.0f);


            // Have to add text lables - we have to do this after the curves have been addded
            Pane.XAxis.MajorTic.IsBetweenLabels = true;
            // Text labels are placed by point index, so the first label belongs to each series'
            // first point, and so on.
            Pane.XAxis.Scale.TextLabels = labels.ToArray();
            Pane.XAxis.Type = AxisType.Text;
            Pane.XAxis.Scale.IsVisible = true;
            Pane.XAxis.Scale.IsPreventLabelOverlap = true;
        }
    }
}
