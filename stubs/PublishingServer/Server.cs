// Stand-in for the publishing server that RestService and DownloadManager call, bound to
// 127.0.0.1 only. It answers the called actions from real data: the publications are the .mb
// packages and .pdf files of its catalogue folder, the folders its subfolders, the subscriptions
// the lines of subscriptions.txt in it. Sign-in is a plain stand-in that keeps, in memory, the
// accounts registered through it; billing is a stand-in that always answers unpaid.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;

namespace PublishingServer
{
    public class Server : IDisposable
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private readonly string _Catalogue;
        private readonly string _ClientId;
        private readonly string _ClientSecret;
        private readonly HttpListener _Listener = new HttpListener();
        private readonly ConcurrentDictionary<string, bool> _Tokens = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, string> _Accounts = new ConcurrentDictionary<string, string>();

        /// <summary>Every registerDevice, registerDownload and testNotify call, with its form.</summary>
        public ConcurrentQueue<(string Action, NameValueCollection Form)> Recorded { get; } = new ConcurrentQueue<(string, NameValueCollection)>();

        /// <summary>Every request received, as "METHOD path".</summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public Server(string catalogue, string clientId, string clientSecret)
        {
            _Catalogue = Path.GetFullPath(catalogue);
            _ClientId = clientId;
            _ClientSecret = clientSecret;
        }

        public void Start(int port)
        {
            _Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _Listener.Start();
            Task.Run(Loop);
        }

        public void Dispose()
        {
            _Listener.Close();
        }

