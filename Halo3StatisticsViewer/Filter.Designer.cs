namespace Halo3StatisticsViewer {
    partial class Filter {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The Rows list sits in the top panel and the Columns list in the bottom one. Both use
        /// CheckOnClick, so a single click raises ItemCheck.
        /// </summary>
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckedListBox chkRows;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Both All boxes start Checked, matching new items, which are added checked.
        /// </summary>
        private System.Windows.Forms.CheckBox chkColumnsAll;
        private System.Windows.Forms.CheckBox chkRowsAll;
        private System.Windows.Forms.CheckedListBox chkColumns;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.chkRowsAll = new System.Windows.Forms.CheckBox();
            this.chkRows = new System.Windows.Forms.CheckedListBox();
            this.label3 = new System.Windows.Forms.Label();
            this.chkColumnsAll = new System.Windows.Forms.CheckBox();
            this.chkColumns = new System.Windows.Forms.CheckedListBox();
            this.label2 = new System.Windows.Forms.Label();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.chkRowsAll);
            this.splitContainer1.Panel1.Controls.Add(this.chkRows);
            this.splitContainer1.Panel1.Controls.Add(this.label3);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.chkColumnsAll);
            this.splitContainer1.Panel2.Controls.Add(this.chkColumns);
            this.splitContainer1.Panel2.Controls.Add(this.label2);
            this.splitContainer1.Size = new System.Drawing.Size(252, 517);
            this.splitContainer1.SplitterDistance = 332;
            this.splitContainer1.TabIndex = 0;
            // 
            // chkRowsAll
            // 
            this.chkRowsAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkRowsAll.AutoSize = true;
            this.chkRowsAll.Checked = true;
            this.chkRowsAll.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkRowsAll.Location = new System.Drawing.Point(203, 3);
            this.chkRowsAll.Name = "chkRowsAll";
            this.chkRowsAll.Size = new System.Drawing.Size(37, 17);
            this.chkRowsAll.TabIndex = 4;
            this.chkRowsAll.Text = "All";
            this.chkRowsAll.UseVisualStyleBackColor = true;
            this.chkRowsAll.CheckStateChanged += new System.EventHandler(this.chkRowsAll_CheckStateChanged);
            // 
            // chkRows
            // 
            this.chkRows.CheckOnClick = true;
            this.chkRows.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkRows.FormattingEnabled = true;
            this.chkRows.Location = new System.Drawing.Point(0, 13);
            this.chkRows.Name = "chkRows";
            this.chkRows.Size = new System.Drawing.Size(252, 319);
            this.chkRows.TabIndex = 3;
            this.chkRows.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.chkRows_ItemCheck);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Dock = System.Windows.Forms.DockStyle.Top;
            this.label3.Location = new System.Drawing.Point(0, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(34, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Rows";
            // 
            // chkColumnsAll
            // 
            this.chkColumnsAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkColumnsAll.AutoSize = true;
            this.chkColumnsAll.Checked = true;
            this.chkColumnsAll.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkColumnsAll.Location = new System.Drawing.Point(203, 0);
            this.chkColumnsAll.Name = "chkColumnsAll";
            this.chkColumnsAll.Size = new System.Drawing.Size(37, 17);
            this.chkColumnsAll.TabIndex = 2;
            this.chkColumnsAll.Text = "All";
            this.chkColumnsAll.UseVisualStyleBackColor = true;
            this.chkColumnsAll.CheckStateChanged += new System.EventHandler(this.chkColumnsAll_CheckStateChanged);
            // 
            // chkColumns
            // 
            this.chkColumns.CheckOnClick = true;
            this.chkColumns.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkColumns.FormattingEnabled = true;
            this.chkColumns.Location = new System.Drawing.Point(0, 13);
            this.chkColumns.Name = "chkColumns";
            this.chkColumns.Size = new System.Drawing.Size(252, 154);
            this.chkColumns.TabIndex = 1;
            this.chkColumns.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.chkColumns_ItemCheck);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Top;
            this.label2.Location = new System.Drawing.Point(0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(47, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Columns";
            // 
            // Filter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(252, 517);
            this.Controls.Add(this.splitContainer1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Filter";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = " ";
            this.TopMost = true;
            this.VisibleChanged += new System.EventHandler(this.Filter_VisibleChanged);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Filter_FormClosing);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
