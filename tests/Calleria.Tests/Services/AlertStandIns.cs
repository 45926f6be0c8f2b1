// Small local stand-ins for the outside hosts sendSMS_Mail talks to: an SMS gateway (an HTTP
// endpoint answering every GET with a fixed reply) and an SMTP sink (accepts one session per
// mail and keeps the DATA it received). Both listen on 127.0.0.1 on a free port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Calleria.Tests.Services
{
    /// <summary>
    /// Answers every HTTP request with the fixed reply and records the query part of each request
    /// target; it serves one connection at a time on a background thread.
    /// </summary>
    public sealed class SmsGatewayStandIn : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which is read back from LocalEndpoint once
        /// Start has bound it.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Requests = new List<string>();
        public readonly string Url;

        public SmsGatewayStandIn(string reply)
        {
            listener.Start();
            // Url ends in "?", so callers append their query parameters directly, e.g. Url +
            // "to=1&text=hi".
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/sms?";
            new Thread(() =>
            {
                while (true)
                {
                    // Any exception ends the loop and the thread, including the one
                    // AcceptTcpClient throws once Dispose has stopped the listener.
                    try
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        {
                            NetworkStream stream = client.GetStream();
                            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                            // "GET /sms?to=..&text=.. HTTP/1.1": the query is kept.
                            string target = reader.ReadLine().Split(' ')[1];
                            // The query is kept from the '?' on, so "/sms?to=1&text=hi" is stored
                            // as "?to=1&text=hi".
                            lock (Requests) Requests.Add(target.Substring(target.IndexOf('?')));
                            // The request headers are skipped up to the blank line that ends them
                            // before the response is sent.
                            while (reader.ReadLine() != "") { }
                            byte[] body = Encoding.UTF8.GetBytes(reply);
                            // Content-Length together with Connection: close tells the client
                            // where the body ends.
                            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(head, 0, head.Length);
                            stream.Write(body, 0, body.Length);
                        }
                    }
                    catch (Exception) { return; }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            // Stopping the listener makes the pending accept throw, which ends the background
            // thread.
            listener.Stop();
        }
    }

    /// <summary>
    /// Speaks just enough SMTP for a client to hand over each mail, and keeps every DATA body it
    /// receives.
    /// </summary>
    public sealed class SmtpSink : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Mails = new List<string>();
        public readonly int Port;

        public SmtpSink()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        {
                            Session(client.GetStream());
                        }
                    }
                    catch (Exception) { return; }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The 220 greeting goes first because the client waits for it; after that, every command
        /// except DATA and QUIT is answered with "250 ok".
        /// </summary>
        private void Session(NetworkStream stream)
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
            writer.WriteLine("220 sink");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Only the first four characters are compared, case-insensitively, so "ehlo host"
                // becomes "EHLO" and gets 250.
                string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                if (verb == "DATA")
                {
                    writer.WriteLine("354 go on");
                    StringBuilder mail = new StringBuilder();
                    // The body is read up to the lone "." line; any other line is kept exactly as
                    // received.
                    while ((line = reader.ReadLine()) != null && line != ".")
                    {
                        mail.AppendLine(line);
                    }
                    // Mails is locked because the test thread reads it while this thread adds to
                    // it.
                    lock (Mails) Mails.Add(mail.ToString());
                    writer.WriteLine("250 queued");
                }
                else if (verb == "QUIT")
                {
                    writer.WriteLine("221 bye");
                    return;
                }
                else
                {
                    writer.WriteLine("250 ok");
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
