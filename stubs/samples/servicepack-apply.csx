// The ServicePack apply from just behind its licence checks (README, ServicePack), on the install
// folder the registry names (stubs/samples/servicepack-try.sh lays one out), through the form's own
// members (private ones by reflection). No licence check is passed or skipped: the try begins where
// they end. What ServicePatch_Shown has read when its registration check is done (the paths,
// versions, customer id, database size, free space) is read the same way; then the maintenance lock
// as ServicePatch_Shown takes it (the one line it runs after that check), a second start of a client
// of this server (<install>\client) that must stop on the lock, and the steps apply() runs after
// ASALicenseValidate: DatabaseHealthCheck, DatabaseConsistencyCheck, setCompatibilityLevel, the SQL
// login steps (as on a server that is not a web host; checkSQlServiceRunning is left out: Mono has
// no ServiceController), patchProcess.start, on failure the restore of the files, the result posted
// to post_to_crm_server, and on success ServicePack.suc, the lock released, runProductExe
// (<install>\Bin\CalleriaSoft.exe, a stand-in) and the form closed.
// Run (under Xvfb: the form is made):
// xvfb-run -a csharp -r:System.Data -r:System.Windows.Forms -r:<install>/Bin/Calleria.Common.dll -r:<install>/Bin/Calleria.ServicePack.exe stubs/samples/servicepack-apply.csx
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CalleriaSoft.Common;
using GarreDor.Common;
using Calleria.Tools.Common;
using Calleria.Activation;
using Calleria.ServicePack;

string AppPath = new RegistryClass().Read("InstallPath");
// The libraries of <install>\Bin at their own versions (the binding redirects of the program's .exe.config).
AppDomain.CurrentDomain.AssemblyResolve += (s, e) => File.Exists(AppPath + "/Bin/" + new AssemblyName(e.Name).Name + ".dll") ? Assembly.LoadFrom(AppPath + "/Bin/" + new AssemblyName(e.Name).Name + ".dll") : null;
ServicePack form = new ServicePack(ServicePack.runType.silentsp, false, "");
BindingFlags any = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
Func<string, object> get = name => typeof(ServicePack).GetField(name, any).GetValue(form);
Action<string, object> set = (name, value) => typeof(ServicePack).GetField(name, any).SetValue(form, value);
Func<string, object> call = name => typeof(ServicePack).GetMethod(name, any).Invoke(form, null);
Action<string> run = name => call(name);

// Read as ServicePatch_Shown reads them.
GlobalVariables.mServerArgumentInstallationPath = AppPath;
PatchLog log = new PatchLog(AppPath + "\\ServicePackLog", (RichTextBox)get("txt_ScriptLog"));
ServicePackStatusFile.DeleteServiceStatusFile(AppPath);
GlobalVariables.ReadINI();
string servicePackPath = Path.Combine(AppPath, "ServicePack");
string config = servicePackPath + @"\PATCHCONFIG.INI";
decimal currentVersion = Converted.convertStringToDecimal(SQLCMD.executeScalar("select rm_version from registration_master", GlobalVariables.SqlConnectionString, 500).ToString());
string customerId = currentVersion > 3001 ? SQLCMD.executeScalar("select rm_customerid from registration_master", GlobalVariables.SqlConnectionString, 500).ToString() : "0";
// (here ServicePatch_Shown checks the registration: the try begins behind it)
long dbSize = Converted.convertStringToLong(SQLCMD.executeScalar("SELECT  sum(size*8) Size FROM sys.master_files WHERE DB_NAME(database_id) = '" + (GlobalVariables.SqlDatabaseName ?? "").Replace("'", "''") + "'", GlobalVariables.SqlConnectionString, 500).ToString());
decimal patchVersion = Converted.convertStringToDecimal(new IniParser(config).GetSetting("AppSettings", "Version"));
set("AppPath", AppPath); set("_PatchLog", log); set("servicePackPath", servicePackPath); set("patchConfigFileWithPath", config);
set("CurrentVersion", currentVersion); set("CustomerId", customerId == "" ? "0" : customerId); set("DBSize", dbSize); set("PatchVersion", patchVersion);
run("CalculateSize");
long freeSpace = (long)get("FreeSpace");
DataTable dtFileCopy = new DataTable();
DataColumn oldColumn = dtFileCopy.Columns.Add("Old", typeof(string));
DataColumn newColumn = dtFileCopy.Columns.Add("New", typeof(string));

