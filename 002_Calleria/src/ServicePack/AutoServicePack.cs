/*
 * Packages the local ServicePack folder as a zip and stores it, with its version, as the single
 * row of auto_service_pack_files, unless that row already holds the requested patch version.
 * Upload saves its arguments in static fields and reads the stored version. It then removes two
 * folders and two executables from ServicePack and compresses what remains with sevenZip.zip.
 * Finally it truncates the table and inserts the archive bytes. Each stage is logged through the
 * supplied PatchLog, and a failure ends the run with a logged error.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Calleria.Tools.Common;
using System.Data;
using System.Data.SqlClient;
using Calleria.Activation;
using CalleriaSoft.Common;
using System.IO;

namespace Calleria.ServicePack
{
    public static class AutoServicePack
    {
        /// <summary>
        /// Set at the start of each Upload call; being static, they keep the values of the latest
        /// call.
        /// </summary>
        private static string _ApplicationPath = "";
        private static decimal _currentVersion = 0;
        private static decimal _patchVersion = 0;
        private static RichTextBox _logText;
        private static IniParser _parser;
        private static ProgressBar _ProgressBar;

        private static PatchLog _PatchLog;

        /// <summary>
        /// PatchLogObj must not be null, since every outcome, including the outer catch, writes to
        /// it.
        /// </summary>
        public static void Upload(PatchLog PatchLogObj ,string ApplicationPath, decimal currentVersion, decimal patchVersion, RichTextBox logText, ProgressBar progressBar)
        {
            try
            {
                _PatchLog = PatchLogObj;
                _ApplicationPath = ApplicationPath;
                _currentVersion = currentVersion;
                _patchVersion = patchVersion;
                _logText = logText;
                _ProgressBar = progressBar;

                _PatchLog.write("Started Auto Patch Service Pack Uploading....", false);

                SqlConnection con = new SqlConnection(ServerPatch.getDatabaseConnection(false, "VSTSP"));
                con.Open();

                SqlCommand Cmd1 = new SqlCommand("select aspf_version from auto_service_pack_files", con);
                Cmd1.CommandTimeout = 0;
                Cmd1.CommandType = CommandType.Text;
                // ExecuteScalar returns the first column of the first row, or null for an empty
                // table; null leaves dbSPVersion at 0 below.
                object em_code = Cmd1.ExecuteScalar();
                Cmd1.Dispose();
                con.Close();
                con.Dispose();

                Decimal dbSPVersion = 0;

                if (em_code != null)
                {
                    dbSPVersion = Converted.convertStringToDecimal(em_code.ToString());
                }

                // Example: stored 5.2 and patchVersion 5.2 are equal, so nothing is deleted or
                // uploaded; stored 5.1 or an empty table carries on.
                if (dbSPVersion.Equals(_patchVersion))
                {
                    _PatchLog.write("Auto Patch Service Pack Already Uploaded.", true);
                    return;
                }
                string selectedFilePath = _ApplicationPath + @"\Zip";
                // For ApplicationPath C:\App and patchVersion 5.2 this is C:\App\5.2ASP.zip.
                string BackupPath = _ApplicationPath + @"\" + _patchVersion + "ASP.zip";

                _PatchLog.write("Started Delete Process Excluded Files For Client", false);

                _PatchLog.write("Started Script Folder Delete", false);
                // Each removal has its own try with an empty catch, so a missing or locked item is
                // skipped and the later steps still run; its Completed line is logged either way.
                try
                {
                    Directory.Delete(_ApplicationPath + @"\ServicePack\Scripts", true);
                }
                catch
                {

                }
                _PatchLog.write("Completed Script Folder Deleted", true);

                _PatchLog.write("Started wosscript Folder Delete", false);
                try
                {
                    Directory.Delete(_ApplicationPath + @"\ServicePack\wosscript", true);
                }
                catch
                {

                }
                _PatchLog.write("Completed wosscript Folder Deleted", true);

                _PatchLog.write("Started WOServicePack File Delete", false);
                try
                {
                    File.Delete(_ApplicationPath + @"\ServicePack\WOServicePack.exe");
                }
                catch
                {

                }
                _PatchLog.write("Completed WOServicePack File Deleted", true);

                _PatchLog.write("Started WRServicePack File Delete", false);
                try
                {
                    File.Delete(_ApplicationPath + @"\ServicePack\WRServicePack.exe");
                }
                catch
                {

                }
                _PatchLog.write("Completed WRServicePack File Deleted", true);

                _PatchLog.write("Completed Delete Process Excluded Files For Client", true);

                _PatchLog.write("Started Service Pack Files Compressing.....", false);
                try
                {
                    // Same argument order as the log zip in recordInsert: the \Zip path, the
                    // output archive, the folder to compress and a file mask. A failure here
                    // returns before the table is touched.
                    sevenZip.zip(selectedFilePath, BackupPath, _ApplicationPath + @"\ServicePack", "*.*", true);
                }
                catch (Exception ex)
                {
                    _PatchLog.write("Not Completed Auto Patch Service Pack Upload. Due To Error " + ExceptionTrace.Trace(ex), true);
                    return;
                }

                _PatchLog.write("Checking Service Pack Compressed File", false);
                // Without the archive the read below would throw, so this gives a specific message
                // and stops first.
                if (!File.Exists(BackupPath))
                {
                    _PatchLog.write("Not Completed Auto Patch Service Pack Upload. Due To Service Pack Compressed File Not Found In " + _ApplicationPath, true);
                    return;
                }
                _PatchLog.write("Completed Service Pack Compressed File Checking.", true);
                
                _PatchLog.write("Started Service Pack File Uploading Process", false);

                FileStream fs = new FileStream(BackupPath, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);

                byte[] sp_files;

                sp_files = br.ReadBytes((int)fs.Length);

                br.Close();
                fs.Close();

                con = new SqlConnection(ServerPatch.getDatabaseConnection(false, "VSTSP"));
                con.Open();

                // Truncating first, on the same connection, leaves only the new row, which is the
                // one the version check at the top reads on the next call.
                Cmd1 = new SqlCommand("truncate table auto_service_pack_files", con);
                Cmd1.CommandTimeout = 0;
                Cmd1.ExecuteNonQuery();
                Cmd1.Dispose();

                Cmd1 = new SqlCommand("insert into auto_service_pack_files(aspf_version, aspf_files) values(@aspf_version, @aspf_files)", con);
                Cmd1.CommandTimeout = 0;

                Cmd1.Parameters.Add("@aspf_version", SqlDbType.Float, 50).Value = _patchVersion;
                Cmd1.Parameters.Add("@aspf_files", SqlDbType.VarBinary, sp_files.Length).Value = sp_files;

                Cmd1.ExecuteNonQuery();
                con.Close();
                con.Dispose();

                Cmd1.Dispose();

                _PatchLog.write("Process Completed", true);

                // Reached only after a successful insert, so any earlier failure leaves the
                // archive on disk.
                if (File.Exists(BackupPath))
                {
                    _PatchLog.write("Service Pack Compressed File Deleting.....", false);
                    File.Delete(BackupPath);
                    _PatchLog.write("Service Pack Compressed File Deleted", true);
                }

                _PatchLog.write("Completed Auto Patch Service Pack Uploaded.", true);
            }
            catch (Exception ex)
            {
                // Logs failures of any step not handled above, such as connection, file or SQL
                // errors.
                _PatchLog.write("Not Completed Auto Patch Service Pack Upload. Due To Error " + ExceptionTrace.Trace(ex), true);
            }
        }
    }
}
