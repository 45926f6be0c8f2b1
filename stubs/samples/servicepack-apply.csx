// The ServicePack apply process from just behind its licence check (README, ServicePack): what
// ServicePack.apply() runs once the checks have passed, on the install folder the registry names
// (stubs/samples/servicepack-try.sh lays one out): patchProcess.start with the ServicePack
// folder, ServicePack.suc on success, and the result posted to post_to_crm_server.
// Run: csharp -r:System.Data -r:System.Windows.Forms -r:<install>/Bin/Calleria.Common.dll -r:<install>/Bin/Calleria.ServicePack.exe stubs/samples/servicepack-apply.csx
using System.Data;
using System.IO;
using CalleriaSoft.Common;
using GarreDor.Common;
using Calleria.Tools.Common;
using Calleria.ServicePack;

string AppPath = new RegistryClass().Read("InstallPath");
GlobalVariables.mServerArgumentInstallationPath = AppPath;
GlobalVariables.ReadINI();
PatchLog log = new PatchLog(AppPath + @"\ServicePackLog", null);
string config = AppPath + @"\ServicePack\PATCHCONFIG.INI";
decimal patchVersion = Converted.convertStringToDecimal(new IniParser(config).GetSetting("AppSettings", "Version"));
decimal currentVersion = Converted.convertStringToDecimal(SQLCMD.executeScalar("select rm_version from registration_master", GlobalVariables.SqlConnectionString, 500).ToString());
long freeSpace = new DriveInfo(Path.GetPathRoot(AppPath)).TotalFreeSpace / 1024;
DataTable dtFileCopy = new DataTable();
DataColumn oldColumn = dtFileCopy.Columns.Add("Old", typeof(string));
DataColumn newColumn = dtFileCopy.Columns.Add("New", typeof(string));
bool validation;
bool applied = patchProcess.start(log, AppPath, AppPath + @"\ServicePack", currentVersion, patchVersion, true, false, false, null, config, 0, freeSpace, null, false, false, out validation, false, ref dtFileCopy);
if (applied && !validation)
    ServicePackStatusFile.createServiceStatusFile(AppPath);
postToCRMServerTable.recordInsert(AppPath, currentVersion, patchVersion, "1", applied && !validation);
print("applied: " + applied + ", ServicePack.suc: " + File.Exists(AppPath + @"\ServicePackLog\ServicePack.suc"));
