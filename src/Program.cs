/*
 * Starts the Windows Forms application. It makes the process DPI-aware where that is supported,
 * reads an optional start tab and flags from the command line, then runs a SelectTestForm on the
 * chosen tab, in production mode when "-prodtab" was given.
 */
using System;
using System.Windows.Forms;

namespace GALTAVEX
{
    static class Program
    {
        /// <summary>
        /// Win32 call that tells Windows the process handles DPI scaling itself, so its windows are
        /// not bitmap-stretched on high-DPI screens.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // SetProcessDPIAware exists only from Windows Vista (major version 6) on, so calling
            // it on older systems, or off Windows, would fail.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6)
                SetProcessDPIAware();
            
            int tabIndex = 0;
            bool startWithTest = false;
            // The first argument picks the start tab: "-tab" gives 1, "-prodtab" gives 2 and turns
            // production on, "-service" gives 3, and anything else keeps 0. The raw arguments are
            // stored in ProgramParams.
            if (args.Length > 0)
            {
                ProgramParams.arg0 = args[0];
                if (args.Length > 1)
                {
                    ProgramParams.arg1 = args[1];
                }
                if (args[0] == "-tab")
                {
                    tabIndex = 1;
                }
                else if (args[0] == "-prodtab")
                {
                    tabIndex = 2;
                    Global.setProductionEnabled(true);
                }
                else if (args[0] == "-service")
                {
                    tabIndex = 3;
                }
                if (args.Length > 1) if (args[1] == "-test") startWithTest = true;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Production is switched on during argument parsing, so this check must come after it.
            if (Global.isProductionEnabled())
                Application.Run(new SelectTestForm(tabIndex, true));
            else
                Application.Run(new SelectTestForm(tabIndex));
        }
    }
}