// The maintenance lock, as ServicePatch_Shown takes it.
set("lockSQLCon", SQLDB.LockDB(GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlPort, GlobalVariables.SqlUserId, GlobalVariables.SqlPassword, "DBMaintainOpen" + Environment.MachineName));
print("lock held: checkDBLock returns \"" + SQLDB.checkDBLock(GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlPort, GlobalVariables.SqlUserId, GlobalVariables.SqlPassword, "DBMaintainOpen") + "\"");
string clientLog = AppPath + "/client/ServicePackLog/ServicePackLog.log";
Process second = Process.Start(new ProcessStartInfo("mono", "\"" + AppPath + "/Bin/Calleria.ServicePack.exe\" mServer \"" + AppPath + "/client\"") { UseShellExecute = false });
for (int i = 0; i < 600 && !(File.Exists(clientLog) && File.ReadAllText(clientLog).Contains("Database Maintenance Going on.")); i++) Thread.Sleep(100);
print("second start (client): " + (File.Exists(clientLog) && File.ReadAllText(clientLog).Contains("Database Maintenance Going on.") ? "stopped at \"Database Maintenance Going on.\"" : "did not stop on the lock"));
if (!second.HasExited) second.Kill();

// apply() after ASALicenseValidate.
bool applied = false, validation = false;
try
{
    if (!(bool)call("DatabaseHealthCheck") || !(bool)call("DatabaseConsistencyCheck"))
        throw new Exception("");
    run("setCompatibilityLevel");
    try { SQLDB.createUser(LicenceSQL.Server, LicenceSQL.Instance, LicenceSQL.UserID, LicenceSQL.Password, "vstcustomer", "vstcust", "CHANGE_ME", "CHANGE_ME"); }
    catch (Exception ex) { log.write(ex.Message, false); }
    try { SQLDB.blockWindowsAuthendication(LicenceSQL.Server, LicenceSQL.Instance, LicenceSQL.UserID, LicenceSQL.Password); }
    catch (Exception ex) { log.write(ex.Message, false); }
    SQLDB.removeSQLRememberedLoginPassword();

    if (patchProcess.start(log, AppPath, servicePackPath, currentVersion, patchVersion, true, false, false, (RichTextBox)get("txt_ScriptLog"), config, dbSize, freeSpace, (ProgressBar)get("progressBar1"), false, false, out validation, false, ref dtFileCopy))
    {
        if (!validation)
        {
            applied = true;
            ServicePackStatusFile.createServiceStatusFile(AppPath);
        }
    }
    else
    {
        validation = false;
        patchProcess.start(log, AppPath, servicePackPath, currentVersion, patchVersion, true, false, false, (RichTextBox)get("txt_ScriptLog"), config, dbSize, freeSpace, (ProgressBar)get("progressBar1"), true, false, out validation, false, ref dtFileCopy);
    }
    if (!validation)
    {
        if (get("CustomerId").Equals("0"))
            log.write("Customer Id zero skipped for Post to CRM.", true);
        else
            postToCRMServerTable.recordInsert(AppPath, currentVersion, patchVersion, (string)get("CustomerId"), applied);
    }
    if (applied)
    {
        SQLDB.unLockDB((System.Data.SqlClient.SqlConnection)get("lockSQLCon"), GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlPort, GlobalVariables.SqlUserId, GlobalVariables.SqlPassword);
        run("runProductExe");
        typeof(ServicePack).GetMethod("butClose_Click", any).Invoke(form, new object[] { null, EventArgs.Empty });
    }
}
catch (Exception ex)
{
    ServicePackStatusFile.DeleteServiceStatusFile(AppPath);
    Exception e = ex is TargetInvocationException ? ex.InnerException : ex;
    if (e.Message.Trim().Length > 0)
        log.write(ExceptionTrace.Trace(e), true);
}
Thread.Sleep(3000);
// (DatabaseConsistencyCheck's DBCC ends the database's other sessions: the pooled ones of this try too)
System.Data.SqlClient.SqlConnection.ClearAllPools();
string productLog = AppPath + "/Log/CalleriaSoft_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
print("applied: " + applied + ", database version: " + SQLCMD.executeScalar("select rm_version from registration_master", GlobalVariables.SqlConnectionString, 500)
    + ", ServicePack.suc: " + File.Exists(AppPath + @"\ServicePackLog\ServicePack.suc")
    + ", product started: " + (File.Exists(productLog) ? File.ReadAllText(productLog).Trim() : "no")
    + ", checkDBLock after: \"" + SQLDB.checkDBLock(GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlPort, GlobalVariables.SqlUserId, GlobalVariables.SqlPassword, "DBMaintainOpen") + "\"");
