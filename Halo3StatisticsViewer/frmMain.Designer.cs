namespace Halo3StatisticsViewer
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.databaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectDatabaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newDatabaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.compactDatabaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openInAccessToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteDatabaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.purgeDownloadArchiveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.playersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.downloadCurrentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.latestOnlyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.forceUpdateAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.downloadAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.latestOnlyToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshAllToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.forceUpdateAllToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.websiteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpForumsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.versionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newDownloadAvailableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.advancedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.GraphToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.panel3 = new System.Windows.Forms.Panel();
            this.treeReports = new System.Windows.Forms.TreeView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btn_filter = new System.Windows.Forms.Button();
            this.chkTimeCompression = new System.Windows.Forms.CheckBox();
            this.cboPlayers = new System.Windows.Forms.ComboBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.Graph = new ZedGraph.ZedGraphControl();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.Data = new System.Windows.Forms.DataGridView();
            this.testToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Data)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.databaseToolStripMenuItem,
            this.playersToolStripMenuItem,
            this.aboutToolStripMenuItem,
            this.newDownloadAvailableToolStripMenuItem,
            this.advancedToolStripMenuItem,
            this.testToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(781, 24);
            this.menuStrip1.TabIndex = 2;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // databaseToolStripMenuItem
            // 
            this.databaseToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectDatabaseToolStripMenuItem,
            this.newDatabaseToolStripMenuItem,
            this.compactDatabaseToolStripMenuItem,
            this.openInAccessToolStripMenuItem,
            this.deleteDatabaseToolStripMenuItem,
            this.purgeDownloadArchiveToolStripMenuItem});
            this.databaseToolStripMenuItem.Name = "databaseToolStripMenuItem";
            this.databaseToolStripMenuItem.Size = new System.Drawing.Size(67, 20);
            this.databaseToolStripMenuItem.Text = "Database";
            // 
            // selectDatabaseToolStripMenuItem
            // 
            this.selectDatabaseToolStripMenuItem.Name = "selectDatabaseToolStripMenuItem";
            this.selectDatabaseToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
            this.selectDatabaseToolStripMenuItem.Text = "Select Database";
            this.selectDatabaseToolStripMenuItem.Click += new System.EventHandler(this.selectDatabaseToolStripMenuItem_Click);
            // 
            // newDatabaseToolStripMenuItem
            // 
            this.newDatabaseToolStripMenuItem.Name = "newDatabaseToolStripMenuItem";
            this.newDatabaseToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
            this.newDatabaseToolStripMenuItem.Text = "New Database";
            this.newDatabaseToolStripMenuItem.Click += new System.EventHandler(this.newDatabaseToolStripMenuItem_Click);
            // 
            // compactDatabaseToolStripMenuItem
            // 
            this.compactDatabaseToolStripMenuItem.Enabled = false;
            this.compactDatabaseToolStripMenuItem.Name = "compactDatabaseToolStripMenuItem";
            this.compactDatabaseToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
            this.compactDatabaseToolStripMenuItem.Text = "Compact Database";
            this.compactDatabaseToolStripMenuItem.Visible = false;
            this.compactDatabaseToolStripMenuItem.Click += new System.EventHandler(this.compactDatabaseToolStripMenuItem_Click);
            // 
            // openInAccessToolStripMenuItem
            // 
            this.openInAccessToolStripMenuItem.Enabled = false;
            this.openInAccessToolStripMenuItem.Name = "openInAccessToolStripMenuItem";
            this.openInAccessToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
            this.openInAccessToolStripMenuItem.Text = "Open in Microsoft Access";
            this.openInAccessToolStripMenuItem.Visible = false;
            this.openInAccessToolStripMenuItem.Click += new System.EventHandler(this.openInAccessToolStripMenuItem_Click);
            // 
            // deleteDatabaseToolStripMenuItem
            // 
            this.deleteDatabaseToolStripMenuItem.Enabled = false;
            this.deleteDatabaseToolStripMenuItem.Name = "deleteDatabaseToolStripMenuItem";
            this.deleteDatabaseToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
            this.deleteDatabaseToolStripMenuItem.Text = "Delete Database";
            this.deleteDatabaseToolStripMenuItem.Click += new System.EventHandler(this.deleteDatabaseToolStripMenuItem_Click);
            // 
            // purgeDownloadArchiveToolStripMenuItem
            // 
            this.purgeDownloadArchiveToolStripMenuItem.Name = "purgeDownloadArchiveToolStripMenuItem";
            this.purgeDownloadArchiveToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
            this.purgeDownloadArchiveToolStripMenuItem.Text = "Purge Download Archive";
            this.purgeDownloadArchiveToolStripMenuItem.Visible = false;
            this.purgeDownloadArchiveToolStripMenuItem.Click += new System.EventHandler(this.purgeDownloadArchiveToolStripMenuItem_Click);
            // 
            // playersToolStripMenuItem
            // 
            this.playersToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addToolStripMenuItem,
            this.downloadCurrentToolStripMenuItem,
            this.downloadAllToolStripMenuItem});
            this.playersToolStripMenuItem.Enabled = false;
            this.playersToolStripMenuItem.Name = "playersToolStripMenuItem";
            this.playersToolStripMenuItem.Size = new System.Drawing.Size(56, 20);
            this.playersToolStripMenuItem.Text = "Players";
            // 
            // addToolStripMenuItem
            // 
            this.addToolStripMenuItem.Name = "addToolStripMenuItem";
            this.addToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.addToolStripMenuItem.Text = "Add Player";
            this.addToolStripMenuItem.Click += new System.EventHandler(this.addToolStripMenuItem_Click);
            // 
            // downloadCurrentToolStripMenuItem
            // 
            this.downloadCurrentToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.latestOnlyToolStripMenuItem,
            this.refreshAllToolStripMenuItem,
            this.forceUpdateAllToolStripMenuItem});
            this.downloadCurrentToolStripMenuItem.Enabled = false;
            this.downloadCurrentToolStripMenuItem.Name = "downloadCurrentToolStripMenuItem";
            this.downloadCurrentToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.downloadCurrentToolStripMenuItem.Text = "Download Current Player";
            this.downloadCurrentToolStripMenuItem.Click += new System.EventHandler(this.downloadCurrentToolStripMenuItem_Click);
            // 
            // latestOnlyToolStripMenuItem
            // 
            this.latestOnlyToolStripMenuItem.Name = "latestOnlyToolStripMenuItem";
            this.latestOnlyToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
            this.latestOnlyToolStripMenuItem.Text = "Latest Only";
            this.latestOnlyToolStripMenuItem.Visible = false;
            this.latestOnlyToolStripMenuItem.Click += new System.EventHandler(this.latestOnlyToolStripMenuItem_Click);
            // 
            // refreshAllToolStripMenuItem
            // 
            this.refreshAllToolStripMenuItem.Name = "refreshAllToolStripMenuItem";
            this.refreshAllToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
            this.refreshAllToolStripMenuItem.Text = "Check All";
            this.refreshAllToolStripMenuItem.Visible = false;
            this.refreshAllToolStripMenuItem.Click += new System.EventHandler(this.refreshAllToolStripMenuItem_Click);
            // 
            // forceUpdateAllToolStripMenuItem
            // 
            this.forceUpdateAllToolStripMenuItem.Name = "forceUpdateAllToolStripMenuItem";
            this.forceUpdateAllToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
            this.forceUpdateAllToolStripMenuItem.Text = "Force Update All";
            this.forceUpdateAllToolStripMenuItem.Visible = false;
            this.forceUpdateAllToolStripMenuItem.Click += new System.EventHandler(this.forceUpdateAllToolStripMenuItem_Click);
            // 
            // downloadAllToolStripMenuItem
            // 
            this.downloadAllToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.latestOnlyToolStripMenuItem1,
            this.refreshAllToolStripMenuItem1,
            this.forceUpdateAllToolStripMenuItem1});
            this.downloadAllToolStripMenuItem.Name = "downloadAllToolStripMenuItem";
            this.downloadAllToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.downloadAllToolStripMenuItem.Text = "Download All Players";
            this.downloadAllToolStripMenuItem.Click += new System.EventHandler(this.downloadAllToolStripMenuItem_Click);
            // 
            // latestOnlyToolStripMenuItem1
            // 
            this.latestOnlyToolStripMenuItem1.Name = "latestOnlyToolStripMenuItem1";
            this.latestOnlyToolStripMenuItem1.Size = new System.Drawing.Size(161, 22);
            this.latestOnlyToolStripMenuItem1.Text = "Latest Only";
            this.latestOnlyToolStripMenuItem1.Visible = false;
            this.latestOnlyToolStripMenuItem1.Click += new System.EventHandler(this.latestOnlyToolStripMenuItem1_Click);
            // 
            // refreshAllToolStripMenuItem1
            // 
            this.refreshAllToolStripMenuItem1.Name = "refreshAllToolStripMenuItem1";
            this.refreshAllToolStripMenuItem1.Size = new System.Drawing.Size(161, 22);
            this.refreshAllToolStripMenuItem1.Text = "Check All";
            this.refreshAllToolStripMenuItem1.Visible = false;
            this.refreshAllToolStripMenuItem1.Click += new System.EventHandler(this.refreshAllToolStripMenuItem1_Click);
            // 
            // forceUpdateAllToolStripMenuItem1
            // 
            this.forceUpdateAllToolStripMenuItem1.Name = "forceUpdateAllToolStripMenuItem1";
            this.forceUpdateAllToolStripMenuItem1.Size = new System.Drawing.Size(161, 22);
            this.forceUpdateAllToolStripMenuItem1.Text = "Force Update All";
            this.forceUpdateAllToolStripMenuItem1.Visible = false;
            this.forceUpdateAllToolStripMenuItem1.Click += new System.EventHandler(this.forceUpdateAllToolStripMenuItem1_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.websiteToolStripMenuItem,
            this.helpForumsToolStripMenuItem,
            this.versionToolStripMenuItem});
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(52, 20);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // websiteToolStripMenuItem
            // 
            this.websiteToolStripMenuItem.Name = "websiteToolStripMenuItem";
            this.websiteToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.websiteToolStripMenuItem.Text = "Website";
            this.websiteToolStripMenuItem.Click += new System.EventHandler(this.websiteToolStripMenuItem_Click);
            // 
            // helpForumsToolStripMenuItem
            // 
            this.helpForumsToolStripMenuItem.Name = "helpForumsToolStripMenuItem";
            this.helpForumsToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.helpForumsToolStripMenuItem.Text = "Help Forums";
            this.helpForumsToolStripMenuItem.Click += new System.EventHandler(this.helpForumsToolStripMenuItem_Click);
            // 
            // versionToolStripMenuItem
            // 
            this.versionToolStripMenuItem.Name = "versionToolStripMenuItem";
            this.versionToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.versionToolStripMenuItem.Text = "Version";
            this.versionToolStripMenuItem.Click += new System.EventHandler(this.versionToolStripMenuItem_Click);
            // 
            // newDownloadAvailableToolStripMenuItem
            // 
            this.newDownloadAvailableToolStripMenuItem.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.newDownloadAvailableToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.newDownloadAvailableToolStripMenuItem.ForeColor = System.Drawing.Color.Red;
            this.newDownloadAvailableToolStripMenuItem.Name = "newDownloadAvailableToolStripMenuItem";
            this.newDownloadAvailableToolStripMenuItem.Size = new System.Drawing.Size(157, 20);
            this.newDownloadAvailableToolStripMenuItem.Text = "New Download Available";
            this.newDownloadAvailableToolStripMenuItem.Visible = false;
            this.newDownloadAvailableToolStripMenuItem.Click += new System.EventHandler(this.newDownloadAvailableToolStripMenuItem_Click);
            // 
            // advancedToolStripMenuItem
            // 
            this.advancedToolStripMenuItem.CheckOnClick = true;
            this.advancedToolStripMenuItem.Name = "advancedToolStripMenuItem";
            this.advancedToolStripMenuItem.Size = new System.Drawing.Size(89, 20);
            this.advancedToolStripMenuItem.Text = "Simple Menu";
            this.advancedToolStripMenuItem.CheckedChanged += new System.EventHandler(this.advancedToolStripMenuItem_CheckedChanged);
            this.advancedToolStripMenuItem.Click += new System.EventHandler(this.advancedToolStripMenuItem_Click);
            // 
            // GraphToolTip
            // 
            this.GraphToolTip.AutomaticDelay = 1000;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.panel3);
            this.splitContainer1.Panel1.Controls.Add(this.panel2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tabControl1);
            this.splitContainer1.Size = new System.Drawing.Size(781, 498);
            this.splitContainer1.SplitterDistance = 249;
            this.splitContainer1.TabIndex = 3;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.treeReports);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 46);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(249, 452);
            this.panel3.TabIndex = 3;
            // 
            // treeReports
            // 
            this.treeReports.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeReports.HideSelection = false;
            this.treeReports.Location = new System.Drawing.Point(0, 0);
            this.treeReports.Name = "treeReports";
            this.treeReports.PathSeparator = ":";
            this.treeReports.Size = new System.Drawing.Size(249, 452);
            this.treeReports.TabIndex = 1;
            this.treeReports.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeReports_AfterSelect);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.btn_filter);
            this.panel2.Controls.Add(this.chkTimeCompression);
            this.panel2.Controls.Add(this.cboPlayers);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(249, 46);
            this.panel2.TabIndex = 2;
            // 
            // btn_filter
            // 
            this.btn_filter.Location = new System.Drawing.Point(171, 22);
            this.btn_filter.Name = "btn_filter";
            this.btn_filter.Size = new System.Drawing.Size(75, 23);
            this.btn_filter.TabIndex = 4;
            this.btn_filter.Text = "Filter Graph";
            this.btn_filter.UseVisualStyleBackColor = true;
            this.btn_filter.Click += new System.EventHandler(this.btn_filter_Click);
            // 
            // chkTimeCompression
            // 
            this.chkTimeCompression.AutoSize = true;
            this.chkTimeCompression.Location = new System.Drawing.Point(12, 27);
            this.chkTimeCompression.Name = "chkTimeCompression";
            this.chkTimeCompression.Size = new System.Drawing.Size(98, 17);
            this.chkTimeCompression.TabIndex = 3;
            this.chkTimeCompression.Text = "Compress Time";
            this.chkTimeCompression.UseVisualStyleBackColor = true;
            this.chkTimeCompression.Visible = false;
            this.chkTimeCompression.CheckedChanged += new System.EventHandler(this.chkTimeCompression_CheckedChanged);
            // 
            // cboPlayers
            // 
            this.cboPlayers.Dock = System.Windows.Forms.DockStyle.Top;
            this.cboPlayers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboPlayers.FormattingEnabled = true;
            this.cboPlayers.Location = new System.Drawing.Point(0, 0);
            this.cboPlayers.Name = "cboPlayers";
            this.cboPlayers.Size = new System.Drawing.Size(249, 21);
            this.cboPlayers.Sorted = true;
            this.cboPlayers.TabIndex = 2;
            this.cboPlayers.SelectedIndexChanged += new System.EventHandler(this.cboPlayers_SelectedIndexChanged);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(528, 498);
            this.tabControl1.TabIndex = 2;
            this.tabControl1.Visible = false;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.Graph);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(520, 472);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Graph";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // Graph
            // 
            this.Graph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Graph.Location = new System.Drawing.Point(3, 3);
            this.Graph.Name = "Graph";
            this.Graph.ScrollGrace = 0D;
            this.Graph.ScrollMaxX = 0D;
            this.Graph.ScrollMaxY = 0D;
            this.Graph.ScrollMaxY2 = 0D;
            this.Graph.ScrollMinX = 0D;
            this.Graph.ScrollMinY = 0D;
            this.Graph.ScrollMinY2 = 0D;
            this.Graph.Size = new System.Drawing.Size(514, 466);
            this.Graph.TabIndex = 0;
            this.Graph.MouseMoveEvent += new ZedGraph.ZedGraphControl.ZedMouseEventHandler(this.Graph_MouseMoveEvent);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.Data);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(520, 472);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Data";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // Data
            // 
            this.Data.AllowUserToAddRows = false;
            this.Data.AllowUserToDeleteRows = false;
            this.Data.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            this.Data.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.Data.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Data.Location = new System.Drawing.Point(3, 3);
            this.Data.Name = "Data";
            this.Data.ReadOnly = true;
            this.Data.Size = new System.Drawing.Size(514, 466);
            this.Data.TabIndex = 0;
            this.Data.Sorted += new System.EventHandler(this.Data_Sorted);
            // 
            // testToolStripMenuItem
            // 
            this.testToolStripMenuItem.Name = "testToolStripMenuItem";
            this.testToolStripMenuItem.Size = new System.Drawing.Size(41, 20);
            this.testToolStripMenuItem.Text = "Test";
            this.testToolStripMenuItem.Visible = false;
            this.testToolStripMenuItem.Click += new System.EventHandler(this.testToolStripMenuItem_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(781, 522);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmMain";
            this.Text = "Halo 3 Statistics Viewer";
            this.Resize += new System.EventHandler(this.Form1_Resize);
            this.Move += new System.EventHandler(this.Form1_Move);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Data)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem databaseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectDatabaseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem compactDatabaseToolStripMenuItem;
        private System.Windows.Forms.ToolTip GraphToolTip;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private ZedGraph.ZedGraphControl Graph;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.DataGridView Data;
        private System.Windows.Forms.ToolStripMenuItem newDatabaseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem playersToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem downloadCurrentToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem downloadAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem latestOnlyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem refreshAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem latestOnlyToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem refreshAllToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem forceUpdateAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem forceUpdateAllToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newDownloadAvailableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openInAccessToolStripMenuItem;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.TreeView treeReports;
        private System.Windows.Forms.Button btn_filter;
        private System.Windows.Forms.CheckBox chkTimeCompression;
        private System.Windows.Forms.ComboBox cboPlayers;
        private System.Windows.Forms.ToolStripMenuItem deleteDatabaseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem purgeDownloadArchiveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem versionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem websiteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpForumsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem advancedToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem testToolStripMenuItem;

    }
}
