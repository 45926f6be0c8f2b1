/*
 * Runs a TCP server on port 6272 that accepts one uploaded file at a time and saves it to disk. A
 * timer polls the listener every second. Each accepted connection sends a fixed 1024-byte text
 * header, which requestProcess parses into a request type, a destination and a file name. For
 * "filetransfer" requests, every byte that follows the header, up to the client closing the
 * stream, becomes the file's content. The file goes into a backup folder or a receive folder under
 * the installation path, and only if the resolved path stays inside that folder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Timers;
using System.IO;
using System.Management;
using System.Data;
using System.Windows.Forms;

using Calleria.Tools.Common;

namespace melteLor
{
    public class TCPConnect
    {
        /// <summary>
        /// Replaced with a new requestProcess for every accepted connection.
        /// </summary>
        requestProcess pv_RequestSetting;

        Log pv_Log = new Log();
        common pv_Common = new common();

        databaseConSetting pv_dcs;
        currentRequestBackupData pv_crb;

        TcpListener server;
        BackupDatabaseSetting pv_bds;

        /// <summary>
        /// Cleared by tcpServerStop; while false, ticks accept nothing.
        /// </summary>
        public bool RunThread = false;
        System.Timers.Timer timer_listener = null;

        /// <summary>
        /// Set when the constructor fails, so callers can check whether the listener started.
        /// </summary>
        public bool errorTCPConnect = false;

        public TCPConnect(databaseConSetting arg_dcs, currentRequestBackupData arg_crbd, BackupDatabaseSetting arg_bds)
        {
            try
            {
                errorTCPConnect = false;

                pv_dcs = arg_dcs;
                pv_crb = arg_crbd;
                pv_bds = arg_bds;

                //server
                server = new TcpListener(IPAddress.Any, 6272);
                // Linger of 10 seconds on the listening socket.
                server.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 10));
                server.Start();
                // The timer is enabled last, so the first tick finds the listener already started.
                RunThread = true;

                timer_listener = new System.Timers.Timer();
                timer_listener.Interval = 1000;
                timer_listener.Elapsed += new System.Timers.ElapsedEventHandler(timer_listener_Tick);
                timer_listener.Enabled = true;
            }
            catch (Exception err)
            {
                // On failure the timer may never be created, so no polling happens.
                errorTCPConnect = true;
                pv_Log.WriteErrorLog(err);
            }
        }

        public void tcpServerStop()
        {
            try
            {
                // The timer is not stopped, so later ticks still run and log but accept nothing.
                RunThread = false;

                server.Stop();
            }
            catch (Exception err)
            {
                pv_Log.WriteErrorLog(err);
            }
        }

        private void timer_listener_Tick(object sender, ElapsedEventArgs e)
        {
            // Stopping the timer for the whole handler keeps ticks from overlapping while a slow
            // transfer is in progress.
            timer_listener.Stop();

            try
            {
                tcplistening();
            }
            catch (Exception err)
            {
                pv_Log.WriteErrorLog(err);
            }

            timer_listener.Start();
        }

        /// <summary>
        /// Handles at most one connection per call; Pending() makes it return at once when no
        /// client is waiting.
        /// </summary>
        public void tcplistening()
        {
            byte[] bytes = null;
            string data = null;

            try
            {
                // Logged on every tick, whether or not a client connects.
                pv_Log.WriteLoglocal("Server Connect :: " + DateTime.Now.ToString());

                bytes = null;
                data = null;

                if (RunThread)
                {
                    if (server.Pending())
                    {
                        TcpClient client = server.AcceptTcpClient();

                        data = null;
                        bytes = null;
                        bytes = new byte[1024];

                        NetworkStream stream = client.GetStream();

                        // The header fills the whole 1024-byte buffer and may arrive in several reads.
                        int headerRead = 0, readNow;
                        // Stops after exactly 1024 bytes or when the client closes early. Any
                        // unfilled tail stays zero and is still decoded below.
                        while (headerRead < bytes.Length && (readNow = stream.Read(bytes, headerRead, bytes.Length - headerRead)) > 0)
                        {
                            headerRead += readNow;
                        }
                        data = System.Text.Encoding.ASCII.GetString(bytes);

                        string requestType = "";
                        string requestDescription = "";
                        string requestOriginFrom = "";
                        string requestFileDestination = "";
                        string requestCustomerName = "";

                        // The header text is parsed elsewhere; only the five out values steer what
                        // follows.
                        pv_RequestSetting = new requestProcess(pv_dcs, pv_crb, pv_bds, data,
                                                            out requestType, out requestOriginFrom, out requestFileDestination, out requestDescription, out requestCustomerName);

                        try
                        {
                            // Other request types get no further handling here and the client is
                            // just closed.
                            if (requestType.Equals("filetransfer"))
                            {
                                // An empty description means there is no file name, so nothing is
                                // read or written.
                                if (!requestDescription.Equals(""))
                                {
                                    // This is the same stream the header was read from, so reading
                                    // continues right after byte 1024.
                                    using (NetworkStream nstream = client.GetStream())
                                    {
                                        string systemname = "";
                                        string baseFolder = "";
                                        // "yes" selects the backup location configured for the
                                        // current system name. Without such a row it falls back to
                                        // installationPath plus "backup". Any other value uses the
                                        // TransferFileRecived folder.
                                        if (requestCustomerName.Equals("yes"))
                                        {
                                            DataView pv_dv = pv_dcs.getDatabaseBackupSetting(false);
                                            pv_dv.RowFilter = "Bs_system='" + pv_Common.getCurrentSystemName() + "'";

                                            if (pv_dv.Count > 0)
                                            {
                                                systemname = pv_dv[0]["Bs_backup_location"].ToString();
                                            }
                                            else
                                            {
                                                systemname = pv_dcs.installationPath + "\\backup\\";
                                            }

                                            baseFolder = systemname;

                                            if (!requestFileDestination.Equals(""))
                                            {
                                                // The destination becomes a subfolder of the chosen
                                                // base, and the containment check below covers it.
                                                systemname = systemname + "\\" + requestFileDestination;
                                            }
                                        }
                                        else
                                        {
                                            systemname = pv_dcs.installationPath + "\\TransferFileRecived\\";
                                            baseFolder = systemname;
                                        }

                                        // Checked on the combined path before any folder is
                                        // created, so a rejected request leaves nothing on disk.
                                        if (!isInsideFolder(baseFolder, systemname + "\\" + requestDescription))
                                        {
                                            throw new UnauthorizedAccessException("Requested file path is outside of the target folder.");
                                        }

                                        if (!Directory.Exists(systemname))
                                        {
                                            Directory.CreateDirectory(systemname);
                                        }

                                        systemname = systemname + "\\" + requestDescription;

                                        if (File.Exists(systemname))
                                        {
                                            File.Delete(systemname);
                                        }

                                        using (Stream file = new FileStream(systemname, FileMode.Create, FileAccess.ReadWrite))
                                        {
                                            byte[] buffer = new byte[1024];

                                            List<byte> receive_datas = new List<byte>();

                                            int readCount;

                                            // Reads until the client shuts down its side, since no
                                            // length is sent. The whole content is buffered in
                                            // memory and then written in one call.
                                            while ((readCount = nstream.Read(buffer, 0, buffer.Length)) != 0)
                                            {
                                                byte[] buf = new byte[readCount];
                                                Array.Copy(buffer, 0, buf, 0, readCount);
                                                receive_datas.AddRange(buf);
                                            }

                                            byte[] received = receive_datas.ToArray();
                                            file.Write(received, 0, received.Length);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            // Errors in the transfer are logged here so the client below is still
                            // closed.
                            pv_Log.WriteErrorLog(err);
                        }

                        client.Close();
                    }
                }
            }
            catch (Exception err)
            {
                pv_Log.WriteErrorLog(err);
            }
        }

        /// <summary>
        /// GetFullPath resolves ".." segments before comparing. For example, base "D:\b" becomes
        /// "D:\b\", and path "D:\b\..\x" resolves to "D:\x". That does not start with "D:\b\", so
        /// the method returns false. The result must also be strictly longer than the base, so the
        /// base folder itself is rejected. The comparison ignores case.
        /// </summary>
        private static bool isInsideFolder(string baseFolder, string path)
        {
            string basePath = Path.GetFullPath(baseFolder + "\\");
            // Adds a separator only when normalisation did not leave one, so the prefix match
            // cannot accept a sibling such as "D:\bb".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath = basePath + Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
