using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Text;

using ZedGraph;

namespace Halo3StatisticsViewer
{
    /// <summary>
    /// Draws every visible grid row as one bar on a single series, and labels the bars with the
    /// category column's text when a category is set.
    /// </summary>
    class LinearBarChart : ReportPrep
    {
        public LinearBarChart(Report report, DataGridView data, GraphPane pane, Filter filter)
            : base(report, data, pane, filter)
        {

        }
        public override void PrepareReport(DataTable Column)
        {
            base.PrepareReport(Column);
            Pane.XAxis.Type = AxisType.Linear;
            Pane.XAxis.Scale.IsVisible = false;
        }
        public override void ReadQuery(OleDbDataReader QueryResults, bool FullRefresh)
        {
            PointPairList values = new PointPairList();
            int count = 0;
            DataTable schemaTable = QueryResults.GetSchemaTable();
            Dictionary<int, string> dic = new Dictionary<int, string>();
            // Have to clear or they stack up when changing queries
            Pane.CurveList.Clear();

            if (FullRefresh)
            {
                while (QueryResults.Read())
                {
                    object[] row = new object[schemaTable.Rows.Count];
                    for (int i = 0; i < row.Length; i++)
                    {
                        // Null database values become 0.0 so the later conversion of the Y value
                        // to double does not fail on DBNull.
                        row[i] = (QueryResults[i] == DBNull.Value ? 0d : QueryResults[i]);
                    }
                    Data.Rows.Add(row);
                }
            }

            List<string> labels = new List<string>();
            foreach (DataGridViewRow item in Data.Rows)
            {
                // With no category column, rows are matched against the filter by their first
                // cell's text.
                if (filter.IgnoredRows().Contains(item.Cells[report.Category == -1 ? 0 : report.Category].Value.ToString())) continue;
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < item.Cells.Count; i++)
                {
                    sb.Append(Data.Columns[i].HeaderText);
                    sb.Append(":\t");
                    sb.AppendLine(item.Cells[i].Value.ToString());
                }

                // The key matches the bar's X position, so the details text can be looked up from
                // the bar's Tag by point index.
                dic.Add(count, sb.ToString());
                values.Add(count++, Convert.ToDouble(item.Cells[report.Y1Axis].Value));
                if (report.Category > -1)
                {
                    labels.Add(item.Cells[report.Category].Value.ToString());
                }
            }

            // Turn the legend off if we have more than 50 series (otherwise the legend menu slows us down)

            // Have to add Z values (used to calculate colours)
            for (int i = 0; i < count; i++)
            {
                // Integer division gives the first bar the largest Z, for example count 10 gives Z
                // values 10, 5, 3, 2, 2, 1 and so on; with RangeMin 0 and RangeMax 4, every Z of 4
                // or more gets the last gradient colour.
                values[i].Z = count / (i + 1);
            }

            // The curve list was cleared above and no bar is added before this check, so the count
            // is 0 here.
            if (Pane.CurveList.Count > 50)
            {
                Pane.Legend.IsVisible = false;
            }


            BarItem bar = Pane.AddBar("", values, Color.Blue);
            bar.Tag = dic;

            //Gradient each bar by the set of colours
            bar.Bar.Fill = new Fill(new Color[] { RandomColor(), RandomColor(), RandomColor(), RandomColor(), RandomColor() });
            bar.Bar.Fill.Type = FillType.GradientByZ;
            bar.Bar.Fill.RangeMin = 0;
            bar.Bar.Fill.RangeMax = 4;
            Pane.Chart.Fill = new Fill(Color.White, Color.FromArgb(220, 220, 255), 45.0f);
            Pane.Fill = new Fill(Color.White, Color.FromArgb(255, 255, 225), 45.0f);

            // Have to add text lables - we have to do this after the curves have been addded
            // which is why it's in the linear char class
            if (labels.Count > 0)
            {
                Pane.XAxis.MajorTic.IsBetweenLabels = true;
                // Text labels are placed by position, so they line up only because one label is
                // added for each bar that was kept.
                Pane.XAxis.Scale.TextLabels = labels.ToArray();
                Pane.XAxis.Type = AxisType.Text;
                Pane.XAxis.Scale.IsVisible = true;
                Pane.XAxis.Scale.IsPreventLabelOverlap = true;
            }

        }
    }
}
