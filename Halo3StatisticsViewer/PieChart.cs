using System;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;

using ZedGraph;

namespace Halo3StatisticsViewer
{
    /// <summary>
    /// Adds one pie slice for each cell that is not hidden, in every visible row; each slice is
    /// labelled with its column header.
    /// </summary>
    class PieChart : ReportPrep
    {
        public PieChart(Report report, DataGridView data, GraphPane pane, Filter filter)
            : base(report, data, pane, filter)
        {

        }
        public override void PrepareReport(DataTable Column)
        {
            base.PrepareReport(Column);
        }
        public override void ReadQuery(OleDbDataReader QueryResults, bool FullRefresh)
        {
            if (FullRefresh)
            {
                DataTable schemaTable = QueryResults.GetSchemaTable();
                while (QueryResults.Read())
                {
                    object[] row = new object[schemaTable.Rows.Count];
                    for (int i = 0; i < row.Length; i++)
                    {
                        // Null database values become 0.0 so the conversion to double when adding
                        // a slice does not fail.
                        row[i] = (QueryResults[i] == DBNull.Value ? 0d : QueryResults[i]);
                    }
                    Data.Rows.Add(row);
                }
            }

            // Have to clear or they stack up when changing queries
            Pane.CurveList.Clear();
            foreach (DataGridViewRow row in Data.Rows)
            {
                // Check for visual filtering
                if (filter.IgnoredRows().Contains(row.Cells[report.Category == -1 ? 0 : report.Category].Value.ToString())) continue;

                for (int i = 0; i < Data.Columns.Count; i++)
                {
                    if (report.Ignore != null && report.Ignore.Contains(i)) continue;
                    // Check for visual filtering
                    if (filter.IgnoredColumns().Contains(i)) continue;
                    // The category column names the row, so it gets no slice.
                    if (i == report.Category) continue;
                    Pane.AddPieSlice(Convert.ToDouble(row.Cells[i].Value), RandomColor(), 0, Data.Columns[i].HeaderText);
                }

            }
        }
    }
}
