using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Halo3StatisticsViewer;
using Xunit;
using static Halo3Statistics.Tests.Helpers;

namespace Halo3Statistics.Tests
{
    /// <summary>
    /// Drives the viewer's main window in this process: each test gets a data folder of its own,
    /// and a timer answers the modal dialogs that the window opens.
    /// </summary>
    public abstract class Viewer : IDisposable
    {
        /// <summary>
        /// HOME for every viewer test: a mailcap entry for .mdb files and a default browser in Mono's
        /// registry, both programs that record how they were called.
        /// </summary>
        protected static readonly string Home = NewFolder();
        /// <summary>This test's HOME for the downloader, whose data folder the viewer uses too.</summary>
        protected readonly string testHome = NewFolder();
        protected readonly List<string> unexpectedDialogs = new List<string>();
        protected Func<Form, bool> answer = form => false;
        protected frmMain window;

        static Viewer()
        {
            File.WriteAllText(Path.Combine(Home, ".mailcap"), "application/msaccess; " + Path.Combine(Home, "access") + " %s\n");
            foreach (string program in new[] { "access", "browser.exe" })
            {
                File.WriteAllText(Path.Combine(Home, program), "#!/bin/sh\necho \"$@\" >> \"" + Path.Combine(Home, program + ".log") + "\"\n");
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("chmod", "+x " + Path.Combine(Home, program)) { UseShellExecute = false }).WaitForExit();
            }
            Environment.SetEnvironmentVariable("HOME", Home);
            Microsoft.Win32.Registry.ClassesRoot.CreateSubKey("HTTP\\shell\\open\\command").SetValue(null, "\"" + Path.Combine(Home, "browser.exe") + "\" %1");
        }

        protected Viewer()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(testHome, ".local", "share"));
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            WebRequest.DefaultWebProxy = null;
        }

        public void Dispose()
        {
            if (window != null)
                UI(window.Close);
            Assert.Empty(unexpectedDialogs);
        }

        protected string DataFolder
        {
            get { return Helpers.DataFolder(testHome); }
        }

        /// <summary>Runs action while a timer hands each modal dialog to answer; one it doesn't take is closed and recorded.</summary>
        protected void UI(Action action)
        {
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                        if (!answer(form))
                        {
                            unexpectedDialogs.Add(form.Text + ": " + DialogText(form));
                            form.Close();
                        }
                };
                timer.Start();
                action();
                Application.DoEvents();
            }
        }

        protected void Open()
        {
            UI(() =>
            {
                window = new frmMain();
                window.Show();
            });
        }

        protected void Click(string handler, object sender = null)
        {
            UI(() => typeof(frmMain).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new[] { sender ?? window, EventArgs.Empty }));
        }

        protected T Field<T>(string name, object owner = null)
        {
            owner = owner ?? window;
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>The text of a message box, or of an input box's prompt.</summary>
        protected static string DialogText(Form form)
        {
            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return text != null ? (string)text.GetValue(form) : string.Join(" ", form.Controls.OfType<Label>().Select(l => l.Text));
        }

        /// <summary>Clicks the dialog's button of that caption; with text, types it into the dialog's text box first.</summary>
        protected static bool Press(Form form, string button, string text = null)
        {
            Button found = form.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == button);
            if (found == null)
                return false;
            if (text != null)
                form.Controls.OfType<TextBox>().Single().Text = text;
            found.PerformClick();
            return true;
        }

        /// <summary>Makes a database of that name in this test's data folder, with the games that the downloader stores from the site.</summary>
        protected void Download(string database, string games, string player)
        {
            RunDownloader(testHome, StartSite(WeaponsAndMedals + games), "/Database", database, "/Player", player);
        }

        protected void SelectDatabase(string name)
        {
            Click("selectDatabaseToolStripMenuItem_Click", Field<ToolStripMenuItem>("selectDatabaseToolStripMenuItem").DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == name));
        }

        protected TreeNode Report(string path)
        {
            return Field<TreeView>("treeReports").Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Single(n => n.FullPath == path);
        }

        protected void RunReport(string path)
        {
            UI(() =>
            {
                Field<TreeView>("treeReports").SelectedNode = Report(path);
                window.RunReport(true);
            });
        }
    }
}
