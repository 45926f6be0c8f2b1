using System;
using System.IO;
using System.Windows.Forms;

namespace CalleriaSoft.Common
{
    /// <summary>
    /// The service pack log: each step is appended to ServicePackLog.log in the log folder and shown
    /// in the rich text box the form hands in (none for the modes without a form). A step that
    /// starts is written with "....." after it (unless it ends with a dot already); a completed
    /// step is written as it is.
    /// </summary>
    public class PatchLog
    {
        private string _LogFolder;
        private RichTextBox _LogText;

        public PatchLog(string logFolder, RichTextBox logText)
        {
            _LogFolder = logFolder;
            _LogText = logText;

            if (!Directory.Exists(_LogFolder))
            {
                Directory.CreateDirectory(_LogFolder);
            }
        }

        private string logFile
        {
            get { return _LogFolder + @"\ServicePackLog.log"; }
        }

        public void write(string message, bool completed)
        {
            string line = (completed || message.EndsWith(".")) ? message : message + ".....";

            try
            {
                File.AppendAllText(logFile, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + line + Environment.NewLine);
            }
            catch
            {
            }

            if (_LogText != null)
            {
                _LogText.AppendText(line + Environment.NewLine);
                // The patch runs on the form's thread, so the log is painted as each step is written.
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Keeps this run's log under the given name (for example "ServicePackLog5.2"); an older log
        /// of that name is replaced, and the next write starts a new ServicePackLog.log.
        /// </summary>
        public void reNameServicePackLog(string logName)
        {
            string newFile = _LogFolder + @"\" + logName + ".log";
            try
            {
                if (!File.Exists(logFile))
                {
                    return;
                }
                if (File.Exists(newFile))
                {
                    File.Delete(newFile);
                }
                File.Move(logFile, newFile);
            }
            catch
            {
            }
        }
    }
}
