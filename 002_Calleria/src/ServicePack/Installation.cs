using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using CalleriaSoft.Common;
using GarreDor.Common;
using Calleria.Tools.Common;

namespace Calleria.ServicePack
{
    /// <summary>
    /// The Installation mode: a client takes the service pack its server keeps in
    /// auto_service_pack_files (stored there by AutoServicePack.Upload) into its autopatch folder,
    /// where the autosp mode applies it.
    /// </summary>
    public static class Installation
    {
        /// <summary>
        /// Downloads the stored archive to autopatch.zip in the install folder and unpacks it into
        /// a fresh autopatch folder. Every step and error goes to the ServicePackLog.
        /// </summary>
        public static void URLFileDownload()
        {
            string AppPath = new RegistryClass().Read("InstallPath");
            PatchLog _PatchLog = new PatchLog(AppPath + @"\ServicePackLog", null);

            try
            {
                GlobalVariables.ReadINI();

                _PatchLog.write("Started Auto Service Pack Download", false);

                object aspfVersion = null;
                byte[] aspfFiles = null;
                using (SqlConnection con = new SqlConnection(ServerPatch.getDatabaseConnection(false, "VSTSP")))
                {
                    con.Open();
                    SqlCommand cmd = new SqlCommand("select aspf_version, aspf_files from auto_service_pack_files", con);
                    cmd.CommandTimeout = 0;
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            aspfVersion = reader["aspf_version"];
                            aspfFiles = (byte[])reader["aspf_files"];
                        }
                    }
                }

                if (aspfFiles == null)
                {
                    _PatchLog.write("Auto Service Pack Not Available In Server.", true);
                    return;
                }

                string zipFile = AppPath + @"\autopatch.zip";
                string autoPatchPath = AppPath + @"\autopatch";

                File.WriteAllBytes(zipFile, aspfFiles);
                _PatchLog.write("Completed Auto Service Pack " + aspfVersion + " Download", true);

                _PatchLog.write("Started Auto Service Pack Extract", false);
                if (Directory.Exists(autoPatchPath))
                {
                    Directory.Delete(autoPatchPath, true);
                }
                ZipFile.ExtractToDirectory(zipFile, autoPatchPath);
                File.Delete(zipFile);
                _PatchLog.write("Completed Auto Service Pack Extract In " + autoPatchPath, true);
            }
            catch (Exception ex)
            {
                _PatchLog.write("Not Completed Auto Service Pack Download. Due To Error " + ExceptionTrace.Trace(ex), true);
            }
        }
    }
}
