/*
 * Sends one HTTP request and returns its body as text. RequestGet builds the query string and
 * picks the method from whether there is data, and RequestPost always posts. Both go through
 * request, which sets the JSON or XML content type, adds any headers, writes the body of a POST
 * and reads the reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Calleria.Tools.Common
{
    /// <summary>HTTP requests of the third-party API sync; each returns the reply body.</summary>
    public static class WebRequestProcess
    {
        public enum contentType
        {
            Json,
            XML
        }

        /// <summary>
        /// Requests url?arguments. A GET cannot carry a body, so a request with data is sent as a
        /// POST of that data.
        /// </summary>
        public static string RequestGet(contentType type, string url, string arguments, string data, List<Tuple<string, string>> headers)
        {
            // Uses "&" when the url already has a query: "x?a=1" with arguments "b=2" gives
            // "x?a=1&b=2".
            string targetUrl = url + (String.IsNullOrEmpty(arguments) ? "" : (url.Contains("?") ? "&" : "?") + arguments);
            return request(String.IsNullOrEmpty(data) ? "GET" : "POST", type, targetUrl, data, headers);
        }

        public static string RequestPost(contentType type, string url, string data, List<Tuple<string, string>> headers)
        {
            // A null body is posted as an empty one, Content-Length 0.
            return request("POST", type, url, data ?? "", headers);
        }

        private static string request(string method, contentType type, string url, string data, List<Tuple<string, string>> headers)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Method = method;
            webRequest.ContentType = type == contentType.Json ? "application/json" : "application/xml";
            // Asks for the reply in the same format as the request body.
            webRequest.Accept = webRequest.ContentType;
            if (headers != null)
            {
                foreach (Tuple<string, string> header in headers)
                {
                    // The indexer replaces an earlier value of the same header name rather than
                    // adding a second one.
                    webRequest.Headers[header.Item1] = header.Item2;
                }
            }
            if (method.Equals("POST"))
            {
                // ContentLength is the UTF-8 byte count, not the character count: "é" is one
                // character but two bytes.
                byte[] body = Encoding.UTF8.GetBytes(data);
                webRequest.ContentLength = body.Length;
                using (Stream stream = webRequest.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            // An error status throws a WebException from GetResponse, so the caller gets an
            // exception instead of a body.
            using (WebResponse response = webRequest.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
