// Stand-in for the program's backend (BFF). Listens on 127.0.0.1 only and answers from the data files it
// ships (sets, inventories, collections, linked users, links, status, gallery, featured items, images): it
// filters, sorts and pages set and gallery lists (also for the program's older API, under legacy/), keeps likes and views while it runs,
// and issues, checks and refreshes tokens (guest, or signed in from a LEGO ID token that the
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
        private readonly JArray _notifications;
        private readonly JObject _analytics;
        private readonly JArray _feedbackNotifications;
        private readonly List<JObject> _trackedEvents = new List<JObject>();
        private readonly JArray _users;
        private readonly JObject _status;
        private readonly JArray _sets;
        private readonly JObject _inventories;
        private readonly JObject _collections;
        private readonly JObject _items;
        private readonly string _dataDirectory;
        private readonly JObject _gallery;
        private readonly Dictionary<string, HashSet<int>> _likes = new Dictionary<string, HashSet<int>>();
        private readonly string _signInUserInfoUrl;
        private readonly int _uploadSizeLimit;
        private readonly string _editModelUrlFormat;
        private readonly byte[] _uploadSecret = RandomNumberGenerator.GetBytes(32);
        private readonly Dictionary<string, byte[]> _storedFiles = new Dictionary<string, byte[]>();
        private readonly List<(string UserId, string Name, byte[] File)> _models = new List<(string, string, byte[])>();
        private readonly List<(string UserId, string Name, JArray Items)> _wantedLists = new List<(string, string, JArray)>();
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
            _dataDirectory = dataDirectory;
            _gallery = JObject.Parse(File.ReadAllText(Path.Combine(dataDirectory, "gallery.json")));
            foreach (var like in (JObject)_gallery["likes"])
                _likes[like.Key] = new HashSet<int>(like.Value.Values<int>());
            _notifications = JArray.Parse(File.ReadAllText(Path.Combine(dataDirectory, "notifications.json")));
            _analytics = JObject.Parse(File.ReadAllText(Path.Combine(dataDirectory, "analytics.json")));
            _feedbackNotifications = JArray.Parse(File.ReadAllText(Path.Combine(dataDirectory, "feedback_notifications.json")));
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/api/");
        }

        public int RefreshCount { get; private set; }

        /// <summary>
        /// The gallery models uploaded while it runs.
        /// </summary>
        public IReadOnlyList<(string UserId, string Name, byte[] File)> Models => _models;

        /// <summary>
        /// The wanted lists uploaded, oldest first.
        /// </summary>
        public IReadOnlyList<(string UserId, string Name, JArray Items)> WantedLists => _wantedLists;

        /// <summary>
        /// From status.json; false stands for a PriviNex maintenance.
        /// </summary>
        public bool PriviNexAvailable { get; set; }

        /// <summary>
        /// The events the collector received, oldest first, each with its event and contexts parsed.
        /// </summary>
        public IReadOnlyList<JObject> TrackedEvents
        {
            get
            {
                lock (_trackedEvents)
                    return _trackedEvents.ToList();
            }
        }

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
                // The partner tool's official bricks database, behind its own API key rather than a token.
                if (route == "GET partner-tool/OfficialBricks" || route.StartsWith("GET files/partner-tool/"))
                {
                    RespondPartnerTool(context, route);
                    return;
                }
                // Images and model files are fetched without a token, as from the storage.
                if (route.StartsWith("GET images/") || route.StartsWith("GET files/models/"))
                {
                    RespondFile(context, route.Substring(route.IndexOf(' ') + 1).Replace("files/", ""));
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
                    // The tracking collector takes events without a token, as a Snowplow collector does.
                    "POST collector/com.snowplowanalytics.snowplow/tp2" => Collect(request),
                    "GET collector/events" => (200, new { events = TrackedEvents }),
                    _ when route.StartsWith("GET wanted-lists/") => WantedListPage(route.Substring("GET wanted-lists/".Length)),
                    _ when route.Contains(" legacy/") => Legacy(route, context.Request, request),
                    _ when !IsAuthorized(context.Request) => (401, new { error = "missing, unknown or expired token" }),
                    "GET status" => (200, new { status = _status["apiStatus"], sunsetDate = _status["sunsetDate"] }),
                    "GET status/third-party-services" => (200, new { priviNexAvailable = PriviNexAvailable }),
                    "GET sets" => (200, Sets(context.Request, null)),
                    "GET sets/collection" => Caller(context.Request) is string userId
                        ? (200, Sets(context.Request, _collections[userId]?.Values<string>().ToList() ?? new List<string>()))
                        : (401, new { error = "sign in to see your collection" }),
                    // Every set counts as popular here.
                    "GET sets/popular" => (200, Sets(context.Request, null)),
                    "GET inventory/parts" => Caller(context.Request) is string partsOwner
                        ? (200, MyParts(partsOwner))
                        : (401, new { error = "sign in to see your parts" }),
                    "GET sets/wanted" => Caller(context.Request) is string wanter
                        ? (200, Sets(context.Request, _gallery["wantedLists"]?[wanter]?.Values<string>().ToList() ?? new List<string>()))
                        : (401, new { error = "sign in to see your wanted list" }),
                    "GET sets/categories" => (200, new { categories = _sets.Select(x => (string)x["categoryName"]).Distinct().OrderBy(c => c, StringComparer.Ordinal) }),
                    "GET gallery/upload-url" => Caller(context.Request) == null ? (401, new { error = "sign in to upload" }) : (200, UploadForm()),
                    "POST wanted-lists" => UploadWantedList(Caller(context.Request), (string)request["name"], request["items"] as JArray),
                    "POST gallery/models" => RegisterModel(Caller(context.Request), (string)request["fileKey"], (string)request["modelName"]),
                    "POST items/meta/batch" => (200, ItemsMeta((JArray)request["items"])),
                    "POST items/similar/batch" => (200, SimilarItems((JArray)request["items"])),
                    "POST priceguide/batch" => (200, PriceGuide((JArray)request["items"], (string)request["vatType"])),
                    "GET content/external-links" => (200, ExternalLinks(context.Request.QueryString["locale"])),
                    "GET content/featured-items" => (200, new { items = _gallery["featured"].Select(f => Absolute((JObject)f, "mediaUrl")) }),
                    "GET gallery/categories" => (200, GalleryCategories()),
                    "GET gallery/models" => (200, GalleryModels(context.Request, null)),
                    "GET gallery/models/liked" => Caller(context.Request) is string liker
                        ? (200, GalleryModels(context.Request, m => LikesOf(liker).Contains((int)m["modelId"])))
                        : (401, new { error = "sign in to see your likes" }),
                    "GET gallery/models/mine" => Caller(context.Request) is string owner
                        ? (200, MyGalleryModels(context.Request, owner))
                        : (401, new { error = "sign in to see your models" }),
                    "POST gallery/models/liked-status" => (200, new { liked = ((JArray)request["modelIds"] ?? new JArray()).Select(id => Caller(context.Request) is string u && LikesOf(u).Contains((int)id)) }),
                    _ when route.StartsWith("GET sets/") && route.EndsWith("/instructions") => Instructions(Uri.UnescapeDataString(route.Split('/')[1])),
                    _ when route.StartsWith("GET items/") && route.EndsWith("/inventory") => Inventory(route.Split('/')[1], Uri.UnescapeDataString(route.Split('/')[2])),
                    _ when route.Contains(" gallery/models/") => GalleryModel(route, Caller(context.Request), request),
                    "GET content/notifications" => (200, Notifications(context.Request.QueryString)),
                    "GET content/feedback-notifications" => (200, FeedbackNotifications(context.Request.QueryString)),
                    "GET analytics/configuration" => (200, AnalyticsConfiguration(context.Request)),
                    _ => (404, (object)new { error = "no route " + route })
                };
            }
            catch (Exception ex)
            {
                (status, body) = (400, new { error = ex.Message });
            }

            Respond(context, status, body);
        }

        private void RespondFile(HttpListenerContext context, string relativePath)
        {
            var path = Path.GetFullPath(Path.Combine(_dataDirectory, Uri.UnescapeDataString(relativePath)));
            // Every catalogue item image is the same picture here.
            if (relativePath.StartsWith("images/items/"))
                path = Path.Combine(_dataDirectory, "images", "item.png");
            if (!path.StartsWith(Path.GetFullPath(_dataDirectory)) || !File.Exists(path))
            {
                Respond(context, 404, new { error = "no file " + relativePath });
                return;
            }

            var bytes = File.ReadAllBytes(path);
            context.Response.StatusCode = 200;
            context.Response.KeepAlive = false;
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string AbsoluteUrl(string relative)
        {
            return relative == null ? null : $"http://127.0.0.1:{_port}/api/{relative}";
        }

        private JObject Absolute(JObject item, string field)
        {
            var copy = (JObject)item.DeepClone();
            copy[field] = AbsoluteUrl((string)item[field]);
            return copy;
        }

        private HashSet<int> LikesOf(string userId)
        {
            lock (_likes)
                return _likes.TryGetValue(userId, out var likes) ? new HashSet<int>(likes) : new HashSet<int>();
        }

        private IEnumerable<JObject> GalleryModelEntries => _gallery["models"].Cast<JObject>();

        private object GalleryCategories()
        {
            var main = new[] { "Staff Picks", "Popular", "Vehicles", "Space", "Mecha", "Building", "Animal", "Character", "Seasonal", "Life", "Misc" };
            return new
            {
                categories = main.Select(c => new { name = c, isActivity = false })
                    .Concat(_gallery["activities"].Values<string>().Select(c => new { name = c, isActivity = true }))
            };
        }

        /// <summary>
        /// A model as the lists give it, liked or not by the caller.
        /// </summary>
        private object ModelOut(JObject m, string caller)
        {
            var creator = (JObject)_gallery["users"][(string)m["creatorId"]];
            lock (m)
                return new
                {
                    modelId = (int)m["modelId"], modelName = (string)m["modelName"],
                    creator = new { userId = (string)m["creatorId"], username = (string)creator["username"], avatarUrl = AbsoluteUrl((string)creator["avatarUrl"]) },
                    mainThumbnailUrl = AbsoluteUrl((string)m["images"][0]), mainImageUrl = AbsoluteUrl((string)m["images"][0]),
                    publishDate = m["publishDate"], creationDate = m["creationDate"], modifiedDate = m["modifiedDate"],
                    viewCount = (int)m["viewCount"], downloadCount = (int)m["downloadCount"], likeCount = (int)m["likeCount"],
                    isLiked = caller != null && LikesOf(caller).Contains((int)m["modelId"]),
                    isDownloadable = (bool)m["isDownloadable"], isPublished = m["publishDate"].Type != JTokenType.Null
                };
        }

        private static object Page(HttpListenerRequest request, List<object> sorted)
        {
            int page = int.Parse(request.QueryString["page"] ?? "1"), pageSize = int.Parse(request.QueryString["pageSize"] ?? "20");
            return new { totalCount = sorted.Count, models = sorted.Skip((page - 1) * pageSize).Take(pageSize) };
        }

        /// <summary>
        /// Published models of the category ("Popular" or none: all; "Staff Picks"; a main category or
        /// an activity), visibility (for sale or not), publish date and text; sorted and paged.
        /// </summary>
        private object GalleryModels(HttpListenerRequest request, Func<JObject, bool> only)
        {
            var query = request.QueryString;
            var category = query["category"];
            var text = query["textFilter"];
            var days = query["publishDate"] switch { "Last24Hours" => 1, "Last7Days" => 7, "Last30Days" => 30, _ => 0 };
            var models = GalleryModelEntries.Where(m => m["publishDate"].Type != JTokenType.Null)
                .Where(m => only == null || only(m))
                .Where(m => string.IsNullOrEmpty(category) || category == "Popular" || (category == "Staff Picks" ? (bool)m["staffPick"]
                    : (string)m["category"] == category || (string)m["activity"] == category))
                .Where(m => query["visibility"] switch { "PublicModelForSale" => (bool)m["forSale"], "PublicModelNotForSale" => !(bool)m["forSale"], _ => true })
                .Where(m => days == 0 || (DateTime)m["publishDate"] >= DateTime.UtcNow.AddDays(-days))
                .Where(m => string.IsNullOrEmpty(text) || ((string)m["modelName"]).Contains(text, StringComparison.OrdinalIgnoreCase));
            Func<JObject, object> key = query["sortType"] switch
            {
                "Likes" or "RecentlyLiked" => m => (int)m["likeCount"],
                "Views" => m => (int)m["viewCount"],
                "Downloads" => m => (int)m["downloadCount"],
                _ => m => (DateTime)m["publishDate"]
            };
            var sorted = query["sortOrder"] == "Ascending" ? models.OrderBy(key) : models.OrderByDescending(key);
            return Page(request, sorted.Select(m => ModelOut(m, Caller(request))).ToList());
        }

        private object MyGalleryModels(HttpListenerRequest request, string owner)
        {
            var query = request.QueryString;
            var models = GalleryModelEntries.Where(m => (string)m["creatorId"] == owner)
                .Where(m => query["publishStatus"] switch
                {
                    "StudioGallery" => m["publishDate"].Type != JTokenType.Null,
                    "Unpublished" => m["publishDate"].Type == JTokenType.Null,
                    _ => true
                });
            Func<JObject, object> key = query["sortType"] switch
            {
                "ModelName" => m => (string)m["modelName"],
                "CreationDate" => m => (DateTime)m["creationDate"],
                _ => m => (DateTime)m["modifiedDate"]
            };
            var sorted = query["sortOrder"] == "Ascending" ? models.OrderBy(key) : models.OrderByDescending(key);
            return Page(request, sorted.Select(m => ModelOut(m, owner)).ToList());
        }

        /// <summary>
        /// Details, like, view and download address of one model; an unpublished model is seen only
        /// by its creator.
        /// </summary>
        private (int, object) GalleryModel(string route, string caller, JObject request)
        {
            var parts = route.Split(' ', '/');
            var model = int.TryParse(parts[3], out var id) ? GalleryModelEntries.FirstOrDefault(m => (int)m["modelId"] == id) : null;
            if (model == null || (model["publishDate"].Type == JTokenType.Null && (string)model["creatorId"] != caller))
                return (404, new { error = "no model " + parts[3] });
            var action = parts[0] + " " + (parts.Length > 4 ? parts[4] : "");
            switch (action)
            {
                case "GET ":
                    return (200, new
                    {
                        partCount = (int)model["partCount"], lotCount = (int)model["lotCount"], colorCount = (int)model["colorCount"],
                        hasCustomParts = (bool)model["hasCustomParts"], imageUrls = model["images"].Values<string>().Select(AbsoluteUrl),
                        description = model["description"].Select(c => Absolute((JObject)c, "mediaUrl"))
                    });
                case "POST view":
                    lock (model)
                        model["viewCount"] = (int)model["viewCount"] + 1;
                    return (200, ModelOut(model, caller));
                case "PUT like":
                    if (caller == null)
                        return (401, new { error = "sign in to like" });
                    lock (_likes)
                    {
                        if (!_likes.ContainsKey(caller))
                            _likes[caller] = new HashSet<int>();
                        var changed = (bool)request["liked"] ? _likes[caller].Add(id) : _likes[caller].Remove(id);
                        if (changed)
                            lock (model)
                                model["likeCount"] = (int)model["likeCount"] + ((bool)request["liked"] ? 1 : -1);
                    }
                    return (200, ModelOut(model, caller));
                case "GET download-url":
                    if (caller == null)
                        return (401, new { error = "sign in to download" });
                    if (!(bool)model["isDownloadable"] && (string)model["creatorId"] != caller)
                        return (403, new { error = "the creator does not share this model's file" });
                    lock (model)
                        model["downloadCount"] = (int)model["downloadCount"] + 1;
                    return (200, new { url = AbsoluteUrl($"files/models/{id}.io") });
                default:
                    return (404, new { error = "no route " + route });
            }
        }

        /// <summary>
        /// The program's older online API (under legacy/, no token), which has no signed-in session here: its status,
        /// the NPS survey's address, gallery lists filtered, sorted and paged by the codes of the program's gallery
        /// filters (HomeScreenPref), a published model's page and views; likes, downloads and own models want a
        /// session and answer 401. Answers are { udtServer: this clock in ms since 1970, data }; pictures are named
        /// on the older file host.
        /// </summary>
        private (int, object) Legacy(string route, HttpListenerRequest request, JObject body)
        {
            (int status, object data) answer = route switch
            {
                "GET legacy/status" => (200, new { bOnline = PriviNexAvailable }),
                "GET legacy/nps-survey" => (200, new { strURL = (string)_gallery["featured"].First(f => (string)f["title"] == "Survey")["linkUrl"] }),
                "GET legacy/models" => (200, LegacyModels(request.QueryString)),
                "GET legacy/models/mine" => (401, new { error = "sign in to see your models" }),
                _ when route.StartsWith("GET legacy/models/") && route.Split('/').Length == 3 => LegacyModel(route.Split('/')[2]),
                _ when route.Contains(" legacy/models/") => GalleryModel(route, null, body),
                _ => (404, new { error = "no route " + route })
            };
            return answer.status == 200
                ? (200, new { udtServer = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), data = answer.data })
                : answer;
        }

        private object LegacyModels(System.Collections.Specialized.NameValueCollection query)
        {
            int Code(string name) => int.Parse(query[name] ?? "0");
            // HomeScreenPref.CategoryType in order: staff picks, every model ("Popular"), then by category or activity.
            var category = new[] { "Staff Picks", "Popular", "Vehicles", "Military", "Space", "Mecha", "Building", "Animal",
                "Character", "Seasonal", "Life", "Misc", "AFOL Designer Program" }[Code("category")];
            var days = new[] { 0, 1, 7, 30 }[Code("published")];
            int visibility = Code("visibility"), user = Code("idUser");
            var text = query["text"];
            var models = GalleryModelEntries.Where(m => m["publishDate"].Type != JTokenType.Null)
                .Where(m => category == "Popular" || (category == "Staff Picks" ? (bool)m["staffPick"]
                    : (string)m["category"] == category || (string)m["activity"] == category))
                // All, display only, downloadable.
                .Where(m => visibility == 0 || (bool)m["isDownloadable"] == (visibility == 2))
                .Where(m => days == 0 || (DateTime)m["publishDate"] >= DateTime.UtcNow.AddDays(-days))
                .Where(m => string.IsNullOrEmpty(text) || ((string)m["modelName"]).Contains(text, StringComparison.OrdinalIgnoreCase))
                .Where(m => user == 0 || (string)m["creatorId"] == user.ToString());
            // HomeScreenPref.SortType from 1: likes, views, downloads, recently liked (by likes), publish date.
            Func<JObject, object> key = Code("sortType") switch
            {
                2 => m => (int)m["viewCount"],
                3 => m => (int)m["downloadCount"],
                5 => m => (DateTime)m["publishDate"],
                _ => m => (int)m["likeCount"]
            };
            var sorted = (Code("sortOrder") == 1 ? models.OrderByDescending(key) : models.OrderBy(key)).ToList();
            int page = Code("page"), pageSize = Code("pageSize");
            return new { nTotalCnt = sorted.Count, arrModels = sorted.Skip((page - 1) * pageSize).Take(pageSize).Select(LegacyModelOut).ToList() };
        }

        private (int, object) LegacyModel(string id)
        {
            var model = int.TryParse(id, out var modelId)
                ? GalleryModelEntries.FirstOrDefault(m => (int)m["modelId"] == modelId && m["publishDate"].Type != JTokenType.Null)
                : null;
            if (model == null)
                return (404, new { error = "no model " + id });
            return (200, LegacyModelOut(model));
        }

        /// <summary>
        /// A model as the older API gives it, in lists and alone; dates in ms since 1970.
        /// </summary>
        private object LegacyModelOut(JObject m)
        {
            long? Ms(JToken date) => date.Type == JTokenType.Null ? null : new DateTimeOffset((DateTime)date).ToUnixTimeMilliseconds();
            var images = m["images"].Values<string>().Select(i => new { url = "//file.privinex.com/" + i }).ToList();
            lock (m)
                return new
                {
                    idModel = (int)m["modelId"], strModelName = (string)m["modelName"], strModelFileName = m["modelName"] + ".io",
                    statusModel = m["publishDate"].Type == JTokenType.Null ? 0 : 1, isMine = false, bIsLiked = false,
                    bDownloadable = (bool)m["isDownloadable"], nViewCnt = (int)m["viewCount"], nLikesCnt = (int)m["likeCount"],
                    nDownCnt = (int)m["downloadCount"], nItemsCnt = (int)m["partCount"], nLotsCnt = (int)m["lotCount"],
                    nColorsCnt = (int)m["colorCount"], udtCreate = Ms(m["creationDate"]), udtPublish = Ms(m["publishDate"]),
                    dmMainImage = images[0], dmMainThumb = images[0],
                    arrImages = images.Select(i => new { dmImage = i, dmThumbnail = i }).ToList(),
                    arrContents = m["description"].Where(c => (string)c["contentType"] == "TEXT")
                        .Select(c => new { strDescription = (string)c["htmlText"] }).ToList(),
                    dmUserBuilder = new { dmUser = new { skUsername = (string)_gallery["users"][(string)m["creatorId"]]["username"] } }
                };
        }

        /// <summary>
        /// One booklet for each known set (by number without its variant): the cover image and the file's address.
        /// </summary>
        private (int, object) Instructions(string setId)
        {
            if (!_sets.Any(x => ((string)x["setNumber"]).Split('-')[0] == setId))
                return (404, new { error = "no instructions for " + setId });
            return (200, new[] { new { coverUrl = AbsoluteUrl($"images/items/IN/0/{setId}-1.png"), fileUrl = AbsoluteUrl($"files/instructions/{setId}.pdf") } });
        }

        /// <summary>
        /// A set's parts, each in the first colour items.json knows for it.
        /// </summary>
        private (int, object) Inventory(string itemType, string itemNumber)
        {
            var set = itemType == "SET" ? _sets.Cast<JObject>().FirstOrDefault(x => (string)x["setNumber"] == itemNumber) : null;
            if (set == null)
                return (404, new { error = $"no inventory of {itemType} {itemNumber}" });
            return (200, new
            {
                itemNumber, itemName = set["setName"], itemType = "SET",
                subItems = ((JObject)set["parts"]).Properties().Select(p => new
                {
                    item = new
                    {
                        item = new { itemNumber = p.Name, itemName = "Part " + p.Name, itemType = "PART" },
                        quantity = (int)p.Value, extraQuantity = 0,
                        colorId = int.Parse(((JObject)Item(p.Name)?["colors"])?.Properties().First().Name ?? "0")
                    }
                })
            });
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

        /// <summary>
        /// A user's parts from inventories.json, each in the first colour items.json knows for it
        /// (colour 0 when it knows none).
        /// </summary>
        private object MyParts(string userId)
        {
            var inventory = _inventories[userId] as JObject ?? new JObject();
            return new
            {
                items = inventory.Properties().Select(p => new
                {
                    itemNumber = p.Name,
                    color = int.TryParse((Item(p.Name)?["colors"] as JObject)?.Properties().FirstOrDefault()?.Name, out var color) ? color : 0,
                    quantity = (int)p.Value
                })
            };
        }

        /// <summary>
        /// The link to the official parts database (the folder partner-tool/OfficialParts.zip, zipped),
        /// dated by its newest file, or the zip itself; both need the key in partner-tool/key.txt.
        /// </summary>
        private void RespondPartnerTool(HttpListenerContext context, string route)
        {
            var folder = Path.Combine(_dataDirectory, "partner-tool");
            if (context.Request.Headers["x-api-key"] != File.ReadAllText(Path.Combine(folder, "key.txt")).Trim())
            {
                Respond(context, 403, new { error = "unknown api key" });
                return;
            }

            var database = Path.Combine(folder, "OfficialParts.zip");
            byte[] zip;
            using (var stream = new MemoryStream())
            {
                using (var archive = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Create, true))
                {
                    foreach (var file in Directory.GetFiles(database, "*", SearchOption.AllDirectories))
                        System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(archive, file, Path.GetRelativePath(database, file).Replace('\\', '/'));
                }
                zip = stream.ToArray();
            }

            if (route.StartsWith("GET files/"))
            {
                context.Response.StatusCode = 200;
                context.Response.KeepAlive = false;
                context.Response.ContentType = "application/zip";
                context.Response.ContentLength64 = zip.Length;
                context.Response.OutputStream.Write(zip, 0, zip.Length);
                context.Response.Close();
                return;
            }

            var lastModified = Directory.GetFiles(database, "*", SearchOption.AllDirectories).Max(File.GetLastWriteTimeUtc);
            Respond(context, 200, new
            {
                name = "OfficialParts.zip",
                presignedUrl = AbsoluteUrl("files/partner-tool/OfficialParts.zip"),
                utcExpiration = DateTime.UtcNow.AddHours(1),
                utcLastModified = lastModified,
                size = zip.Length
            });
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

        /// <summary>
        /// A signed-in user's wanted list: a name and items each with a type, number, colour and a positive
        /// quantity; the answer names the page (on this server) where the user completes the list.
        /// </summary>
        private (int, object) UploadWantedList(string userId, string name, JArray items)
        {
            if (userId == null)
                return (401, new { error = "sign in to upload a wanted list" });
            if (string.IsNullOrWhiteSpace(name) || items == null || items.Count == 0
                || items.Any(i => string.IsNullOrEmpty((string)i["itemType"]) || string.IsNullOrEmpty((string)i["itemNumber"])
                    || i["colorId"] == null || (int?)i["quantity"] is not > 0))
                return (400, new { error = "a wanted list needs a name and items with type, number, colour and quantity" });
            lock (_wantedLists)
            {
                _wantedLists.Add((userId, name, items));
                return (200, new { completeUploadUrl = $"http://127.0.0.1:{_port}/api/wanted-lists/{_wantedLists.Count}" });
            }
        }

        /// <summary>
        /// The page that completes an uploaded wanted list: its name and items.
        /// </summary>
        private (int, object) WantedListPage(string id)
        {
            lock (_wantedLists)
            {
                if (!int.TryParse(id, out var index) || index < 1 || index > _wantedLists.Count)
                    return (404, new { error = "no such wanted list" });
                var list = _wantedLists[index - 1];
                return (200, new { name = list.Name, items = list.Items });
            }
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
            // A set weighs its parts plus 50 g of box; the box grows with its number of lots.
            var sets = (items ?? new JArray()).Where(x => (string)x["itemType"] == "SET")
                .Select(x => _sets.Cast<JObject>().FirstOrDefault(s => (string)s["setNumber"] == (string)x["itemNumber"])).Where(s => s != null)
                .Select(s => (object)new
                {
                    itemNumber = (string)s["setNumber"],
                    weight = 50 + ((JObject)s["parts"]).Properties().Sum(p => (int)p.Value * ((double?)Item(p.Name)?["weight"] ?? 1)),
                    boxWidth = 19 + ((JObject)s["parts"]).Count, boxHeight = 5, boxLength = 26
                });
            return new
            {
                items = (items ?? new JArray()).Where(x => (string)x["itemType"] != "SET").Select(x => (string)x["itemNumber"]).Where(n => Item(n) != null)
                    .Select(n => (object)new { itemNumber = n, weight = (double)Item(n)["weight"], colors = ((JObject)Item(n)["colors"]).Properties().Select(c => new { colorId = int.Parse(c.Name) }) })
                    .Concat(sets)
            };
        }

        /// <summary>
        /// For each asked item, the other items.json items in its family (the same first three digits: 3001 → 3003),
        /// as parts with similar moulds; the other kinds of likeness are empty.
        /// </summary>
        private object SimilarItems(JArray items)
        {
            return new
            {
                items = (items ?? new JArray()).Select(x => (string)x["itemNumber"]).Where(n => n != null).Select(n => new
                {
                    itemType = "PART", itemNumber = n,
                    similarPartsWithSimilarMolds = _items.Properties()
                        .Where(p => p.Name != n && n.Length >= 3 && n.Take(3).All(char.IsDigit) && p.Name.StartsWith(n.Substring(0, 3)))
                        .Select(p => new { itemNumber = p.Name, name = "Part " + p.Name }),
                    similarPartsWithDifferentMolds = new object[0], similarAssembliesWithDifferentColors = new object[0], sameItemsWithSimilarPatterns = new object[0]
                })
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

        /// <summary>
        /// The notifications whose app types and OS types include the caller's and whose version range
        /// (fromVersion inclusive, toVersion exclusive) holds its version; texts in the asked locale
        /// where the entry has them.
        /// </summary>
        private object Notifications(System.Collections.Specialized.NameValueCollection query)
        {
            var version = Version.Parse(query["appVersion"]);
            bool Holds(JToken entry, string key, string value) => entry[key] == null || entry[key].Values<string>().Contains(value);
            var matching = _notifications.Where(x => Holds(x, "appTypes", query["appType"]) && Holds(x, "osTypes", query["osType"])
                && (x["fromVersion"] == null || Version.Parse((string)x["fromVersion"]) <= version)
                && (x["toVersion"] == null || version < Version.Parse((string)x["toVersion"])));
            return new
            {
                notifications = matching.Select(x =>
                {
                    var notification = (JObject)x.DeepClone();
                    if (notification["localized"]?[query["locale"] ?? ""] is JObject texts)
                        notification.Merge(texts);
                    foreach (var key in new[] { "appTypes", "osTypes", "fromVersion", "toVersion", "localized" })
                        notification.Remove(key);
                    return notification;
                })
            };
        }

        private static bool Holds(JToken entry, string key, string value) => entry[key] == null || entry[key].Values<string>().Contains(value);

        /// <summary>
        /// Analytics on or off, the events switched on for the caller's app type and OS type, the
        /// caller's address, and this server's collector.
        /// </summary>
        private object AnalyticsConfiguration(HttpListenerRequest request)
        {
            var query = request.QueryString;
            return new
            {
                isEnabled = (bool)_analytics["isEnabled"],
                clientIpAddress = request.RemoteEndPoint.Address.ToString(),
                events = _analytics["events"].Select(e => new
                {
                    name = (string)e["name"],
                    isEnabled = (bool)e["isEnabled"] && Holds(e, "appTypes", query["appType"]) && Holds(e, "osTypes", query["osType"])
                }),
                snowplowTrackerConfiguration = new
                {
                    applicationNamespace = _analytics["applicationNamespace"],
                    applicationId = _analytics["applicationId"],
                    unconsentedTrackingCollectorEndpoint = AbsoluteUrl("collector")
                },
                legoCompliantTrackingConfiguration = new { allowedCountriesEndpoint = AbsoluteUrl("analytics/allowed-countries") }
            };
        }

        /// <summary>
        /// Keeps each event of a tracker-protocol payload that names its kind, id, namespace and
        /// application, with its self-describing event and contexts parsed; 400 if any lacks one.
        /// </summary>
        private (int, object) Collect(JObject payload)
        {
            // A Snowplow collector takes any body and leaves validation to later stages; this one
            // answers 400 for a wrong schema or an event missing e, eid, tna or aid.
            if ((string)payload["schema"] != "iglu:com.snowplowanalytics.snowplow/payload_data/jsonschema/1-0-4" || payload["data"] is not JArray events)
                return (400, new { error = "not a payload_data batch" });
            var received = new List<JObject>();
            foreach (JObject e in events)
            {
                if (new[] { "e", "eid", "tna", "aid" }.Any(k => string.IsNullOrEmpty((string)e[k])))
                    return (400, new { error = "an event lacks e, eid, tna or aid" });
                var copy = (JObject)e.DeepClone();
                foreach (var key in new[] { "ue_pr", "co" })
                    if (e[key] != null)
                        copy[key] = JObject.Parse((string)e[key]);
                received.Add(copy);
            }
            // The events kept here are read back through TrackedEvents and the GET
            // collector/events route, a read-back that a Snowplow collector does not offer.
            lock (_trackedEvents)
                _trackedEvents.AddRange(received);
            return (200, new { received = received.Count });
        }

        /// <summary>
        /// The feedback prompts for the caller's app type, OS type and version (fromVersion inclusive,
        /// toVersion exclusive).
        /// </summary>
        private object FeedbackNotifications(System.Collections.Specialized.NameValueCollection query)
        {
            var version = Version.Parse(query["appVersion"]);
            return new
            {
                feedbackNotifications = _feedbackNotifications.Where(x => Holds(x, "appTypes", query["appType"]) && Holds(x, "osTypes", query["osType"])
                    && (x["fromVersion"] == null || Version.Parse((string)x["fromVersion"]) <= version)
                    && (x["toVersion"] == null || version < Version.Parse((string)x["toVersion"])))
            };
        }

        private object ExternalLinks(string locale)
        {
            // "{self}" stands for this server's address, as links to its own images.
            var links = (_externalLinks[locale ?? "en"] ?? _externalLinks["en"]).DeepClone();
            foreach (var link in links)
                link["href"] = ((string)link["href"]).Replace("{self}", $"http://127.0.0.1:{_port}/api");
            return new { links };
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
