/*
 * Sends data to a TCP endpoint and reads no reply. One method writes an ASCII message and closes
 * the connection. The other writes a fixed-size ASCII header and then a file's raw bytes on the
 * same connection.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Data;
using System.IO;

using Calleria.Tools.Common;

namespace melteLor
{
    public class TCPRequest
    {
        common pv_Common = new common();

        /// <summary>
        /// Connects, then writes the message's ASCII bytes with no length prefix or terminator. The
        /// receiver sees only the raw bytes, and any non-ASCII character is sent as '?'.
        /// </summary>
        public void requestToServer(string requestIP, int requestPORT, string requestMessage)
        {
            TcpClient client = new TcpClient();

            try
            {
                client.Connect(requestIP, requestPORT);

                if (client.Connected)
                {
                    NetworkStream stream = client.GetStream();

                    ASCIIEncoding asen = new ASCIIEncoding();
                    byte[] sdata = asen.GetBytes(requestMessage);
                    stream.Write(sdata, 0, sdata.Length);
                    stream.Flush();

                    client.Close();
                }
            }
            catch (Exception err)
            {
                // Any connect or write failure goes back to the caller.
                throw err;
            }
        }

        public void fileTransfer(IPAddress requestIP, int requestPORT, string requestMessage, string sendFileName)
        {
            try
            {
                using (TcpClient client = new TcpClient(requestIP.ToString(), requestPORT))
                {
                    using (NetworkStream stream = client.GetStream())
                    {
                        NetworkStream nstream = client.GetStream();

                        ASCIIEncoding asen = new ASCIIEncoding();
                        // Padding with NUL characters to 1024 makes the header a fixed 1024 bytes,
                        // so the receiver can find the file data at that offset. For example,
                        // "SEND a.txt" (10 chars) gets 1014 NULs. A message longer than 1024 chars
                        // is not cut, so its header would be longer.
                        byte[] sdata = asen.GetBytes(requestMessage.PadRight(1024, '\0'));
                        nstream.Write(sdata, 0, sdata.Length);
                        nstream.Flush();

                        // The whole file is read into memory and follows the header. No file
                        // length is sent, so the receiver can only find the end when the
                        // connection closes.
                        byte[] bytestoTransmit = File.ReadAllBytes(sendFileName);
                        stream.Write(bytestoTransmit, 0, bytestoTransmit.Length);
                        stream.Flush();
                    }
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }
    }
}
