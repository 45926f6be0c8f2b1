// Small local stand-ins for the outside hosts sendSMS_Mail talks to: an SMS gateway (an HTTP
// endpoint answering every request with a fixed reply) and an SMTP sink (accepts one session per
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
    public sealed class SmsGatewayStandIn : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly List<string> Requests = new List<string>();
        public readonly string Url;

        public SmsGatewayStandIn(string reply)
        {
            Url = "http://127.0.0.1:" + FreePort() + "/sms?";
            listener.Prefixes.Add(Url.Replace("sms?", ""));
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        lock (Requests) Requests.Add(ctx.Request.Url.Query);
                        byte[] body = Encoding.UTF8.GetBytes(reply);
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        internal static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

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

        private void Session(NetworkStream stream)
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
            writer.WriteLine("220 sink");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                if (verb == "DATA")
                {
                    writer.WriteLine("354 go on");
                    StringBuilder mail = new StringBuilder();
                    while ((line = reader.ReadLine()) != null && line != ".")
                    {
                        mail.AppendLine(line);
                    }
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
