using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Calleria.Tests.Web
{
    // A browser-like client for the WebForms site: keeps the cookies (the session), reads the form
    // fields of the last page and posts them back as a browser would for a button or postback link.
    public class WebForm
    {
        readonly string root;
        readonly Dictionary<string, string> cookies = new Dictionary<string, string>();
        public string Html = "";
        public string Url = "";
        public string ContentType = "";

        public WebForm(string root) { this.root = root; }

        public string Get(string page) { return Send(root + page, null); }

        // Follows redirects itself and keeps cookies as a browser does (values may hold commas and
        // quotes, as the order cart's JSON does).
        string Send(string url, string body)
        {
            for (int hop = 0; hop < 10; hop++)
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.AllowAutoRedirect = false;
                req.Timeout = 60000;
                if (cookies.Count > 0) req.Headers["Cookie"] = string.Join("; ", cookies.Select(c => c.Key + "=" + c.Value));
                if (body != null)
                {
                    req.Method = "POST";
                    req.ContentType = "application/x-www-form-urlencoded";
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    using (var s = req.GetRequestStream()) s.Write(data, 0, data.Length);
                }
                HttpWebResponse resp;
                try { resp = (HttpWebResponse)req.GetResponse(); }
                catch (WebException e) when (e.Response != null) { resp = (HttpWebResponse)e.Response; }
                using (resp)
                using (var r = new StreamReader(resp.GetResponseStream()))
                {
                    foreach (string set in Regex.Split(resp.Headers["Set-Cookie"] ?? "", ",(?=\\s*[A-Za-z0-9_.\\-]+=)"))
                    {
                        string pair = set.Split(';')[0];
                        int eq = pair.IndexOf('=');
                        if (eq > 0) cookies[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1);
                    }
                    Url = url;
                    Html = r.ReadToEnd();
                    ContentType = resp.ContentType;
                    string location = resp.Headers["Location"];
                    if ((int)resp.StatusCode / 100 != 3 || location == null) return Html;
                    url = new Uri(new Uri(url), location).ToString();
                    body = null;
                }
            }
            throw new InvalidOperationException("too many redirects");
        }

        // The form's current values: hidden and text inputs, ticked check boxes, selected options.
        public Dictionary<string, string> Fields()
        {
            var f = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(Html, "<input[^>]*>"))
            {
                string type = Attr(m.Value, "type") ?? "text", name = Attr(m.Value, "name");
                if (name == null || type == "submit" || type == "button" || type == "image") continue;
                if ((type == "checkbox" || type == "radio") && !m.Value.Contains("checked")) continue;
                f[name] = Attr(m.Value, "value") ?? (type == "checkbox" ? "on" : "");
            }
            foreach (Match m in Regex.Matches(Html, "<select[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                var opt = Regex.Match(m.Groups[2].Value, "<option[^>]*selected[^>]*>");
                if (!opt.Success) opt = Regex.Match(m.Groups[2].Value, "<option[^>]*>");
                if (opt.Success) f[HttpUtility.HtmlDecode(m.Groups[1].Value)] = Attr(opt.Value, "value") ?? "";
            }
            return f;
        }

        static string Attr(string tag, string name)
        {
            var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        // The full name of the control whose name ends with the given part, e.g. "gvUserInfo$ctl02$chkRowUser".
        public string Name(string end)
        {
            var m = Regex.Match(Html, "name=\"([^\"]*" + Regex.Escape(end) + ")\"");
            Assert(m.Success, "no control " + end);
            return m.Groups[1].Value;
        }

        // Posts the form: clicks the submit button, or raises the postback of a link/auto-postback
        // control (target), after applying the changes (null value unticks a check box).
        public string Post(string button = null, string target = null, Dictionary<string, string> changes = null, string argument = "")
        {
            var f = Fields();
            foreach (var c in changes ?? new Dictionary<string, string>())
                if (c.Value == null) f.Remove(c.Key); else f[c.Key] = c.Value;
            if (button != null) f[button] = "x";
            f["__EVENTTARGET"] = target ?? "";
            f["__EVENTARGUMENT"] = argument;
            string body = string.Join("&", f.Select(p => HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value)));
            string action = Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value;
            return Send(new Uri(new Uri(Url), HttpUtility.HtmlDecode(action)).ToString(), body);
        }

        // The postback target of the link whose target ends with the given part.
        public string LinkTarget(string end)
        {
            var m = Regex.Match(Html, "__doPostBack\\(&#39;([^&]*" + Regex.Escape(end) + ")&#39;");
            Assert(m.Success, "no link " + end);
            return m.Groups[1].Value;
        }

        static void Assert(bool ok, string message) { if (!ok) throw new InvalidOperationException(message); }
    }
}
