/*
 * Describes chart reports and fills a DataGridView and a ZedGraph pane from their query results.
 * Handler picks a ReportPrep subclass by report type. PrepareReport builds the grid columns and
 * resets the pane, then ReadQuery loads rows and draws curves. PopulateFilter feeds the grid's
 * columns and category values to a Filter, whose ignored rows ReadQuery later skips.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using ZedGraph;


namespace Halo3StatisticsViewer
{
    /// <summary>
    /// Settings for one report. The int axis fields are column indexes into the query result. Zero
    /// in Y1AxisMin, Y1AxisMax, Y1AxisCross and X2AxisCross means "leave automatic" in
    /// PrepareReport.
    /// </summary>
    class Report
    {
        public String Name;
        public ReportTypes Type;
        public String SQL;
        public int XAxis;
        public int Y1Axis;
        public int Y2Axis;
        public int Y1AxisMin;
        public int Y1AxisMax;
        public int Y1AxisCross;
        public int X2AxisCross;
        public String XAxisLabel;
        public String Y1AxisLabel;
        public int Label;
        /// <summary>
        /// Index of the column whose value groups rows; -1 means there is no category column, and
        /// column 0 is used to identify rows.
        /// </summary>
        public int Category = -1;
        public bool ShowSymbols = true;
        /// <summary>
        /// Column indexes kept out of the filter's column list; when this is null, PopulateFilter
        /// adds no columns at all.
        /// </summary>
        public List<int> Ignore;

        public override string ToString()
        {
            return Name;
        }
    }

    class Player
    {
        public int PlayerID;
        public String PlayerName;

        public Player(String Name, int ID)
        {
            PlayerName = Name;
            PlayerID = ID;
        }

        public override string ToString()
        {
            return PlayerName;
        }
    }

    class ReportPrep
    {
        public Report report;
        public DataGridView Data;
        public GraphPane Pane;
        public Filter filter;

        public ReportPrep(Report report, DataGridView data, GraphPane pane, Filter filter)
        {
            this.filter = filter;
            this.report = report;
            Data = data;
            Pane = pane;
        }

        /// <summary>
        /// Rebuilds the filter from what is already in the grid, so it must run after ReadQuery has
        /// added rows. Each row is added by the text of its category cell, so duplicate categories
        /// reach AddRow repeatedly.
        /// </summary>
        public void PopulateFilter()
        {
            filter.Clear();
            foreach (DataGridViewColumn column in Data.Columns)
                if (report.Ignore != null && !report.Ignore.Contains(column.Index))
                    filter.AddColumn(column.Index, column.HeaderText);
            foreach (DataGridViewRow row in Data.Rows)
                filter.AddRow(row.Cells[report.Category == -1 ? 0 : report.Category].Value.ToString());
        }

        public virtual void ReadQuery(OleDbDataReader QueryResults, bool FullRefresh)
        {

        }

        /// <summary>
        /// Column is expected to be a schema table such as GetSchemaTable returns, with one row per
        /// result column and a "ColumnName" field. Each such row becomes a grid column named and
        /// titled by that value, in order, so grid column indexes match the reader's.
        /// </summary>
        public virtual void PrepareReport(DataTable Column)
        {
            Data.Columns.Clear();
            Data.Rows.Clear();
            Pane.CurveList.Clear();

            Pane.XAxis.Scale.IsVisible = true;
            Pane.XAxis.Type = AxisType.Linear;
            Pane.XAxis.MajorTic.IsBetweenLabels = false;
            Pane.Legend.IsVisible = true;

            foreach (DataRow r in Column.Rows)
                Data.Columns.Add(r["ColumnName"].ToString(), r["ColumnName"].ToString());

            Pane.Title.Text = report.Name;
            Pane.XAxis.Title.Text = report.XAxisLabel;
            Pane.YAxis.Title.Text = report.Y1AxisLabel;
            Pane.XAxis.IsVisible = true;
            Pane.YAxis.IsVisible = true;
            Pane.Chart.Fill = new Fill(Color.White, Color.SteelBlue, 45.0f);
            if (report.Y1AxisMax != 0)
                Pane.YAxis.Scale.Max = report.Y1AxisMax;
            if (report.Y1AxisMin != 0)
                Pane.YAxis.Scale.Min = report.Y1AxisMin;
            if (report.Y1AxisCross != 0)
            {
                Pane.YAxis.Cross = report.Y1AxisCross;
                Pane.YAxis.CrossAuto = false;
            }
            else
                Pane.YAxis.CrossAuto = true;

            if (report.X2AxisCross != 0)
            {
                Pane.X2Axis.CrossAuto = false;
                Pane.X2Axis.Cross = report.X2AxisCross;
                Pane.X2Axis.IsVisible = true;
                Pane.X2Axis.MajorTic.IsAllTics = false;
                Pane.X2Axis.MinorTic.IsAllTics = false;
                Pane.X2Axis.Type = AxisType.Text;
            }
            else
            {
                Pane.X2Axis.Cross = 0;
                Pane.X2Axis.CrossAuto = true;
                Pane.X2Axis.IsVisible = false;
            }
        }

        /// <summary>
        /// One generator per instance, so the colors within a report come from a single sequence.
        /// </summary>
        System.Random r = new Random();

        /// <summary>
        /// Returns null for any report type not listed here, and callers must check for that.
        /// </summary>
        public static ReportPrep Handler(Report report, DataGridView Data, GraphPane Pane, Filter filter)
        {
            if (ReportTypes.IncrementingOverTime == report.Type)
                return new IncrementingOverTimePrep(report, Data, Pane, filter);
            else if (ReportTypes.LinearBarChart == report.Type)
                return new LinearBarChart(report, Data, Pane, filter);
            else if (ReportTypes.CategoryBarChart == report.Type)
                return new CategoryBarChart(report, Data, Pane, filter);
            else if (ReportTypes.PieChart == report.Type)
                return new PieChart(report, Data, Pane, filter);

            return null;
        }

        /// <summary>
        /// Starting from White makes the loop draw at least one random color.
        /// </summary>
        protected Color RandomColor()
        {
            Color c = Color.White;
            // Pale colors (low saturation and high brightness) are drawn again, so curves stand
            // out on the white chart fill.
            while (c == Color.White || (c.GetSaturation() < .50 && c.GetBrightness() > 0.50))
                c = Color.FromArgb(r.Next(256), r.Next(256), r.Next(256));
            return c;
        }
    }

    /// <summary>
    /// Plots running totals over time: each category gets one line whose Y value adds up the Y1Axis
    /// column row by row, with the XAxis column (a DateTime) as X.
    /// </summary>
    class IncrementingOverTimePrep : ReportPrep
    {
        public IncrementingOverTimePrep(Report report, DataGridView data, GraphPane pane, Filter filter)
            : base(report, data, pane, filter)
        {

        }

        public override void PrepareReport(DataTable Column)
        {
            base.PrepareReport(Column);
            Pane.XAxis.Type = AxisType.Date;
        }

        /// <summary>
        /// When FullRefresh is true, the reader's rows are copied into the grid, which needs
        /// PrepareReport to have built matching columns. When it is false, the curves are rebuilt
        /// from rows already in the grid, for example after the filter changes. Rows in a category
        /// the filter ignores are skipped.
        /// </summary>
        public override void ReadQuery(OleDbDataReader QueryResults, bool FullRefresh)
        {
            Dictionary<String, LineItem> Lines = new Dictionary<String, LineItem>();
            Dictionary<String, Double> LineValues = new Dictionary<String, Double>();
            Pane.CurveList.Clear();
            if (FullRefresh)
            {
                DataTable Schema = QueryResults.GetSchemaTable();
                while (QueryResults.Read())
                {
                    Object[] row = new Object[Schema.Rows.Count];

                    for (int i = 0; i < row.Length; i++)
                        row[i] = QueryResults[i] == DBNull.Value ? 0.0 : QueryResults[i];

                    Data.Rows.Add(row);
                }
            }

            foreach (DataGridViewRow r in Data.Rows)
            {
                if (!filter.IgnoredRows().Contains(r.Cells[report.Category == -1 ? 0 : report.Category].Value.ToString()))
                {
                    // Text listing every column as "Header:<tab>value", stored per point in the
                    // line's Tag.
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < Data.Columns.Count; i++)
                    {
                        sb.Append(Data.Columns[i].HeaderText);
                        sb.Append(":\t");
                        sb.AppendLine(r.Cells[i].Value.ToString());
                    }
                    // With no category column (-1) every row goes on one line, named after the
                    // Y column.
                    string label = report.Category == -1 ? Data.Columns[report.Y1Axis].HeaderText : r.Cells[report.Category].Value.ToString();
                    if (!Lines.ContainsKey(label))
                    {
                        Lines.Add(label, Pane.AddCurve(label, null, this.RandomColor()));
                        // The symbol shape cycles through nine values by line count; the first
                        // line gets shape 1 because Count is already 1 after the Add.
                        Lines[label].Symbol = new Symbol((SymbolType)(Lines.Count % 9), this.RandomColor());
                        Lines[label].Symbol.IsVisible = report.ShowSymbols;
                        Lines[label].Tag = new Dictionary<int, string>();
                        LineValues.Add(label, 0);
                    }
                    // The total is cumulative within a label, so values 2, 3 and 5 for one
                    // category plot as 2, 5 and 10 in row order.
                    LineValues[label] += Convert.ToDouble(r.Cells[report.Y1Axis].Value);
                    Lines[label].AddPoint(new XDate((DateTime)r.Cells[report.XAxis].Value).XLDate, LineValues[label]);
                    ((Dictionary<int, string>)Lines[label].Tag).Add(Lines[label].Points.Count - 1, sb.ToString());
                }
            }
            // Past 50 curves the legend is hidden, since that many entries would crowd the chart.
            if (Pane.CurveList.Count > 50)
                Pane.Legend.IsVisible = false;
        }
    }
}
