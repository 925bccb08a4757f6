/*
 * Deletes the cached game data under CachePath when the form is shown. For each directory there,
 * it removes the files of each subdirectory, then the subdirectory, then the directory itself, and
 * advances the progress bar once per top-level directory. The work runs on the UI thread and pumps
 * messages with DoEvents, so a Cancel click can set the flag the loops check.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace Halo3StatisticsViewer
{
    public partial class Purge : Form
    {
        public String CachePath = "";

        private DateTime LastDoEvents = DateTime.Now;
        private bool Cancel;
        public Purge()
        {
            InitializeComponent();
        }


        private void Purge_Load(object sender, EventArgs e)
        {
            lblNotes.Text = "Please wait while gathering details.";
        }

        private void Purge_Shown(object sender, EventArgs e)
        {
            DirectoryBar.Value = 0;
            // The maximum is the count of top-level directories, which matches the single
            // increment at the end of each DeleteDirectory call.
            DirectoryBar.Maximum = Directory.GetDirectories(CachePath).Length;
            foreach (String Game in Directory.GetDirectories(CachePath))
            {
                if (Cancel) break;
                DeleteDirectory(Game);
            }
            lblNotes.Text = "Finished!";
            btnCancel.Text = "Close";
        }

        private void DeleteDirectory(String Dir)
        {
            foreach (String Game in Directory.GetDirectories(Dir))
            {
                lblNotes.Text = "Deleting Cache for Game " + Game.Substring(Game.LastIndexOf('\\') + 1);
                lblNotes.Refresh();
                foreach (String file in Directory.GetFiles(Game))
                    File.Delete(file);
                Directory.Delete(Game);
                if (Cancel) break;
                if (LastDoEvents.Subtract(DateTime.Now).TotalMilliseconds < 300)
                {
                   
                    Refresh();
                    LastDoEvents = DateTime.Now;
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            // After a cancel the top directory is left in place, since its subdirectories may not
            // all be gone.
            if (!Cancel)
                Directory.Delete(Dir);

            DirectoryBar.Value++;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Cancel = true;
            this.Close();
        }
    }
}
