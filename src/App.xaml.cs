/*
 * Copies the startup command-line arguments into a static list, which is empty rather than null
 * when none are given.
 */
using System.Collections.Generic;
using System.Windows;

namespace LogViewer
{
    public partial class App
    {
        public static List<string> CmdLineArgs { get; set; }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (0 == e.Args.Length)
            {
                CmdLineArgs = new List<string>();
            }
            else
            {
                CmdLineArgs = new List<string>(e.Args);
            }
        }
    }
}
