/*
 * Asks a central server to back up this machine, and restarts a stopped Windows service on a named
 * server. backupRequest returns early on a web-host install. Otherwise it checks the
 * backup_exclude_system table for this machine's name. Only when the name is absent does it build
 * a request string and hand it to requestToServer, which resolves the server name from INI
 * settings and sends the request over TCP. Errors are logged through pv_log rather than thrown,
 * and backupRequest and requestToServer report them as false.
 */
using System;
using System.Net;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.ServiceProcess;
using System.Data.SqlClient;
using System.Data;
using Calleria.Tools.Common;


namespace telmeTo
{
    public class ServerRequest
    {
        Calleria.Tools.Common.common pv_Common = new Calleria.Tools.Common.common();
        melteLor.TCPRequest pv_TCPRequest = new melteLor.TCPRequest();

        databaseConSetting pv_databaseConSetting = new databaseConSetting();
        Calleria.Tools.Common.Log pv_log = new Calleria.Tools.Common.Log();

        /// <summary>
        /// Built by backupRequest and read by requestToServer, so it must be set before
        /// requestToServer runs; null until then.
        /// </summary>
        string pv_requestData = null;
        Calleria.Tools.Common.common.popupType pv_notifyPopupType;
        string pv_notifyTitle = null;
        string notifyMessage = null;
        string pv_currentSystemName = null;

        public bool backupRequest()
        {
            try
            {
                // A setting of "1" marks a web-host install, for which nothing is requested and
                // true is returned; if read returns null, Equals throws and the outer catch
                // returns false.
                string str = Calleria.Tools.Common.SetupConfigIni.read("WebHostServer", "InstallSettings");
                if (!str.Equals("1"))
                {
                    bool result = true;
                    pv_currentSystemName = pv_Common.getCurrentSystemName();
                    try
                    {
                        databaseConSetting det = new databaseConSetting();
                        // The machine name is embedded with single quotes doubled, and any
                        // returned row means the machine is excluded. If the query fails, the
                        // error is only logged and result stays true, so the request is still
                        // sent.
                        DataTable dt = Calleria.Tools.Common.SQLDT.dataTable("select bes_system_name from backup_exclude_system with(nolock) where bes_system_name='" + (pv_currentSystemName ?? "").Replace("'", "''") + "'", Calleria.Tools.Common.SQLConnection.getServerConnection(500), 5000);
                        if (dt.Rows.Count > 0)
                        {
                            result = false;
                        }
                    }
                    catch (Exception exx)
                    {
                        pv_log.WriteServerRequestLog(exx);
                    }
                    if (result)
                    {
                        pv_requestData = "request:backup,system:" + pv_currentSystemName;
                        pv_notifyPopupType = common.popupType._information;
                        pv_notifyTitle = "Backup request";
                        notifyMessage = "Backup request to server";
                        // Settings are stored before the request goes out; if this throws, the
                        // outer catch returns false and nothing is sent.
                        pv_databaseConSetting.insertDatabaseSetting();
                        if (this.requestToServer())
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // An excluded machine still counts as success; the log entry records why
                        // no request was made.
                        pv_log.WriteServerRequestLog(new Exception(pv_currentSystemName + " configured for excluded."));
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            catch(Exception ex)
            {
                pv_log.WriteServerRequestLog(ex);
                return false;
            }
        }

        private bool requestToServer()
        {
            try
            {
                GarreDor.Common.GlobalVariables.ReadINI();
                string serverIPAdd = GarreDor.Common.GlobalVariables.ServerName;
                // Blank, "localhost", "local" and "." all mean this machine, matched in any case
                // with surrounding spaces ignored; any other value is passed on untrimmed.
                if (serverIPAdd.Trim().ToLower().Equals("localhost"))
                {
                    serverIPAdd = System.Environment.MachineName;
                }
                else if (serverIPAdd.Trim().ToLower().Equals("local"))
                {
                    serverIPAdd = System.Environment.MachineName;
                }
                else if (serverIPAdd.Trim().ToLower().Equals("."))
                {
                    serverIPAdd = System.Environment.MachineName;
                }
                else if (serverIPAdd.Trim().ToLower().Equals(""))
                {
                    serverIPAdd = System.Environment.MachineName;
                }
                // Sends to port 6272; true only means this call returned without throwing.
                pv_TCPRequest.requestToServer(serverIPAdd, 6272, pv_requestData);
                return true;
            }
            catch(Exception ex)
            {
                pv_log.WriteServerRequestLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns true on every path, including when the service cannot be reached or started, so
        /// the result carries no status.
        /// </summary>
        public bool checkServerSystemServiceStatus(string serviceName,string serverIPName)
        {
            try
            {
                System.Net.IPAddress serverIPAdd = null;
                if (serverIPName.Trim().ToLower().Equals("localhost"))
                {
                    serverIPName = System.Environment.MachineName;
                }
                else if (serverIPName.Trim().ToLower().Equals("local"))
                {
                    serverIPName = System.Environment.MachineName;
                }
                else if (serverIPName.Trim().ToLower().Equals("."))
                {
                    serverIPName = System.Environment.MachineName;
                }
                else if (serverIPName.Trim().ToLower().Equals(""))
                {
                    serverIPName = System.Environment.MachineName;
                }
                // If the name is not a valid IP address, the error is ignored and the name is used
                // as given; a valid address is turned into a host name through reverse DNS.
                try
                {
                    serverIPAdd = this.pv_Common.checkValidIPAddress(serverIPName);
                } catch {}
                string serverName = null;
                if (serverIPAdd != null)
                {
                    System.Net.IPHostEntry host = System.Net.Dns.GetHostEntry(serverIPAdd.ToString());
                    serverName = host.HostName.ToString();
                }
                else
                {
                    serverName = serverIPName;
                }
                System.ServiceProcess.ServiceController ctl = new System.ServiceProcess.ServiceController(serviceName, serverName);
                // Only a Stopped service is started. Start is not awaited, so the log line means
                // the start was issued, not that it finished.
                if (ctl.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                {
                    ctl.Start();
                    pv_log.WriteLoglocal("Server System " + serverName + " Service Started");
                }
            }
            catch
            {
            }
            return true;
        }
    }
}
