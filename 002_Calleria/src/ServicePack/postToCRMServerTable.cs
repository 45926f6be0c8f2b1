/*
 * Reports the outcome of a service pack run through CRMServerRequest and records a copy in the
 * local post_to_crm_server table. recordInsert first reads the registration record to learn
 * whether the install is a demo, in which case it does nothing more. Otherwise it zips the
 * ServicePackLog folder and builds a description of the machine and result. It serializes that
 * description to JSON and posts it when InternetCommon.IsInternetAvailable is true. It then
 * inserts a row with the JSON, the zip bytes and a status letter. Errors are gathered into one
 * string and written to a log file in ServicePackLog.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Calleria.Tools.Common;
using System.Data;
using System.Data.SqlClient;
using Calleria.Activation;
using CalleriaSoft.Common;
using GarreDor.Common;
using System.IO;

namespace Calleria.ServicePack
{
    public static class postToCRMServerTable
    {
        public static void recordInsert(string ApplicationPath, decimal currentVersion, decimal patchVersion, string CustomerId, bool servicePackStatus)
        {
            // Stays false unless the decrypted registration says otherwise, so a missing row or
            // any failure reading or decoding it lets the report go ahead.
            Boolean demoTool = false;
            try
            {
                GlobalVariables.ReadINI();
                SqlConnection con = new SqlConnection(ServerPatch.getDatabaseConnection(false, "VSTSP"));
                con.Open();

                SqlCommand Cmd1 = new SqlCommand("select rm_data from registration_master", con);
                Cmd1.CommandTimeout = 0;
                Cmd1.CommandType = CommandType.Text;
                object regData = Cmd1.ExecuteScalar();
                Cmd1.Dispose();
                con.Close();
                con.Dispose();

                if (regData != null)
                {
                    if (regData.ToString().Length > 0)
                    {
                        // The stored rm_data is decrypted, then parsed as JSON into the activation
                        // response that carries the DemoTool flag.
                        regData = CryptoEngineForLicense.Decrypt(regData.ToString());
                        objActivationResponce RegObj = CRMDataContract.json_To_objActivationResponce(regData.ToString());
                        demoTool = RegObj.DemoTool;
                    }
                }
            }
            catch
            {

            }

            if (!demoTool)
            {
                string error = "";

                string selectedFilePath = ApplicationPath + @"\ServicePackLog";
                string BackupPath = ApplicationPath + @"\Zip";
                string backupFileName = ApplicationPath + @"\ServicePackLog.zip";
                try
                {
                    try
                    {
                        // Removes the previous archive so an old zip is not sent; if deletion
                        // fails the error is noted and the old archive can still be read below.
                        if (File.Exists(backupFileName))
                        {
                            File.Delete(backupFileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        error = "Zip File Delete Error Is " + ExceptionTrace.Trace(ex) + Environment.NewLine;
                    }

                    if (Directory.Exists(selectedFilePath))
                    {
                        DirectoryInfo objDirectoryInfo = new DirectoryInfo(selectedFilePath);
                        // A missing or empty log folder produces no new archive.
                        if (objDirectoryInfo.GetFiles().Length > 0)
                        {
                            try
                            {
                                sevenZip.zip(BackupPath, backupFileName, selectedFilePath, "*.*", false);
                            }
                            catch (Exception ex)
                            {
                                error += "Log File Compressed Error Is " + ExceptionTrace.Trace(ex) + Environment.NewLine;
                            }
                        }
                    }

                    // Stays null when no zip exists; the row is then inserted with no files.
                    byte[] sp_files = null;

                    if (File.Exists(backupFileName))
                    {
                        FileStream fs = new FileStream(backupFileName, FileMode.Open, FileAccess.Read);
                        BinaryReader br = new BinaryReader(fs);

                        sp_files = br.ReadBytes((int)fs.Length);

                        br.Close();
                        fs.Close();
                    }

                    // Example: client PC01 after a successful run gives "PC01 Is Client Service
                    // Pack Success. Applied Date " followed by the current time; any collected
                    // errors follow on a new line.
                    string remarks = Environment.MachineName + " Is Server";

                    if (!GlobalVariables.IsServer)
                    {
                        remarks = Environment.MachineName + " Is Client";
                    }
                    if (servicePackStatus)
                    {
                        remarks = remarks + " Service Pack Success.";
                    }
                    else
                    {
                        remarks = remarks + " Service Pack Failed.";
                    }
                    remarks = remarks + " Applied Date " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss tt");

                    if (error.Length > 0)
                    {
                        remarks = remarks + Environment.NewLine + error;
                    }

                    objCRM_RFCRData objRCFRData = new objCRM_RFCRData();
                    objRCFRData.PostId = 0;
                    // Convert.ToInt64 throws on a non-numeric CustomerId; the catch below records
                    // it and no row is inserted.
                    objRCFRData.CustomerId = Convert.ToInt64(CustomerId);
                    objRCFRData.FromVersion = currentVersion.ToString();
                    objRCFRData.ToVersion = patchVersion.ToString();
                    objRCFRData.Category = "Service Pack";
                    objRCFRData.PostingCategoryStatus = servicePackStatus;
                    objRCFRData.Server = GlobalVariables.IsServer;
                    objRCFRData.Description = remarks;
                    objRCFRData.RefrenceData = null;
                    objRCFRData.Error = false;
                    objRCFRData.Message = "";

                    string sendToServerData = CRMDataContract.objCRM_RFCRData_To_JSON(objRCFRData);

                    // Assumed failed until the server answers; with no internet or an empty reply
                    // it stays true.
                    Boolean postToCRMError = true;

                    if (InternetCommon.IsInternetAvailable())
                    {
                        String RequestReturn = CRMServerRequest.crmRFCRData(sendToServerData, true);

                        if (RequestReturn.Length > 0)
                        {
                            objCRM_RFCRData objResponceData = CRMDataContract.json_To_objCRM_RFCRData(RequestReturn);
                            postToCRMError = objResponceData.Error;
                            Int64 PostId = objResponceData.PostId;
                        }
                    }
                        // The local row is inserted whether or not the post succeeded.
                        SqlConnection con = new SqlConnection(ServerPatch.getDatabaseConnection(false, "VSTSP"));
                        con.Open();

                        SqlCommand Cmd1 = new SqlCommand("insert into post_to_crm_server (ptcs_satus, ptcs_files, ptcs_data) values(@ptcs_satus, @ptcs_files, @ptcs_data)", con);
                        Cmd1.CommandTimeout = 0;
                        Cmd1.CommandType = CommandType.Text;

                        // Status is P when the post failed or was not attempted, and C when the
                        // server reported no error.
                        if (postToCRMError)
                        {
                            Cmd1.Parameters.Add("@ptcs_satus", SqlDbType.VarChar, 5).Value = "P";
                        }
                        else
                        {
                            Cmd1.Parameters.Add("@ptcs_satus", SqlDbType.VarChar, 5).Value = "C";
                        }
                        // A null file array is stored as DBNull with size 0.
                        Cmd1.Parameters.Add("@ptcs_files", SqlDbType.VarBinary, sp_files == null ? 0 : sp_files.Length).Value = (object)sp_files ?? DBNull.Value;
                        Cmd1.Parameters.Add("@ptcs_data", SqlDbType.VarChar, sendToServerData.Length).Value = sendToServerData;

                        Cmd1.ExecuteNonQuery();
                        Cmd1.Dispose();
                        con.Close();
                        con.Dispose();                  

                }
                catch (Exception ex)
                {
                    // Appends to any earlier zip errors instead of replacing them.
                    error += "Error :: " + ExceptionTrace.Trace(ex);
                }
                try
                {
                    if (error.Length > 0)
                    {
                        // WriteAllText replaces the previous log on each run; the file lands in
                        // the ServicePackLog folder, the same folder zipped above.
                        File.WriteAllText(selectedFilePath + @"\AutoServicePackUpload.log", error);
                    }
                }
                catch
                {

                }
            }
        }
    }
}
