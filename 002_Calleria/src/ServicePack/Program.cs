/*
 * Dispatches on the first command-line argument to one of several service pack modes: most open
 * the ServicePack form with a run type, while Installation and buildsp call static helpers
 * directly. The modes that need a value, mServer and downloadsp, match only when a third argument
 * is present. Without it, and for any unknown or differently cased word, a message box reports an
 * invalid argument. With no arguments Main returns without doing anything.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace Calleria.ServicePack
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

            // Element 0 is the executable path, so arg[1] is the mode word and arg[2] its value.
            String[] arg = Environment.GetCommandLineArgs();

            if (arg.Length > 1)
            {
                if (arg[1].ToString().Equals("mServer") && arg.Length > 2)
                {
                    try
                    {
                        // Example: an argument of only spaces fails Directory.Exists and the
                        // message reads "mServer Path Is  Empty."; a nonexistent folder is echoed
                        // instead. Either way the form is never started.
                        if (!Directory.Exists(arg[2].ToString()))
                        {
                            throw new Exception("mServer Path Is " + (arg[2].ToString().Trim().Length.Equals(0) ? " Empty" : arg[2].ToString()) + ".");
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Service Pack Abounted Error ::  " + ex.Message, aboutCalleria.messageBoxCompanyName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    Application.Run(new ServicePack(ServicePack.runType.mserver, false, arg[2].ToString()));
                    return;
                }
                else if (arg[1].ToString().Equals("Installation"))
                {
                    Installation.URLFileDownload();
                    return;
                }
                else if (arg[1].ToString().Equals("buildsp"))
                {
                    BuildSP.Apply();
                    return;
                }
                else if (arg[1].ToString().Equals("silentsp"))
                {
                    Application.Run(new ServicePack(ServicePack.runType.silentsp, false, ""));
                    return;
                }
                else if (arg[1].ToString().Equals("innosp"))
                {
                    Application.Run(new ServicePack(ServicePack.runType.innosp, false, ""));
                    return;
                }
                else if (arg[1].ToString().Equals("autosp"))
                {
                    Application.Run(new ServicePack(ServicePack.runType.autosp, false, ""));
                    return;
                }
                else if (arg[1].ToString().Equals("downloadsp") && arg.Length > 2)
                {
                    // Convert.ToBoolean accepts only true or false in any case; other text throws,
                    // and nothing here catches it.
                    bool startPatchService = Convert.ToBoolean(arg[2].ToString());
                    Application.Run(new ServicePack(ServicePack.runType.downloadsp, startPatchService, ""));
                    return;
                }
                else
                {
                    MessageBox.Show("Invalid Argument Value", aboutCalleria.messageBoxCompanyName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }
    }
}
