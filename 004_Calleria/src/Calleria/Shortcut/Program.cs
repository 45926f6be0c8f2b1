/*
 * Shows the shortcut window after loading settings, but only when those settings do not mark this
 * machine as the server application. With exactly one command-line argument, the argument's keys
 * are validated and a Shartcut form runs without any instance check. With no arguments or several,
 * a Shartcut form runs only when ApplicationMultiInstance.isRunning returns false.
 */
using System;
using System.Windows.Forms;
using Calleria.Tools.Common;
using GarreDor.Common;
using ObsaRen;

namespace Calleria.Shortcut
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            string[] ar = System.Environment.GetCommandLineArgs();

            GlobalVariables.ReadINI();
            if (!GlobalVariables.mServerApplication)
            {
                // GetCommandLineArgs puts the executable path at index 0, so a length of 2 means
                // exactly one user argument.
                if (ar.Length.Equals(2))
                {
                    // The argument must contain at least one '~'; the first two parts go to
                    // ServerURLKeys.Validate.
                    string[] args = ar[1].Split('~');
                    ServerURLKeys.Validate(args[0], args[1]);
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new Shartcut());
                }
                else
                {
                    if (!ApplicationMultiInstance.isRunning())
                    {
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);
                        Application.Run(new Shartcut());
                    }
                }
            }
        }
    }
}
