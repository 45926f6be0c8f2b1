/*
 * Builds the clients' auto service pack on the server without applying a pack. It reads the patch
 * version from the ServicePack folder's PATCHCONFIG.INI and the database's current rm_version,
 * then hands both to AutoServicePack.Upload. Each step, and any error with its trace, goes to the
 * ServicePackLog; an error ends the run without being rethrown.
 */
using System;
using CalleriaSoft.Common;
using GarreDor.Common;
using Calleria.Tools.Common;

namespace Calleria.ServicePack
{
    /// <summary>
    /// The buildsp mode: the server builds its clients' auto service pack from its ServicePack
    /// folder (AutoServicePack.Upload: the folder without its server-only scripts, zipped into
    /// auto_service_pack_files).
    /// </summary>
    public static class BuildSP
    {
        public static void Apply()
        {
            string AppPath = new RegistryClass().Read("InstallPath");
            PatchLog _PatchLog = new PatchLog(AppPath + @"\ServicePackLog", null);

            try
            {
                GlobalVariables.ReadINI();

                _PatchLog.write("Started Build Auto Service Pack", false);

                IniParser parser = new IniParser(AppPath + @"\ServicePack\PATCHCONFIG.INI");
                decimal PatchVersion = Converted.convertStringToDecimal(parser.GetSetting("AppSettings", "Version"));
                // A version that converts to 0 stops the build before any upload.
                if (PatchVersion.Equals(0m))
                {
                    throw new Exception("Patch Version Not Found In " + AppPath + @"\ServicePack\PATCHCONFIG.INI");
                }

                object objValue = SQLCMD.executeScalar("select rm_version from registration_master", GlobalVariables.SqlConnectionString, 500);
                // With no registration_master row, the current version is taken as 0.
                decimal CurrentVersion = Converted.convertStringToDecimal((objValue == null) ? "0" : objValue.ToString());

                AutoServicePack.Upload(_PatchLog, AppPath, CurrentVersion, PatchVersion, null, null);

                _PatchLog.write("Completed Build Auto Service Pack " + PatchVersion, true);
            }
            catch (Exception ex)
            {
                _PatchLog.write("Not Completed Build Auto Service Pack. Due To Error " + ExceptionTrace.Trace(ex), true);
            }
        }
    }
}
