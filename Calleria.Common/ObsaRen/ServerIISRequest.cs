using System;
using System.Net;
using System.ServiceModel;
using System.Threading;
using Calleria.Activation;
using Calleria.Tools.Common;
using GarreDor.Common;

namespace ObsaRen
{
    /// <summary>
    /// Client of the server's web service (the ObsaRen site). Its addresses come from the
    /// [ServerIIS] section of Config.ini, one key per ServerIISURLType; every call carries the
    /// ServerURLKeys pair the service validates, and a reply with Error set is thrown as its
    /// Message.
    /// </summary>
    public class ServerIISRequest
    {
        public string getServerIISUrl(ServerIISURLType urlType)
        {
            GlobalVariables.ReadINI();
            string url = new IniFile(GlobalVariables.installpath + "\\Config.ini").Read(urlType.ToString(), "ServerIIS").Trim();
            if (url.Length.Equals(0))
            {
                throw new Exception("Server IIS " + urlType.ToString() + " URL is not set in Config.ini.");
            }
            return url.EndsWith("/") ? url : url + "/";
        }

        /// <summary>
        /// One call on a new channel, closed after the reply (Mono allows two open connections
        /// per host, so a channel left open would hold up the next calls).
        /// </summary>
        private R call<T, R>(string svcFileName, Func<T, R> operation)
        {
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MaxReceivedMessageSize = int.MaxValue;
            // A backup runs inside the call, so the reply may take long.
            binding.SendTimeout = TimeSpan.FromHours(1);
            binding.ReceiveTimeout = TimeSpan.FromHours(1);
            ChannelFactory<T> factory = new ChannelFactory<T>(binding, new EndpointAddress(getServerIISUrl(ServerIISURLType.service) + svcFileName));
            T channel = factory.CreateChannel();
            // Called from a form's timer, Mono's HTTP continuations would be posted to the UI thread
            // this call blocks: they run on the thread pool instead.
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                R reply = operation(channel);
                ((IClientChannel)channel).Close();
                factory.Close();
                return reply;
            }
            catch
            {
                ((IClientChannel)channel).Abort();
                factory.Abort();
                throw;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        private objTakeBackup newRequest()
        {
            GlobalVariables.ReadINI();
            return new objTakeBackup() { EntryKey = ServerURLKeys.Keys.Item1, PassKey = ServerURLKeys.Keys.Item2, SystemName = new common().getCurrentSystemName(), IsServer = GlobalVariables.IsServer };
        }

        /// <summary>
        /// True when the service answers its description page; n is the wait in seconds (0: the
        /// default wait). Throws with the reason when it does not answer.
        /// </summary>
        public bool CheckServerIIS(int n)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(getServerIISUrl(ServerIISURLType.service) + "TakeBackup.svc?wsdl");
            if (n > 0)
            {
                request.Timeout = n * 1000;
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                return response.StatusCode == HttpStatusCode.OK;
            }
        }

        public objTakeBackup TakeBackup()
        {
            objTakeBackup reply = call<ITakeBackup, objTakeBackup>("TakeBackup.svc", c => c.TakeBackup(newRequest()));
            if (reply.Error)
            {
                throw new Exception(reply.Message);
            }
            return reply;
        }

        public objRetrieveBackupData RetrieveBackupDataById(int backupId)
        {
            objTakeBackup keys = newRequest();
            objRetrieveBackupData reply = call<IRetrieveBackupDataById, objRetrieveBackupData>("RetrieveBackupDataById.svc", c => c.RetrieveBackupDataById(
                new objRetrieveBackupData() { EntryKey = keys.EntryKey, PassKey = keys.PassKey, SystemName = keys.SystemName, BackupId = backupId }));
            if (reply.Error)
            {
                throw new Exception(reply.Message);
            }
            return reply;
        }

        public objDeleteBackupData DeleteBackupById(int backupId)
        {
            objTakeBackup keys = newRequest();
            objDeleteBackupData reply = call<IDeleteBackupById, objDeleteBackupData>("DeleteBackupById.svc", c => c.DeleteBackupById(
                new objDeleteBackupData() { EntryKey = keys.EntryKey, PassKey = keys.PassKey, SystemName = keys.SystemName, BackupId = backupId }));
            if (reply.Error)
            {
                throw new Exception(reply.Message);
            }
            return reply;
        }

        /// <summary>
        /// "" asks for the backup to download; the downloaded file's BackupFileNameWithPath
        /// confirms it, and the server then removes it. The reply's Error is left to the caller.
        /// </summary>
        public objBackupFileAction RequestBackupFileAction(string backupFileNameWithPath)
        {
            objTakeBackup keys = newRequest();
            objBackupFileAction request = new objBackupFileAction()
            {
                EntryKey = keys.EntryKey,
                PassKey = keys.PassKey,
                SystemName = keys.SystemName,
                SystemUniqueID = NewVersionSystemID.get(),
                BackupFileNameWithPath = backupFileNameWithPath
            };
            return call<IServerIIS, objBackupFileAction>("ServerIIS.svc", c => c.BackupFileAction(request));
        }

        /// <summary>
        /// The reminder text to show, or "" when none is due.
        /// </summary>
        public string RequestManualBackupRemainder()
        {
            objTakeBackup reply = call<IServerIIS, objTakeBackup>("ServerIIS.svc", c => c.ManualBackupRemainder(newRequest()));
            if (reply.Error)
            {
                throw new Exception(reply.Message);
            }
            return reply.Message ?? "";
        }

        /// <summary>
        /// Asks the server to update the licence; throws when it could not, so the caller falls
        /// back to the local update.
        /// </summary>
        public void LicenseUpdate()
        {
            objTakeBackup reply = call<IServerIIS, objTakeBackup>("ServerIIS.svc", c => c.LicenseUpdate(newRequest()));
            if (reply.Error)
            {
                throw new Exception(reply.Message);
            }
        }
    }
}
