namespace Halo3StatisticsViewer {
    partial class Purge {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ProgressBar DirectoryBar;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblNotes;
        private System.ComponentModel.BackgroundWorker DeleteStuff;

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
            this.DirectoryBar = new System.Windows.Forms.ProgressBar();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblNotes = new System.Windows.Forms.Label();
            this.DeleteStuff = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // DirectoryBar
            // 
            this.DirectoryBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.DirectoryBar.Location = new System.Drawing.Point(0, 53);
            this.DirectoryBar.Name = "DirectoryBar";
            this.DirectoryBar.Size = new System.Drawing.Size(254, 23);
            this.DirectoryBar.TabIndex = 0;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.Location = new System.Drawing.Point(91, 24);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(77, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblNotes
            // 
            this.lblNotes.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblNotes.Location = new System.Drawing.Point(0, 0);
            this.lblNotes.Name = "lblNotes";
            this.lblNotes.Size = new System.Drawing.Size(254, 19);
            this.lblNotes.TabIndex = 2;
            this.lblNotes.Text = "label1";
            this.lblNotes.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // DeleteStuff
            // 
            this.DeleteStuff.WorkerReportsProgress = true;
            // 
            // Purge
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(254, 76);
            this.ControlBox = false;
            this.Controls.Add(this.lblNotes);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.DirectoryBar);
            this.Name = "Purge";
            this.Text = "Purging Cached Files";
            this.Shown += new System.EventHandler(this.Purge_Shown);
            this.Load += new System.EventHandler(this.Purge_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
