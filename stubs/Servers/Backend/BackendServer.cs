// Stand-in for the program's backend (BFF). Listens on 127.0.0.1 only and answers from the data files it
// ships (sets, inventories, collections, linked users, links, status): it filters, sorts and pages set
// lists, and issues, checks and refreshes tokens (guest, or signed in from a LEGO ID token that the
// sign-in stand-in's userinfo confirms).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Studio.Stubs.Backend
{
    public class BackendServer : IDisposable
    {
        private class TokenInfo
        {
            public string UserId;
            public DateTime Expires;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, TokenInfo> _tokens = new Dictionary<string, TokenInfo>();
        private readonly TimeSpan _tokenLifetime;
        private readonly JObject _externalLinks;
        private readonly JArray _users;
        private readonly JObject _status;
        private readonly JArray _sets;
        private readonly JObject _inventories;
        private readonly JObject _collections;
        private readonly JObject _items;
        private readonly string _signInUserInfoUrl;
        private readonly int _uploadSizeLimit;
        private readonly string _editModelUrlFormat;
        private readonly byte[] _uploadSecret = RandomNumberGenerator.GetBytes(32);
        private readonly Dictionary<string, byte[]> _storedFiles = new Dictionary<string, byte[]>();
        private readonly List<(string UserId, string Name, byte[] File)> _models = new List<(string, string, byte[])>();
        private readonly int _port;
        private static readonly HttpClient s_httpClient = new HttpClient();

        public BackendServer(int port, string dataDirectory, TimeSpan? tokenLifetime = null, string signInUserInfoUrl = null)
        {
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(dataDirectory, "backend.json")));
            _tokenLifetime = tokenLifetime ?? TimeSpan.FromSeconds((int)settings["tokenLifetimeSeconds"]);
            _signInUserInfoUrl = signInUserInfoUrl ?? (string)settings["signInUserInfoUrl"];
            _uploadSizeLimit = (int)settings["uploadSizeLimit"];
            _editModelUrlFormat = (string)settings["editModelUrlFormat"];
            _port = port;
            _status = JObject.Parse(File.ReadAllText(Path.Combine(dataDirectory, "status.json")));
            PriviNexAvailable = (bool)_status["priviNexAvailable"];
            _sets = JArray.Parse(File.ReadAllText(Path.Combine(dataDirectory, "sets.json")));
            _inventories = JObject.Parse(File.ReadAllText(Path.Combine(dataDirectory, "inventories.json")));
            _collections = JObject.Parse(File.ReadAllText(Path.Combine(dataDirectory, "collections.json")));
            _items = JObject.Parse(File.ReadAllText(Path.Combine(dataDirectory, "items.json")));
            _users = JArray.Parse(File.ReadAllText(Path.Combine(dataDirectory, "users.json")));
            _externalLinks = JObject.Parse(File.ReadAllText(Path.Combine(dataDirectory, "external_links.json")));
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/api/");
        }

        public int RefreshCount { get; private set; }

        /// <summary>
        /// The gallery models uploaded while it runs.
        /// </summary>
        public IReadOnlyList<(string UserId, string Name, byte[] File)> Models => _models;

        /// <summary>
        /// From status.json; false stands for a PriviNex maintenance.
        /// </summary>
        public bool PriviNexAvailable { get; set; }

        public void Start()
        {
            _listener.Start();
            Task.Run(ListenAsync);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task ListenAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }

                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int status;
            object body;
            try
            {
                var route = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath.Substring("/api/".Length).TrimEnd('/');
                if (route == "POST storage/upload")
                {
                    var (storageStatus, storageError) = StoreUpload(context.Request);
                    Respond(context, storageStatus, storageError == null ? null : new { error = storageError }, storageError);
                    return;
                }

                var request = context.Request.HasEntityBody
                    ? JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd())
                    : new JObject();
                (status, body) = route switch
                {
                    "POST auth/token/anonymous" => (200, IssueToken(null)),
                    "POST auth/token/logged-in" => LoggedIn((string)request["accessToken"]),
                    "POST auth/token/refresh" => Refresh((string)request["token"]),
                    _ when !IsAuthorized(context.Request) => (401, new { error = "missing, unknown or expired token" }),
                    "GET status" => (200, new { status = _status["apiStatus"], sunsetDate = _status["sunsetDate"] }),
                    "GET status/third-party-services" => (200, new { priviNexAvailable = PriviNexAvailable }),
                    "GET sets" => (200, Sets(context.Request, null)),
                    "GET sets/collection" => Caller(context.Request) is string userId
                        ? (200, Sets(context.Request, _collections[userId]?.Values<string>().ToList() ?? new List<string>()))
                        : (401, new { error = "sign in to see your collection" }),
                    "GET sets/categories" => (200, new { categories = _sets.Select(x => (string)x["categoryName"]).Distinct().OrderBy(c => c, StringComparer.Ordinal) }),
                    "GET gallery/upload-url" => Caller(context.Request) == null ? (401, new { error = "sign in to upload" }) : (200, UploadForm()),
                    "POST gallery/models" => RegisterModel(Caller(context.Request), (string)request["fileKey"], (string)request["modelName"]),
                    "POST items/meta/batch" => (200, ItemsMeta((JArray)request["items"])),
                    "POST priceguide/batch" => (200, PriceGuide((JArray)request["items"], (string)request["vatType"])),
                    "GET content/external-links" => (200, ExternalLinks(context.Request.QueryString["locale"])),
                    _ => (404, (object)new { error = "no route " + route })
                };
            }
            catch (Exception ex)
            {
                (status, body) = (400, new { error = ex.Message });
            }

            Respond(context, status, body);
        }

        private static void Respond(HttpListenerContext context, int status, object body, string reason = null)
        {
            var bytes = body == null ? Array.Empty<byte>() : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            context.Response.StatusCode = status;
            if (reason != null)
                context.Response.StatusDescription = reason;
            // No connection outlives a request, so none is left open on a server that has stopped.
            context.Response.KeepAlive = false;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Sign(string fileKey)
        {
            return Convert.ToHexString(HMACSHA256.HashData(_uploadSecret, Encoding.UTF8.GetBytes(fileKey)));
        }

        private object UploadForm()
        {
            var fileKey = "uploads/" + Guid.NewGuid().ToString("N") + ".io";
            return new
            {
                url = $"http://127.0.0.1:{_port}/api/storage/upload",
                fields = new Dictionary<string, string> { ["key"] = fileKey, ["signature"] = Sign(fileKey) },
                fileKey,
                uploadSizeLimit = _uploadSizeLimit
            };
        }

        /// <summary>
        /// The storage's form upload: the key must carry its signature, the file must fit the limit;
        /// else the storage's error code, which is also the reason phrase.
        /// </summary>
        private (int, string) StoreUpload(HttpListenerRequest request)
        {
            var parts = ReadMultipart(request);
            if (!parts.TryGetValue("key", out var key) || !parts.TryGetValue("signature", out var signature) || !parts.TryGetValue("file", out var file)
                || Encoding.UTF8.GetString(signature) != Sign(Encoding.UTF8.GetString(key)))
                return (403, "AccessDenied");
            if (file.Length > _uploadSizeLimit)
                return (400, "EntityTooLarge");
            lock (_storedFiles)
                _storedFiles[Encoding.UTF8.GetString(key)] = file;
            return (204, null);
        }

        private (int, object) RegisterModel(string userId, string fileKey, string modelName)
        {
            if (userId == null)
                return (401, new { error = "sign in to upload" });
            byte[] file;
            lock (_storedFiles)
                if (fileKey == null || !_storedFiles.Remove(fileKey, out file))
                    return (400, new { error = "no file was stored under this key" });
            lock (_models)
            {
                _models.Add((userId, modelName, file));
                return (200, new { editModelURL = string.Format(_editModelUrlFormat, _models.Count) });
            }
        }

        /// <summary>
        /// The parts of a multipart/form-data body by name.
        /// </summary>
        private static Dictionary<string, byte[]> ReadMultipart(HttpListenerRequest request)
        {
            var boundary = Encoding.ASCII.GetBytes("--" + request.ContentType.Split("boundary=")[1].Trim('"'));
            using var buffer = new MemoryStream();
            request.InputStream.CopyTo(buffer);
            var body = buffer.ToArray();
            var parts = new Dictionary<string, byte[]>();
            var start = IndexOf(body, boundary, 0);
            while (start >= 0)
            {
                var headersStart = start + boundary.Length + 2;
                var next = IndexOf(body, boundary, headersStart);
                if (next < 0)
                    break;
                var headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headersStart);
                var headers = Encoding.UTF8.GetString(body, headersStart, headersEnd - headersStart);
                var name = headers.Split("name=")[1].Split(';', '\r')[0].Trim('"');
                parts[name] = body[(headersEnd + 4)..(next - 2)];
                start = next;
            }

            return parts;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (var i = from; i <= data.Length - pattern.Length; i++)
            {
                if (data.AsSpan(i, pattern.Length).SequenceEqual(pattern))
                    return i;
            }

            return -1;
        }

        private bool IsAuthorized(HttpListenerRequest request)
        {
            return TokenOf(request) != null;
        }

        private TokenInfo TokenOf(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Bearer "))
                return null;
            lock (_tokens)
                return _tokens.TryGetValue(header.Substring("Bearer ".Length), out var info) && info.Expires >= DateTime.UtcNow ? info : null;
        }

        /// <summary>
        /// The signed-in user's id, null for a guest.
        /// </summary>
        private string Caller(HttpListenerRequest request)
        {
            return TokenOf(request)?.UserId;
        }

        /// <summary>
        /// Sets of the category (main category before "/"), with the text in name or number and at
        /// least the asked share of their parts in the caller's inventory; sorted, one page
        /// (from 1) of them and the total.
        /// </summary>
        private object Sets(HttpListenerRequest request, List<string> only)
        {
            var query = request.QueryString;
            int page = int.Parse(query["page"] ?? "1"), pageSize = int.Parse(query["pageSize"] ?? "20");
            var category = query["category"];
            var text = query["textFilter"];
            var ratio = float.Parse(query["partNotMissingRatio"] ?? "0", CultureInfo.InvariantCulture);
            var userId = Caller(request);
            var inventory = userId != null ? _inventories[userId] as JObject : null;

            var sets = _sets.Cast<JObject>()
                .Where(x => only == null || only.Contains((string)x["setNumber"]))
                .Where(x => string.IsNullOrEmpty(category) || ((string)x["categoryName"]).Split('/')[0].Trim() == category)
                .Where(x => string.IsNullOrEmpty(text) || ((string)x["setName"]).Contains(text, StringComparison.OrdinalIgnoreCase)
                    || ((string)x["setNumber"]).Contains(text, StringComparison.OrdinalIgnoreCase))
                .Where(x => ratio <= 0 || PartNotMissingRatio(x, inventory) >= ratio);
            Func<JObject, object> key = query["sortType"] switch
            {
                "RELEASE" => x => (int)x["releaseYear"],
                "PART" => x => PartCount(x),
                _ => x => int.Parse(((string)x["setNumber"]).Split('-')[0])
            };
            var sorted = (query["sortOrder"] == "DESCENDING" ? sets.OrderByDescending(key) : sets.OrderBy(key)).ToList();

            return new
            {
                totalCount = sorted.Count,
                page,
                sets = sorted.Skip((page - 1) * pageSize).Take(pageSize).Select(x => new
                {
                    setNumber = x["setNumber"], setName = x["setName"], categoryName = x["categoryName"],
                    releaseYear = x["releaseYear"], partCount = PartCount(x), lotCount = ((JObject)x["parts"]).Count
                })
            };
        }

        private static int PartCount(JObject set)
        {
            return ((JObject)set["parts"]).Properties().Sum(p => (int)p.Value);
        }

        private static float PartNotMissingRatio(JObject set, JObject inventory)
        {
            var have = ((JObject)set["parts"]).Properties().Sum(p => Math.Min((int)p.Value, (int?)inventory?[p.Name] ?? 0));
            return (float)have / PartCount(set);
        }

        /// <summary>
        /// The locale's links, else English.
        /// </summary>
        private JToken Item(string itemNumber)
        {
            return itemNumber == null ? null : _items.Properties().FirstOrDefault(p => string.Equals(p.Name, itemNumber, StringComparison.OrdinalIgnoreCase))?.Value;
        }

        /// <summary>
        /// Weight and colours of each asked item items.json knows, under the number as asked.
        /// </summary>
        private object ItemsMeta(JArray items)
        {
            return new
            {
                items = (items ?? new JArray()).Select(x => (string)x["itemNumber"]).Where(n => Item(n) != null)
                    .Select(n => new { itemNumber = n, weight = (double)Item(n)["weight"], colors = ((JObject)Item(n)["colors"]).Properties().Select(c => new { colorId = int.Parse(c.Name) }) })
            };
        }

        /// <summary>
        /// The price of each asked item and colour in the VAT type's currency ("VATInc_EUR" → EUR); unknown ones are left out.
        /// </summary>
        private object PriceGuide(JArray items, string vatType)
        {
            var currency = (vatType ?? "VATInc_USD").Substring("VATInc_".Length);
            return new
            {
                items = (items ?? new JArray()).Select(x => (ItemNumber: (string)x["itemNumber"], ColorId: (int)x["colorId"]))
                    .Select(x => (x.ItemNumber, x.ColorId, Price: Item(x.ItemNumber)?["colors"]?[x.ColorId.ToString()]?[currency]))
                    .Where(x => x.Price != null)
                    .Select(x => new { itemNumber = x.ItemNumber, colorId = x.ColorId, avgPrice = (double)x.Price })
            };
        }

        private object ExternalLinks(string locale)
        {
            return new { links = _externalLinks[locale ?? "en"] ?? _externalLinks["en"] };
        }

        private JObject IssueToken(string userId)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            var info = new TokenInfo { UserId = userId, Expires = DateTime.UtcNow + _tokenLifetime };
            lock (_tokens)
                _tokens[token] = info;
            return new JObject { ["token"] = token, ["tokenType"] = "Bearer", ["expirationTime"] = info.Expires };
        }

        /// <summary>
        /// The sign-in service says whose LEGO ID token it is; a linked account gets a signed-in
        /// token and its user, an unlinked one only hasPriviNexProfile false.
        /// </summary>
        private (int, object) LoggedIn(string accessToken)
        {
            var userInfoRequest = new HttpRequestMessage(HttpMethod.Get, _signInUserInfoUrl);
            userInfoRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            using var userInfo = s_httpClient.Send(userInfoRequest);
            if (userInfo.StatusCode == HttpStatusCode.Unauthorized)
                return (401, new { error = "the sign-in service does not know this token" });
            userInfo.EnsureSuccessStatusCode();

            var sub = (string)JObject.Parse(userInfo.Content.ReadAsStringAsync().Result)["sub"];
            var user = _users.FirstOrDefault(u => (string)u["sub"] == sub);
            if (user == null)
                return (200, new { hasPriviNexProfile = false });

            var response = IssueToken((string)user["userId"]);
            response["hasPriviNexProfile"] = true;
            response["user"] = new JObject { ["userId"] = user["userId"], ["username"] = user["username"] };
            return (200, response);
        }

        /// <summary>
        /// A known, unexpired token is swapped for a new one with the same user; the old one stops
        /// working. Anything else is 401.
        /// </summary>
        private (int, object) Refresh(string token)
        {
            TokenInfo info;
            lock (_tokens)
            {
                if (token == null || !_tokens.TryGetValue(token, out info) || info.Expires < DateTime.UtcNow)
                    return (401, new { error = "invalid or expired token" });
                _tokens.Remove(token);
                RefreshCount++;
            }

            return (200, IssueToken(info.UserId));
        }
    }
}
