/*
 * Keeps a tool window of checked lists through which the user hides report columns and rows, and
 * tells the owning frmMain to rerun its report after each change. AddColumn and AddRow fill the
 * lists with every item checked. Unchecking records a column by its ordinal and a row by its text,
 * and IgnoredColumns and IgnoredRows hand those lists to the caller. An "All" box per list shows
 * whether every, no or some items are checked, and clicking it checks or unchecks the whole list.
 * The shared working flag marks changes made by code so the check handlers skip them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Halo3StatisticsViewer
{
    public partial class Filter : Form
    {
        private frmMain parent;
        private Dictionary<String, int> ColumnOrdinals = new Dictionary<string, int>();
        private List<String> RowValues = new List<string>();
        private List<int> Ignored_Cols = new List<int>();
        private List<String> Ignored_Rows = new List<string>();
        /// <summary>
        /// Set while code changes check states, so the ItemCheck and All handlers return at once
        /// instead of editing the ignored lists or rerunning the report.
        /// </summary>
        private bool working;
        public Filter(frmMain Parent)
        {
            parent = Parent;
            InitializeComponent();
        }

        public void Clear()
        {
            ColumnOrdinals.Clear();
            RowValues.Clear();
            Ignored_Rows.Clear();
            Ignored_Cols.Clear();
            chkColumns.Items.Clear();
            chkRows.Items.Clear();
            // Both All boxes are reset under working, so their handlers neither rebuild the
            // ignored lists nor call RunReport.
            working = true;
            chkColumnsAll.CheckState = CheckState.Checked;
            chkRowsAll.CheckState = CheckState.Checked;
            working = false;
        }
        public void AddColumn(int Ordinal, String Text)
        {
            // A repeated column text is skipped, so the first ordinal given for a text is the one
            // kept.
            if (ColumnOrdinals.ContainsKey(Text))
                return;
            ColumnOrdinals.Add(Text, Ordinal);
            // Guarded so that any ItemCheck raised while the checked item is added is skipped.
            working = true;
            chkColumns.Items.Add(Text, true);
            working = false;
        }
        public void AddRow(String Text)
        {
            if (RowValues.Contains(Text))
                return;
            RowValues.Add(Text);
            working = true;
            chkRows.Items.Add(Text, true);
            working = false;
        }
        public List<int> IgnoredColumns()
        {
            // Returns the same list instance the handlers edit, not a copy.
            return Ignored_Cols;
        }
        public List<String> IgnoredRows()
        {
            return Ignored_Rows;
        }

        private void chkColumns_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (working) return;
            // ItemCheck fires before the item's state changes, so e.NewValue gives the new state.
            // The Contains tests keep each ordinal in the list at most once.
            if (e.NewValue == CheckState.Unchecked)
            {
                if (!Ignored_Cols.Contains(ColumnOrdinals[chkColumns.Items[e.Index].ToString()]))
                    Ignored_Cols.Add(ColumnOrdinals[chkColumns.Items[e.Index].ToString()]);
            }
            else
            {
                if (Ignored_Cols.Contains(ColumnOrdinals[chkColumns.Items[e.Index].ToString()]))
                    Ignored_Cols.Remove(ColumnOrdinals[chkColumns.Items[e.Index].ToString()]);
            }
            HandleChecking(chkColumns, chkColumnsAll, e.Index);

            parent.RunReport(false);
        }

        private void chkRows_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (working) return;
            if (e.NewValue == CheckState.Unchecked)
            {
                if (!Ignored_Rows.Contains(chkRows.Items[e.Index].ToString()))
                    Ignored_Rows.Add(chkRows.Items[e.Index].ToString());
            }
            else
            {
                if (Ignored_Rows.Contains(chkRows.Items[e.Index].ToString()))
                    Ignored_Rows.Remove(chkRows.Items[e.Index].ToString());
            }
            HandleChecking(chkRows, chkRowsAll, e.Index);

            parent.RunReport(false);
        }

        /// <summary>
        /// Works out the All box's state as it will be once the pending check lands; because
        /// ItemCheck runs before the change, the item at Index is read inverted. With three checked
        /// items and index 1 being unchecked, item 0 clears none, item 1 counts as unchecked and
        /// clears all, and the loop stops with Indeterminate.
        /// </summary>
        private void HandleChecking(CheckedListBox chkList, CheckBox chkListAll, int Index)
        {
            bool all = true;
            bool none = true;
            for (int i = 0; i < chkList.Items.Count; i++)
            {
                bool ischecked = chkList.GetItemChecked(i);
                if (Index == i) ischecked = !ischecked;
                if (all && !ischecked)
                    all = false;
                else
                {
                    if (none && ischecked)
                        none = false;
                }
                if (!none && !all)
                {
                    chkListAll.CheckState = CheckState.Indeterminate;
                    break;
                }
            }
            // If this changes the box's state, its CheckStateChanged handler runs and rewrites the
            // ignored list for the whole list.
            if (all)
            {
                chkListAll.CheckState = CheckState.Checked;
            }
            else if (none)
            {
                chkListAll.CheckState = CheckState.Unchecked;
            }
        }

        private void Filter_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A user close only hides the window, so the same instance and its ignored lists are
            // kept for the next showing; other close reasons let the form close.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
        public void Position()
        {
            // If placing the form beside the owner would run past the screen's edge, overlay the
            // owner's right edge instead. The top is dropped by the owner's non-client height less
            // twice this form's side border. For example, 38 - 2*4 puts it 30 pixels below the
            // owner's top.
            if (parent.Right + this.Width > Screen.GetBounds(this).Right)
            {
                this.Left = this.parent.Left + this.parent.Width - this.Width;
                this.Top = this.parent.Top + (this.parent.Height - this.parent.ClientSize.Height - 2 * ((Width - ClientSize.Width) / 2));
                return;
            }
            // Otherwise it sits flush against the owner's right edge with the tops aligned.
            this.Left = this.parent.Right;
            this.Top = this.parent.Top;
        }


        private void chkRowsAll_CheckStateChanged(object sender, EventArgs e)
        {
            // Indeterminate comes from HandleChecking and is skipped. Checked or Unchecked
            // rewrites the ignored list from scratch: every row when unchecked, none when checked.
            if (working || chkRowsAll.CheckState == CheckState.Indeterminate) return;
            working = true;
            Ignored_Rows.Clear();
            for (int i = 0; i < chkRows.Items.Count; i++)
            {
                chkRows.SetItemChecked(i, chkRowsAll.Checked);
                if (!chkRowsAll.Checked)
                {
                    Ignored_Rows.Add(chkRows.Items[i].ToString());
                }
            }
            working = false;
            parent.RunReport(false);
        }

        private void chkColumnsAll_CheckStateChanged(object sender, EventArgs e)
        {
            // As for rows, but ignored columns are stored as ordinals looked up by item text.
            if (working || chkColumnsAll.CheckState == CheckState.Indeterminate) return;
            working = true;
            Ignored_Cols.Clear();
            for (int i = 0; i < chkColumns.Items.Count; i++)
            {
                chkColumns.SetItemChecked(i, chkColumnsAll.Checked);
                if (!chkColumnsAll.Checked)
                {
                    Ignored_Cols.Add(ColumnOrdinals[chkColumns.Items[i].ToString()]);
                }
            }
            working = false;
            parent.RunReport(false);
        }

        private void Filter_VisibleChanged(object sender, EventArgs e)
        {
            // Runs on both showing and hiding, so the window is placed beside the owner each time
            // it appears.
            Position();
        }
    }
}
