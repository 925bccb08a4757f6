using System;


namespace Halo3StatisticsViewer
{
    public class WebPage
    {
        /// <summary>
        /// Used to open a web page somewhere or execute some file.
        /// </summary>
        public static void Run(String web)
        {
            // If the registry lookup or the launch fails, the fallback lets the shell open the
            // target with whatever handler it associates.
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.FileName = getDefaultBrowser();
                process.StartInfo.Arguments = web;
                process.Start();
            }
            catch
            {
                try
                {
                    System.Diagnostics.Process.Start(web);
                }
                catch (System.ComponentModel.Win32Exception noBrowser)
                {
                    // This value is the HRESULT E_FAIL; only that code gets the message, any other
                    // launch failure is dropped silently.
                    if (noBrowser.ErrorCode == -2147467259)
                        System.Windows.Forms.MessageBox.Show("A default Internet browser was not detected.");
                }
            }
        }

        private static string getDefaultBrowser()
        {
            string browser = string.Empty;
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                //try and read the default browser path from 

                // win XP/2003 registry
                key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("HTTP\\shell\\open\\command", false);

                //trim off quotes
                browser = key.GetValue(null).ToString().ToLower().Replace("\"", "");
                // A command such as "...\browser.exe -osint -url %1" has its arguments cut off
                // after the last ".exe"; paths already ending in "exe" are left as is.
                if (!browser.EndsWith("exe"))
                {
                    //get rid of everything after the ".exe"
                    browser = browser.Substring(0, browser.LastIndexOf(".exe") + 4);
                }
            }
            finally
            {
                // The key is closed even when the lookup throws, so a missing registry entry does
                // not leak the handle.
                if (key != null) key.Close();
            }

            return browser;
        }
    }
}
