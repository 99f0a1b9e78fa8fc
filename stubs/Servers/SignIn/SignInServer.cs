// Stand-in for the sign-in service (OpenID Connect provider, account pages, avatar and display-name services) that
// the integration SDK uses. Listens on 127.0.0.1 only: HTTPS for the configuration documents (the SDK accepts them over
// HTTPS only; the certificate is made at start) and HTTP for the rest. Accounts come from data/accounts.json; tokens are
// RS256 JWTs signed with a key made at the first start; given a state file, the key and the refresh tokens issued are
// kept in it, so tokens saved by a signed-in user still hold at the next start.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Studio.Stubs.SignIn
{
    public sealed class SignInServer : IDisposable
    {
        const string SessionCookie = "signin_session";

        readonly int _httpsPort, _httpPort;
        readonly RSA _key = RSA.Create(2048);
        readonly string _kid = Guid.NewGuid().ToString("N");
        readonly string _stateFile;
        readonly JObject _application;
        readonly List<Account> _accounts;
        readonly ConcurrentDictionary<string, Grant> _codes = new ConcurrentDictionary<string, Grant>();
        readonly ConcurrentDictionary<string, Account> _refreshTokens = new ConcurrentDictionary<string, Account>();
        readonly ConcurrentDictionary<string, Account> _browserSessions = new ConcurrentDictionary<string, Account>();
        readonly ConcurrentDictionary<string, Account> _oneTimeTokens = new ConcurrentDictionary<string, Account>();
        readonly ConcurrentDictionary<string, DeviceGrant> _deviceCodes = new ConcurrentDictionary<string, DeviceGrant>();
        WebApplication _app;

        public SignInServer(int httpsPort, int httpPort, string dataFolder, string stateFile = null)
        {
            _httpsPort = httpsPort;
            _httpPort = httpPort;
            _application = JObject.Parse(File.ReadAllText(Path.Combine(dataFolder, "application.json")));
            _accounts = JsonConvert.DeserializeObject<List<Account>>(File.ReadAllText(Path.Combine(dataFolder, "accounts.json")));
            Certificate = MakeCertificate();
            _stateFile = stateFile;
            if (_stateFile != null && File.Exists(_stateFile))
            {
                var state = JObject.Parse(File.ReadAllText(_stateFile));
                _key.ImportFromPem((string)state["key"]);
                _kid = (string)state["kid"];
                foreach (var token in (JObject)state["refresh_tokens"])
                {
                    var account = _accounts.FirstOrDefault(a => a.Sub == (string)token.Value);
                    if (account != null) _refreshTokens[token.Key] = account;
                }
            }
        }

        /// <summary>Seconds an access token lives (the SDK refreshes it once expired).</summary>
        public int AccessTokenSeconds { get; set; } = 3600;

        /// <summary>The HTTPS certificate, self-signed for 127.0.0.1 and made at start.</summary>
        public X509Certificate2 Certificate { get; }

        public string HttpsBase => $"https://127.0.0.1:{_httpsPort}/";
        public string HttpBase => $"http://127.0.0.1:{_httpPort}/";
        string ClientId => (string)_application["ClientId"];

        public IReadOnlyList<Account> Accounts => _accounts;

        public void Start()
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k =>
            {
                k.Listen(IPAddress.Loopback, _httpsPort, o => o.UseHttps(Certificate));
                k.Listen(IPAddress.Loopback, _httpPort);
            });
            _app = builder.Build();
            MapConfiguration(_app);
            MapSignIn(_app);
            MapAccountServices(_app);
            _app.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>Blocks until the process is asked to stop (Ctrl+C or SIGTERM).</summary>
        public void WaitForShutdown() => _app.WaitForShutdownAsync().GetAwaiter().GetResult();

        public void Dispose()
        {
            _app?.StopAsync().GetAwaiter().GetResult();
            _app?.DisposeAsync().AsTask().GetAwaiter().GetResult();
            _app = null;
        }

        /// <summary>Token response (JSON) for an account, as the token endpoint issues it; for tests that start from saved tokens.</summary>
        public string IssueTokens(string username, int accessTokenSeconds) =>
            TokenResponse(_accounts.First(a => a.Username == username), null, accessTokenSeconds).ToString(Formatting.None);

        // ---- configuration documents (HTTPS) ----

        void MapConfiguration(WebApplication app)
        {
            app.MapGet("/go/{**rest}", () => Json(new JObject
            {
                ["ClientId"] = ClientId,
                ["Experience"] = _application["Experience"],
                ["OpenIdConfigDownloadUrl"] = HttpsBase + ".well-known/openid-configuration",
                ["UrlConfigurationDownloadAbsoluteUrl"] = HttpsBase + "api/urlconfiguration",
                ["Endpoints"] = new JObject
                {
                    ["vpcservice"] = HttpBase + "vpc/",
                    ["avatarservice"] = HttpBase + "avatar/",
                    ["displaynameservice"] = HttpBase + "graphql"
                },
                ["CustomValues"] = new JObject
                {
                    ["scopes"] = _application["Scopes"],
                    ["success_url"] = HttpBase + "signin/success",
                    ["failed_agegate_url"] = HttpBase + "signin/failed"
                }
            }));

            app.MapGet("/.well-known/openid-configuration", () => Json(new JObject
            {
                ["issuer"] = HttpBase,
                ["jwks_uri"] = HttpsBase + ".well-known/openid-configuration/jwks",
                ["authorization_endpoint"] = HttpBase + "connect/authorize",
                ["token_endpoint"] = HttpBase + "connect/token",
                ["userinfo_endpoint"] = HttpBase + "connect/userinfo",
                ["device_authorization_endpoint"] = HttpBase + "connect/deviceauthorization",
                ["scopes_supported"] = new JArray("openid", "profile", "offline_access", "ott"),
                ["grant_types_supported"] = new JArray("authorization_code", "refresh_token", "urn:ietf:params:oauth:grant-type:device_code"),
                ["response_types_supported"] = new JArray("code"),
                ["response_modes_supported"] = new JArray("form_post", "query"),
                ["id_token_signing_alg_values_supported"] = new JArray("RS256"),
                ["code_challenge_methods_supported"] = new JArray("S256", "plain")
            }));

            app.MapGet("/.well-known/openid-configuration/jwks", () =>
            {
                var p = _key.ExportParameters(false);
                return Json(new JObject
                {
                    ["keys"] = new JArray(new JObject
                    {
                        ["kty"] = "RSA", ["use"] = "sig", ["alg"] = "RS256", ["kid"] = _kid,
                        ["n"] = Base64Url(p.Modulus), ["e"] = Base64Url(p.Exponent)
                    })
                });
            });

            app.MapGet("/api/urlconfiguration", (string culture, string clientId) =>
            {
                if (clientId != ClientId) return Results.BadRequest();
                var pages = HttpBase + (culture ?? "en-us") + "/account/";
                return Json(new JObject
                {
                    ["RegisterPlayAccountPage"] = pages + "registerplay",
                    ["RegisterAccountPage"] = pages + "register",
                    ["EditAccountPage"] = pages + "edit",
                    ["UpgradeAccountPage"] = pages + "upgrade",
                    ["RegisterChildAccountPage"] = pages + "registerchild",
                    ["DeleteLiteAccountPage"] = pages + "deletelite",
                    ["DeleteAccountPage"] = pages + "delete"
                });
            });
        }

        // ---- sign-in: authorization, tokens, user info ----

        void MapSignIn(WebApplication app)
        {
            app.MapGet("/connect/authorize", (HttpContext http) =>
            {
                var q = http.Request.Query;
                string redirect = q["redirect_uri"];
                if (q["client_id"] != ClientId || q["response_type"] != "code" || !AllowedRedirect(redirect) ||
                    string.IsNullOrEmpty(q["code_challenge"]))
                    return Results.BadRequest("invalid authorization request");

                // Signs in without showing a page: the account is the one named by a known
                // login_hint, then the browser's session account, then the first account not
                // deleted, or a new account for the three register flows; the real service would
                // show its sign-in or register pages here.
                var account = AccountFor(http, q["acr_values"], q["childsignupexperience"], q["login_hint"]);
                var code = RandomToken();
                _codes[code] = new Grant
                {
                    Account = account, RedirectUri = redirect, Nonce = q["nonce"], Challenge = q["code_challenge"],
                    Method = string.IsNullOrEmpty(q["code_challenge_method"]) ? "plain" : (string)q["code_challenge_method"],
                    Expires = DateTime.UtcNow.AddMinutes(5)
                };
                var fields = new Dictionary<string, string> { ["code"] = code };
                if (!string.IsNullOrEmpty(q["state"])) fields["state"] = q["state"];
                return q["response_mode"] == "form_post"
                    ? FormPost(redirect, fields)
                    : Results.Redirect(redirect + (redirect.Contains('?') ? "&" : "?") + string.Join("&", fields.Select(f => f.Key + "=" + Uri.EscapeDataString(f.Value))));
            });

            app.MapGet("/api/v1/ReturnUrl/callbacksink/{clientId}", (string clientId) =>
                clientId == ClientId ? Results.Text("signed in") : Results.NotFound());

            app.MapPost("/connect/token", async (HttpContext http) =>
            {
                var form = await http.Request.ReadFormAsync();
                if (form["client_id"] != ClientId) return Error("invalid_client");
                switch ((string)form["grant_type"])
                {
                    case "authorization_code":
                        if (!_codes.TryRemove((string)form["code"] ?? "", out var grant) || grant.Expires < DateTime.UtcNow ||
                            grant.RedirectUri != form["redirect_uri"] || !PkceMatches(grant, form["code_verifier"]))
                            return Error("invalid_grant");
                        return Json(TokenResponse(grant.Account, grant.Nonce, AccessTokenSeconds));
                    case "refresh_token":
                        if (!_refreshTokens.TryGetValue((string)form["refresh_token"] ?? "", out var account) || account.Deleted)
                            return Error("invalid_grant");
                        return Json(TokenResponse(account, null, AccessTokenSeconds));
                    case "urn:ietf:params:oauth:grant-type:device_code":
                        if (!_deviceCodes.TryGetValue((string)form["device_code"] ?? "", out var device)) return Error("invalid_grant");
                        if (device.Account == null) return Error("authorization_pending");
                        _deviceCodes.TryRemove(form["device_code"], out _);
                        return Json(TokenResponse(device.Account, null, AccessTokenSeconds));
                    default:
                        return Error("unsupported_grant_type");
                }
            });

            app.MapPost("/connect/deviceauthorization", async (HttpContext http) =>
            {
                var form = await http.Request.ReadFormAsync();
                if (form["client_id"] != ClientId) return Error("invalid_client");
                var deviceCode = RandomToken();
                var userCode = RandomNumberGenerator.GetInt32(100000, 999999).ToString();
                _deviceCodes[deviceCode] = new DeviceGrant { UserCode = userCode };
                return Json(new JObject
                {
                    ["device_code"] = deviceCode, ["user_code"] = userCode, ["verification_uri"] = HttpBase + "device",
                    ["verification_uri_complete"] = HttpBase + "device?user_code=" + userCode, ["expires_in"] = 600, ["interval"] = 1
                });
            });

            app.MapGet("/device", (HttpContext http, string user_code) =>
            {
                var device = _deviceCodes.Values.FirstOrDefault(d => d.UserCode == user_code);
                if (device == null) return Results.NotFound();
                // Asks the user nothing: opening the page with a matching user_code at once signs
                // the device in as the browser's session account, or else the first account not
                // deleted, where the real service would have the user sign in first.
                device.Account = AccountFor(http, null, null, null);
                return Results.Content("<html><body>Device signed in.</body></html>", "text/html");
            });

            app.MapGet("/connect/userinfo", (HttpContext http) =>
            {
                var account = Bearer(http);
                if (account == null) return Results.Unauthorized();
                return Json(new JObject
                {
                    ["sub"] = account.Sub, ["preferred_username"] = account.Username, ["name"] = account.Name,
                    ["nickname"] = account.Nickname, ["isadult"] = account.IsAdult, ["email_verified"] = account.EmailVerified,
                    ["country"] = account.Country, ["consents"] = new JArray(account.Consents)
                });
            });

            app.MapGet("/api/v1/onetimetoken/issue", (HttpContext http) =>
            {
                var account = Bearer(http);
                if (account == null) return Results.Unauthorized();
                var ott = RandomToken();
                _oneTimeTokens[ott] = account;
                return Json(new JObject { ["ott"] = ott });
            });

            app.MapGet("/signin/success", () => Results.Content("<html><body>You are signed in. You can close this page.</body></html>", "text/html"));
            app.MapGet("/signin/failed", () => Results.Content("<html><body>Sign-in was not completed.</body></html>", "text/html"));
        }

        // ---- account pages, parental consent, avatar, display name ----

        void MapAccountServices(WebApplication app)
        {
            // Shows no account page. A delete or deletelite request marks the session account
            // deleted, and an upgrade request marks its email verified. The browser is then posted
            // straight back with only the page name, where the real service would show the page
            // for the user to fill in.
            app.MapGet("/{culture}/account/{page}", (HttpContext http, string page) =>
            {
                var q = http.Request.Query;
                string back = !string.IsNullOrEmpty(q["redirect_uri"]) ? q["redirect_uri"] : q["returnUrl"];
                if (!AllowedRedirect(back)) return Results.BadRequest("invalid return address");
                var account = BrowserAccount(http);
                if (account == null) return Results.Unauthorized();
                if (page == "delete" || page == "deletelite") account.Deleted = true;
                if (page == "upgrade") account.EmailVerified = true;
                return FormPost(back, new Dictionary<string, string> { ["page"] = page });
            });

            // Runs no consent flow: the browser's account, if any, has its email marked verified
            // at once, and the browser is posted back with vpc=done.
            app.MapGet("/vpc/{**flow}", (HttpContext http) =>
            {
                string back = http.Request.Query["returnUrl"];
                if (http.Request.Query["clientid"] != ClientId || !AllowedRedirect(back)) return Results.BadRequest();
                var account = BrowserAccount(http);
                if (account != null) account.EmailVerified = true;
                return FormPost(back, new Dictionary<string, string> { ["vpc"] = "done" });
            });

            app.MapGet("/avatar/api/avatar/{sub}/{imageType}", (string sub, string imageType) =>
            {
                var account = _accounts.FirstOrDefault(a => a.Sub == sub && !a.Deleted);
                if (account == null) return Results.NotFound();
                // Serves a solid square whose colour comes from the first three bytes of the
                // SHA-256 of sub, rather than the account's own avatar. The square is 64 pixels
                // for Large, 32 for BigHead and 16 for any other type.
                int size = imageType == "Large" ? 64 : imageType == "BigHead" ? 32 : 16;
                var colour = SHA256.HashData(Encoding.UTF8.GetBytes(sub));
                return Results.Bytes(SolidPng(size, colour[0], colour[1], colour[2]), "image/png");
            });

            app.MapGet("/avatar/api/items", (HttpContext http) =>
            {
                var account = Bearer(http);
                if (account == null) return Results.Unauthorized();
                string platform = http.Request.Query["request.platform"];
                return Results.Text(new JArray(account.Items.Select(i => new JObject { ["Id"] = i, ["Platform"] = platform }))
                    .ToString(Formatting.None), "application/json");
            });

            app.MapPost("/graphql", async (HttpContext http) =>
            {
                var account = Bearer(http);
                if (account == null) return Results.Unauthorized();
                var body = JObject.Parse(await new StreamReader(http.Request.Body).ReadToEndAsync());
                string nickname = (string)body["variables"]?["nickname"];
                // Parses no GraphQL. It checks only that the query text contains
                // requestNicknameChange and that the nickname is 1 to 20 letters or digits, then
                // sets it and answers APPROVED at once.
                if (!((string)body["query"] ?? "").Contains("requestNicknameChange") || string.IsNullOrWhiteSpace(nickname) ||
                    nickname.Length > 20 || !nickname.All(char.IsLetterOrDigit))
                    return Results.BadRequest(new JObject { ["errors"] = new JArray(new JObject { ["message"] = "invalid nickname" }) }.ToString());
                account.Nickname = nickname;
                return Json(new JObject
                {
                    ["data"] = new JObject
                    {
                        ["requestNicknameChange"] = new JObject { ["requestId"] = Guid.NewGuid().ToString(), ["status"] = "APPROVED" }
                    }
                });
            });
        }

        // ---- helpers ----

        Account AccountFor(HttpContext http, string acr, string childExperience, string loginHint)
        {
            Account account;
            if (acr == "flow:register" || acr == "flow:registerchild" || acr == "flow:autoregister")
            {
                bool adult = acr == "flow:register";
                var sub = Guid.NewGuid().ToString();
                account = new Account
                {
                    Sub = sub, Username = (acr == "flow:autoregister" ? "guest-" : "builder-") + sub.Substring(0, 8),
                    Name = "", Nickname = "Builder" + sub.Substring(0, 4), IsAdult = adult,
                    EmailVerified = adult || (acr == "flow:registerchild" && childExperience != "ANONYMOUSSIMPLE"), Country = "DK"
                };
                lock (_accounts) _accounts.Add(account);
            }
            else
            {
                account = (string.IsNullOrEmpty(loginHint) ? null : _accounts.FirstOrDefault(a => a.Username == loginHint && !a.Deleted))
                          ?? BrowserAccount(http) ?? _accounts.First(a => !a.Deleted);
            }

            var session = RandomToken();
            _browserSessions[session] = account;
            http.Response.Cookies.Append(SessionCookie, session);
            return account;
        }

        Account BrowserAccount(HttpContext http) =>
            http.Request.Cookies.TryGetValue(SessionCookie, out var s) && _browserSessions.TryGetValue(s, out var a) && !a.Deleted ? a : null;

        // The SDK's loopback listener on 127.0.0.1, or this service's own callback sink.
        bool AllowedRedirect(string uri) =>
            Uri.TryCreate(uri, UriKind.Absolute, out var u) &&
            ((u.Scheme == "http" && u.Host == "127.0.0.1") || uri == HttpBase + "api/v1/ReturnUrl/callbacksink/" + ClientId);

        static bool PkceMatches(Grant grant, string verifier)
        {
            if (string.IsNullOrEmpty(verifier)) return false;
            var expected = grant.Method == "S256" ? Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))) : verifier;
            return expected == grant.Challenge;
        }

        Account Bearer(HttpContext http)
        {
            string header = http.Request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Bearer ")) return null;
            var parts = header.Substring(7).Split('.');
            if (parts.Length != 3) return null;
            try
            {
                if (!_key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), FromBase64Url(parts[2]),
                        HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    return null;
                var claims = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
                if ((long)claims["exp"] <= DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return null;
                return _accounts.FirstOrDefault(a => a.Sub == (string)claims["sub"] && !a.Deleted);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        JObject TokenResponse(Account account, string nonce, int accessSeconds)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var id = new JObject
            {
                ["iss"] = HttpBase, ["aud"] = ClientId, ["sub"] = account.Sub, ["iat"] = now, ["exp"] = now + 3600,
                ["name"] = account.Name
            };
            if (nonce != null) id["nonce"] = nonce;
            var access = new JObject
            {
                ["iss"] = HttpBase, ["aud"] = "studio-api", ["client_id"] = ClientId, ["sub"] = account.Sub,
                ["scope"] = (string)_application["Scopes"], ["consents"] = new JArray(account.Consents), ["iat"] = now,
                ["exp"] = now + accessSeconds, ["jti"] = Guid.NewGuid().ToString("N")
            };
            var refresh = RandomToken();
            _refreshTokens[refresh] = account;
            SaveState();
            return new JObject
            {
                ["id_token"] = Jwt(id), ["access_token"] = Jwt(access), ["refresh_token"] = refresh,
                ["expires_in"] = accessSeconds, ["token_type"] = "Bearer", ["scope"] = (string)_application["Scopes"]
            };
        }

        // Keeps the signing key and the refresh tokens (by account) in the state file, if one was given.
        void SaveState()
        {
            if (_stateFile == null) return;
            lock (_refreshTokens)
            {
                var state = new JObject
                {
                    ["kid"] = _kid, ["key"] = _key.ExportRSAPrivateKeyPem(),
                    ["refresh_tokens"] = new JObject(_refreshTokens.Select(t => new JProperty(t.Key, t.Value.Sub)))
                };
                File.WriteAllText(_stateFile, state.ToString());
            }
        }

        string Jwt(JObject payload)
        {
            var header = new JObject { ["alg"] = "RS256", ["kid"] = _kid, ["typ"] = "JWT" };
            var signed = Base64Url(Encoding.UTF8.GetBytes(header.ToString(Formatting.None))) + "." +
                         Base64Url(Encoding.UTF8.GetBytes(payload.ToString(Formatting.None)));
            return signed + "." + Base64Url(_key.SignData(Encoding.ASCII.GetBytes(signed), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        // What a provider answers for response_mode=form_post: a page whose form the browser posts to the client.
        static IResult FormPost(string action, Dictionary<string, string> fields) =>
            Results.Content("<html><body onload=\"document.forms[0].submit()\"><form method=\"post\" action=\"" + WebUtility.HtmlEncode(action) + "\">" +
                            string.Concat(fields.Select(f => "<input type=\"hidden\" name=\"" + f.Key + "\" value=\"" + WebUtility.HtmlEncode(f.Value) + "\"/>")) +
                            "</form></body></html>", "text/html");

        static IResult Json(JObject o) => Results.Text(o.ToString(Formatting.None), "application/json");

        static IResult Error(string error) =>
            Results.Text(new JObject { ["error"] = error }.ToString(Formatting.None), "application/json", statusCode: 400);

        static string RandomToken() => Base64Url(RandomNumberGenerator.GetBytes(32));

        static string Base64Url(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        static byte[] FromBase64Url(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }

        static X509Certificate2 MakeCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(san.Build());
            using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
            return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pkcs12), null);
        }

        // A size x size PNG of one colour (8-bit RGB, stored deflate blocks through ZLibStream).
        static byte[] SolidPng(int size, byte r, byte g, byte b)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < size; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < size; x++) { raw.WriteByte(r); raw.WriteByte(g); raw.WriteByte(b); }
            }
            var packed = new MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(packed, System.IO.Compression.CompressionLevel.Optimal, true))
                raw.WriteTo(z);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BigEndian(header, 0, (uint)size);
            BigEndian(header, 4, (uint)size);
            header[8] = 8;
            header[9] = 2;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            png.Write(head);
            png.Write(data);
            uint crc = 0xFFFFFFFF;
            foreach (var x in head.Skip(4).Concat(data))
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var tail = new byte[4];
            BigEndian(tail, 0, crc ^ 0xFFFFFFFF);
            png.Write(tail);
        }

        static void BigEndian(byte[] b, int i, uint v)
        {
            b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v;
        }

        class Grant
        {
            public Account Account;
            public string RedirectUri, Nonce, Challenge, Method;
            public DateTime Expires;
        }

        class DeviceGrant
        {
            public string UserCode;
            public Account Account;
        }
    }
}
