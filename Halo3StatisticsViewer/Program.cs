/*
 * Starts the application by running frmMain on an STA thread with visual styles. A security
 * exception gets a message about network shares, and any other exception gets its own message.
 * Both cases append a timestamped entry to UIErrors.txt under the local application data folder.
 */
using System;
using System.Windows.Forms;

namespace Halo3StatisticsViewer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                // Blocks until the main form closes; any exception thrown while it runs ends the
                // application through the handlers below.
                Application.Run(new frmMain());
            }
            catch (System.Security.SecurityException ex)
            {
                MessageBox.Show("If you are running this from a network share, this is not supported." + Environment.NewLine + Environment.NewLine + ex.Message, "A security exception has occurred.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                try
                {
                    // AppendText creates the log file but not the Halo3Stats folder. A missing
                    // folder or any write error goes to the empty catch, so the error dialog above
                    // is the only report that is guaranteed to appear.
                    System.IO.StreamWriter sw = System.IO.File.AppendText(System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Halo3Stats"), "UIErrors.txt"));
                    sw.WriteLine(DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
                    sw.WriteLine("A Security Exception has occurred.");
                    sw.WriteLine(ex.ToString());
                    sw.WriteLine("---------------");
                    sw.Flush();
                    sw.Close();
                }
                catch (Exception)
                {

                }
            }
            catch (Exception ex)
            {
                // This generic handler only runs when the exception is not a SecurityException,
                // which the handler above catches first.
                MessageBox.Show(ex.Message, "An unrecoverable error occurred.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                try
                {
                    System.IO.StreamWriter sw = System.IO.File.AppendText(System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Halo3Stats"), "UIErrors.txt"));
                    sw.WriteLine(DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
                    sw.WriteLine("Unrecoverable Application Error");
                    sw.WriteLine(ex.ToString());
                    sw.WriteLine("---------------");
                    sw.Flush();
                    sw.Close();
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