        private async Task Loop()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _Listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int status = 200;
            object reply;
            try
            {
                string path = context.Request.Url.AbsolutePath.Trim('/');
                Requests.Enqueue(context.Request.HttpMethod + " /" + path);
                NameValueCollection form;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                }
                string[] parts = path.Split('/');
                if (path == "oauth/token")
                {
                    reply = Token(form, ref status);
                }
                else if (parts.Length == 4 && parts[0] == "api" && parts[1] == "client")
                {
                    string auth = context.Request.Headers["Authorization"] ?? "";
                    if (!auth.StartsWith("Bearer ") || !_Tokens.ContainsKey(auth.Substring(7)))
                    {
                        status = 401;
                        reply = new { success = false, error = "unauthorized" };
                    }
                    else
                    {
                        reply = Action(parts[3], form, ref status);
                    }
                }
                else
                {
                    status = 404;
                    reply = new { success = false, error = "not_found" };
                }
            }
            catch (Exception ex)
            {
                status = 500;
                reply = new { success = false, error = ex.Message };
            }
            byte[] body = JsonSerializer.SerializeToUtf8Bytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }

        private object Token(NameValueCollection form, ref int status)
        {
            if (form["grant_type"] != "client_credentials" || form["client_id"] != _ClientId || form["client_secret"] != _ClientSecret)
            {
                status = 401;
                return new { error = "invalid_client" };
            }
            string token = Guid.NewGuid().ToString("N");
            _Tokens[token] = true;
            return new { access_token = token, token_type = "Bearer" };
        }

        private object Action(string action, NameValueCollection form, ref int status)
        {
            switch (action)
            {
                case "publications":
                    return Publications(form);
                case "singlePublication":
                    return SinglePublication(form);
                case "register":
                    return Result(_Accounts.TryAdd(form["email"] ?? "", form["password"] ?? ""), "user_exists");
                case "login":
                    string password;
                    return Result(_Accounts.TryGetValue(form["username"] ?? "", out password) && password == form["password"], "login_failed");
                case "passwordReset":
                    return Result(_Accounts.ContainsKey(form["email"] ?? ""), "user_not_found");
                case "deleteAccount":
                    return Result(_Accounts.TryRemove(form["email"] ?? "", out password), "user_not_found");
                case "registerDevice":
                case "registerDownload":
                case "testNotify":
                    Recorded.Enqueue((action, form));
                    return Result(true, "");
                case "validatePurchase":
                case "validateAutorenew":
                    return Result(false, "unpaid");
                default:
                    status = 404;
                    return Result(false, "unknown_action");
            }
        }

        private static object Result(bool success, string error)
        {
            return success ? new { success = true } : (object)new { success = false, error };
        }

        private object Publications(NameValueCollection form)
        {
            string folder = Path.GetFullPath(Path.Combine(_Catalogue, form["folder"] ?? ""));
            if (!(folder + "/").StartsWith(_Catalogue + "/", StringComparison.Ordinal) || !Directory.Exists(folder))
            {
                return Result(false, "folder_not_found");
            }
            IEnumerable<Dictionary<string, object>> documents = Documents(folder, SearchOption.TopDirectoryOnly);
            string search = form["search"] ?? "";
            if (search != "")
            {
                documents = documents.Where(d => ((string)d["title"]).Contains(search, StringComparison.OrdinalIgnoreCase));
            }
            if (form["uid"] != null)
            {
                var uids = JsonSerializer.Deserialize<List<string>>(form["uid"]);
                documents = documents.Where(d => uids.Contains((string)d["pub_id"]));
            }
            var folders = Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal)
                .Select(d => new { id = Relative(d), name = Path.GetFileName(d), path = Relative(d) });
            string subscriptionsFile = Path.Combine(_Catalogue, "subscriptions.txt");
            var subscriptions = (File.Exists(subscriptionsFile) ? File.ReadAllLines(subscriptionsFile) : new string[0])
                .Where(l => l.Trim() != "").Select(l => new { iap_bundle = l.Trim() });
            return new { success = true, data = new { documents = documents.ToList(), folders, subscriptions } };
        }

        private object SinglePublication(NameValueCollection form)
        {
            var newest = Documents(_Catalogue, SearchOption.AllDirectories).OrderByDescending(d => (string)d["publish_date"], StringComparer.Ordinal).FirstOrDefault();
            DateTime since;
            bool hasDate = DateTime.TryParse(form["updateDate"] ?? "", CultureInfo.InvariantCulture, DateTimeStyles.None, out since);
            if (newest == null || (hasDate && DateTime.Parse((string)newest["publish_date"], CultureInfo.InvariantCulture) <= since))
            {
                return new { success = true, data = new { } };
            }
            return new { success = true, data = new { document = newest } };
        }

        private string Relative(string path)
        {
            return Path.GetRelativePath(_Catalogue, path).Replace('\\', '/');
        }

        /// <summary>
        /// The .mb packages and .pdf files in the folder, with the fields that the client reads.
        /// </summary>
        private IEnumerable<Dictionary<string, object>> Documents(string folder, SearchOption option)
        {
            foreach (string file in Directory.GetFiles(folder, "*", option).OrderBy(f => f, StringComparer.Ordinal))
            {
                string type = Path.GetExtension(file).TrimStart('.').ToLowerInvariant();
                if (type != "mb" && type != "pdf")
                {
                    continue;
                }
                var info = new FileInfo(file);
                DateTime date = info.LastWriteTime;
                var doc = new Dictionary<string, object>
                {
                    ["id"] = Relative(file),
                    ["pub_id"] = Path.GetFileNameWithoutExtension(file),
                    ["title"] = Path.GetFileNameWithoutExtension(file),
                    ["author"] = "",
                    ["expire_date"] = "",
                    ["file_name"] = info.Name,
                    ["file_path"] = Relative(file),
                    ["file_type"] = type,
                    ["file_size"] = info.Length,
                };
                if (type == "mb")
                {
                    XElement index = PackageIndex(file);
                    if (index == null)
                    {
                        continue;
                    }
                    doc["pub_id"] = (string)index.Attribute("idPubblicazione") ?? "";
                    doc["title"] = (string)index.Element("titolo") ?? "";
                    doc["author"] = (string)index.Attribute("autore") ?? "";
                    DateTime.TryParse((string)index.Attribute("dataPubblicazione"), CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
                    string c1 = (string)index.Attribute("c1"), c2 = (string)index.Attribute("c2"), c3 = (string)index.Attribute("c3");
                    if (!string.IsNullOrEmpty(c1) && !string.IsNullOrEmpty(c2) && !string.IsNullOrEmpty(c3))
                    {
                        int year = c3[0] - 64 + 2010, month = c2[0] - 64;
                        doc["expire_date"] = new DateTime(year, month, Math.Min(c1[0] - 64, DateTime.DaysInMonth(year, month))).ToString(DateFormat, CultureInfo.InvariantCulture);
                    }
                }
                doc["publish_date"] = date.ToString(DateFormat, CultureInfo.InvariantCulture);
                doc["iap_bundle"] = doc["pub_id"];
                doc["iap_purchased"] = false;
                doc["iap_purchase_date"] = "";
                yield return doc;
            }
        }

        /// <summary>
        /// The root element of the package's index.xml: the one at the zip's root, else the one
        /// nearest to it.
        /// </summary>
        private static XElement PackageIndex(string file)
        {
            using var zip = ZipFile.OpenRead(file);
            var entry = zip.Entries.Where(e => e.Name == "index.xml" && !e.FullName.Contains("__MACOSX"))
                .OrderBy(e => e.FullName.Count(c => c == '/')).FirstOrDefault();
            if (entry == null)
            {
                return null;
            }
            using var stream = entry.Open();
            XElement root = XDocument.Load(stream).Root;
            return root.Name == "mb_pubblicazione" || root.Name == "mb_documento" ? root : null;
        }
    }
}
