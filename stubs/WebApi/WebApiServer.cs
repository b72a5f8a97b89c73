// Replacement of the app's Web API server, which is not in this repository: an HttpListener that
// serves the live site (/wds_api/) and the test site (/api/wds_api/), each from its own copy of
// data.json, with the OData-like requests that the app sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebApi
{
    public class WebApiServer : IDisposable
    {
        public const string LIVE = "/wds_api/";
        public const string TEST = "/api/wds_api/";

        // The key field of each set, for set('key') and set/key.
        static readonly Dictionary<string, string> keys = new Dictionary<string, string>
        {
            { "users", "logon" }, { "locations", "location1" }, { "WDSKTCITEMs", "barcode" }, { "actdescs", "action" }
        };

        /// <summary>
        /// Filters know only eq with a quoted value, joined by and; OData's other operators, or,
        /// parentheses and unquoted numbers give 400.
        /// </summary>
        static readonly Regex clause = new Regex(@"^\s*(\w+)\s+eq\s+'((?:[^']|'')*)'(?:\s+and\s+(?=\S)|\s*$)");
        static readonly Regex orderby = new Regex(@"^\s*(\w+)(?:\s+(asc|desc))?\s*$");
        static readonly Regex target = new Regex(@"^(\w+)(?:\('((?:[^']|'')*)'\)|/(.+))?$");

        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, JObject> sites = new Dictionary<string, JObject>();

        public string Url { get; }

        public WebApiServer(string _url)
        {
            Url = _url.TrimEnd('/') + "/";
            string data = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json"));
            sites[LIVE] = JObject.Parse(data);
            sites[TEST] = JObject.Parse(data);

            listener.Prefixes.Add(Url);
            listener.Start();
            listener.BeginGetContext(onContext, null);
        }

        /// <summary>
        /// A server on a free loopback port.
        /// </summary>
        public static WebApiServer StartOnFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return new WebApiServer("http://127.0.0.1:" + port + "/");
        }

        /// <summary>
        /// The rows of a set of one site (LIVE or TEST), as they are now.
        /// </summary>
        public JArray Rows(string _site, string _set)
        {
            lock (sites)
            {
                return (JArray)sites[_site][_set].DeepClone();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        void onContext(IAsyncResult _result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(_result);
                listener.BeginGetContext(onContext, null);
            }
            catch (Exception)
            {
                return; // stopped
            }

            int status;
            JToken reply;
            lock (sites)
            {
                status = handle(context.Request, out reply);
            }

            context.Response.StatusCode = status;
            if (reply != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            context.Response.Close();
        }

        int handle(HttpListenerRequest _request, out JToken _reply)
        {
            _reply = null;
            string[] parts = _request.RawUrl.Split(new[] { '?' }, 2);
            string path = parts[0];
            string site = path.StartsWith(TEST) ? TEST : path.StartsWith(LIVE) ? LIVE : null;
            if (site == null)
            {
                return 404;
            }

            Match m = target.Match(Uri.UnescapeDataString(path.Substring(site.Length)));
            JArray rows = m.Success ? sites[site][m.Groups[1].Value] as JArray : null;
            if (rows == null)
            {
                return 404;
            }

            string key = m.Groups[2].Success ? m.Groups[2].Value.Replace("''", "'") : m.Groups[3].Success ? m.Groups[3].Value : null;
            JObject row = null;
            if (key != null)
            {
                string field;
                // A key on a set that is missing from keys gives 404, even when a matching row
                // exists.
                row = keys.TryGetValue(m.Groups[1].Value, out field) ? rows.OfType<JObject>().FirstOrDefault(r => same(r[field], key)) : null;
                if (row == null)
                {
                    return 404;
                }
            }

            switch (_request.HttpMethod)
            {
                case "GET":
                    if (row != null)
                    {
                        _reply = row;
                        return 200;
                    }
                    return query(rows, parts.Length > 1 ? parts[1] : "", out _reply);
                case "POST":
                    if (key != null)
                    {
                        return 405;
                    }
                    _reply = readBody(_request);
                    // The row is stored as sent: no key is generated or checked, so a duplicate
                    // key is accepted, and set('key') then finds the first row with it.
                    rows.Add(_reply);
                    return 201;
                case "PUT":
                    if (row == null)
                    {
                        return 405;
                    }
                    row.Replace(readBody(_request));
                    return 204;
                case "DELETE":
                    if (row == null)
                    {
                        return 405;
                    }
                    row.Remove();
                    _reply = row;
                    return 200;
            }
            return 405;
        }

        static JObject readBody(HttpListenerRequest _request)
        {
            using (var reader = new StreamReader(_request.InputStream, Encoding.UTF8))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// $filter=F eq 'V' [and F eq 'V' ...] and $orderby=F [asc|desc]; 400 for what it cannot read.
        /// </summary>
        static int query(JArray _rows, string _query, out JToken _reply)
        {
            _reply = null;
            IEnumerable<JObject> found = _rows.OfType<JObject>();
            // Only $filter and $orderby are read; $top, $skip, $select and the other OData options
            // are ignored rather than applied.
            foreach (string pair in _query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nv = pair.Split(new[] { '=' }, 2);
                string value = nv.Length > 1 ? Uri.UnescapeDataString(nv[1]) : "";
                if (nv[0] == "$filter")
                {
                    while (value.Trim() != "")
                    {
                        Match m = clause.Match(value);
                        if (!m.Success)
                        {
                            return 400;
                        }
                        string field = m.Groups[1].Value, wanted = m.Groups[2].Value.Replace("''", "'");
                        found = found.Where(r => same(r[field], wanted)).ToList();
                        value = value.Substring(m.Length);
                    }
                }
                else if (nv[0] == "$orderby")
                {
                    Match m = orderby.Match(value);
                    if (!m.Success)
                    {
                        return 400;
                    }
                    string field = m.Groups[1].Value;
                    // One sort field only; a list such as a, b fails the pattern and gives 400.
                    found = m.Groups[2].Value == "desc" ? found.OrderByDescending(r => r[field] as JValue, order) : found.OrderBy(r => r[field] as JValue, order);
                }
            }

            _reply = new JObject { ["value"] = new JArray(found) };
            return 200;
        }

        static readonly Comparer<JValue> order = Comparer<JValue>.Create((a, b) => a == null ? (b == null ? 0 : -1) : b == null ? 1 : a.CompareTo(b));

        /// <summary>
        /// A field equals a filter's or key's text: dates as dates, the rest as text of any case.
        /// </summary>
        static bool same(JToken _field, string _text)
        {
            DateTime date;
            if (_field != null && _field.Type == JTokenType.Date)
            {
                return DateTime.TryParse(_text, out date) && (DateTime)_field == date;
            }
            // Matching ignores case and compares a number by its text, so a field holding 5
            // matches '5'.
            return _field != null && _field.Type != JTokenType.Null && string.Equals((string)_field, _text, StringComparison.OrdinalIgnoreCase);
        }
    }
}
