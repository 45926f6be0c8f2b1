using System;
using System.Windows.Forms;
using GarreDor.Common;
using Calleria.Shortcut;
using ObsaRen;

namespace Calleria.BackupNotify
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // ar[0] is the executable path, so one passed argument gives a length of 2.
            string[] ar = System.Environment.GetCommandLineArgs();

            GlobalVariables.ReadINI();
            if (ar.Length.Equals(2))
            {
                // "key~pass~folder", sent by the Shortcut's TakeManualBackup: the keys are
                // validated first, then the backup is taken into the folder. The folder is the
                // rest of the argument, so it may hold a '~' itself.
                string[] args = ar[1].Split(new char[] { '~' }, 3);
                ServerURLKeys.Validate(args[0], args[1]);
                manualBackup mb = new manualBackup(args[2], true, "");
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new BackupNotify());
            }
        }
    }
}
