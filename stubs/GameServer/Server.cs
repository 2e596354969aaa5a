// The game's server stand-in: HttpListener on 127.0.0.1 answering the config, identity, wallet and lasthero services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using LastHero.Network.Data;
using Network.Data;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Server
    {
        private const string ConfigPrefix = "/config/user/1.0/";
        private const string IdentityPrefix = "/identity/user/1.0/";
        private const string WalletPrefix = "/wallet/user/1.0/";
        private const string HeroPrefix = "/lasthero/user/1.0/";

        private readonly object _gate = new object();
        private readonly string _seedPath;
        private readonly GameContent _content;
        private readonly Random _random = new Random(1);
        private readonly Dictionary<string, Func<Call, object>> _routes = new Dictionary<string, Func<Call, object>>();
        private readonly HashSet<string> _issuedTokens = new HashSet<string>();
        private HttpListener _listener;
        private string _token;
        private bool _tokenExpired;

        public Server(int port, string seedPath = null)
        {
            Port = port;
            _seedPath = seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
            _content = new GameContent(Path.Combine(AppContext.BaseDirectory, "Content"));
            Account = Account.Load(_seedPath);

            AddCoreRoutes();
            AddPalaceRoutes();
            AddWorkbenchRoutes();
            AddMissionRoutes();
            AddShopRoutes();
        }

        public int Port { get; }

        // What the client's NetworkConfigManager.ConfigUrl should be set to.
        public string ConfigUrl => "http://127.0.0.1:" + Port + ConfigPrefix;

        // The one account; tests read it, or replace it to seed another.
        public Account Account { get; set; }

        // Test switches: the config service answers maintenance / update required.
        public bool Maintenance { get; set; }
        public bool UpdateRequired { get; set; }

        // Each request as "METHOD path status" (the command line prints them).
        public Action<string> Log { get; set; }

        // Test switch: the token the client holds is now expired (401 until it refreshes it).
        public void ExpireToken()
        {
            lock (_gate)
            {
                _tokenExpired = true;
            }
        }

        public void Start()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            var listener = _listener;
            Task.Run(() => Listen(listener));
        }

        public void Stop()
        {
            if (_listener == null)
            {
                return;
            }
            _listener.Close();
            _listener = null;
        }

        private async Task Listen(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Log?.Invoke("Failed to answer: " + e.Message);
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var call = new Call();
            AddFields(call, request.Url.Query);
            if (request.HasEntityBody)
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    AddFields(call, reader.ReadToEnd());
                }
            }

            var status = 200;
            string body;
            lock (_gate)
            {
                try
                {
                    body = Json.Write(Route(request.Url.AbsolutePath, request.Headers["X-Access-Token"], call));
                }
                catch (ServerError e)
                {
                    status = e.Status;
                    body = Json.Write(e.ToMessage());
                }
                catch (Exception e)
                {
                    Log?.Invoke(e.ToString());
                    status = 500;
                    body = Json.Write(new ErrorMessage { errorCode = -1, description = e.GetType().Name + ": " + e.Message });
                }
            }

            Log?.Invoke(request.HttpMethod + " " + request.Url.AbsolutePath + " " + status);
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static void AddFields(Call call, string encoded)
        {
            var fields = HttpUtility.ParseQueryString(encoded.TrimStart('?'));
            foreach (string key in fields.AllKeys)
            {
                if (key != null)
                {
                    call.Fields[key] = fields[key];
                }
            }
        }

        private object Route(string path, string token, Call call)
        {
            if (path.StartsWith(ConfigPrefix))
            {
                return ConfigService(path.Substring(ConfigPrefix.Length));
            }
            if (path.StartsWith(IdentityPrefix))
            {
                return IdentityService(path.Substring(IdentityPrefix.Length), call);
            }
            if (path.StartsWith(WalletPrefix) || path.StartsWith(HeroPrefix))
            {
                if (token == null || token != _token || _tokenExpired)
                {
                    throw new ServerError(401, Errors.Unauthorized, "Unknown or expired token");
                }
                var service = path.StartsWith(WalletPrefix) ? "wallet:" : "";
                var rest = path.Substring(path.StartsWith(WalletPrefix) ? WalletPrefix.Length : HeroPrefix.Length);
                foreach (var route in _routes)
                {
                    if (Matches(route.Key, service + rest, call))
                    {
                        return route.Value(call);
                    }
                }
            }
            throw new ServerError(404, Errors.NotFound, "No such path " + path);
        }

        // A route pattern's "{id}" takes any one segment of the path.
        private static bool Matches(string pattern, string path, Call call)
        {
            var parts = pattern.Split('/');
            var segments = path.TrimEnd('/').Split('/');
            if (parts.Length != segments.Length)
            {
                return false;
            }
            string id = null;
            for (var i = 0; i < parts.Length; i++)
            {
                if (parts[i] == "{id}")
                {
                    id = Uri.UnescapeDataString(segments[i]);
                }
                else if (parts[i] != segments[i])
                {
                    return false;
                }
            }
            call.Id = id;
            return true;
        }

        private object ConfigService(string path)
        {
            var availability = new AvailabilityData { maintenance = Maintenance, updateRequired = UpdateRequired };
            switch (path)
            {
                case "config":
                    return new ConfigurationData
                    {
                        availability = availability,
                        clusters = new List<ClusterData>
                        {
                            new ClusterData
                            {
                                region = "global",
                                services = new List<ServiceUrlData>
                                {
                                    Service("identity", IdentityPrefix),
                                    Service("wallet", WalletPrefix),
                                    Service("lasthero", HeroPrefix)
                                }
                            }
                        }
                    };
                case "checkavailability":
                    return availability;
            }
            throw new ServerError(404, Errors.NotFound, "No such path " + path);
        }

        private ServiceUrlData Service(string name, string uri)
        {
            return new ServiceUrlData { serviceName = name, proto = "http", host = "127.0.0.1", port = Port, uri = uri };
        }

        private object IdentityService(string path, Call call)
        {
            switch (path)
            {
                case "auth/social":
                    call.Field("social_id");
                    call.Field("unique_id");
                    return NewToken();
                case "token/refresh":
                    if (!_issuedTokens.Contains(call.Field("token")))
                    {
                        throw new ServerError(401, Errors.Unauthorized, "Unknown token");
                    }
                    return NewToken();
            }
            throw new ServerError(404, Errors.NotFound, "No such path " + path);
        }

        private AuthMessage NewToken()
        {
            _token = Guid.NewGuid().ToString("N");
            _tokenExpired = false;
            _issuedTokens.Add(_token);
            return new AuthMessage { token = _token, accountId = Account.palace.accountId, profileId = Account.palace.accountId };
        }

        private static DateTime Now => DateTime.UtcNow;

        private void AddCoreRoutes()
        {
            _routes["wallet:wallet"] = call => Account.wallet;
            _routes["wallet:donate"] = call =>
            {
                foreach (var amount in call.Json<List<CurrencyAmount>>("currencies"))
                {
                    Give(amount);
                }
                return Account.wallet;
            };
            _routes["time"] = call => new TimeData { time = Now };
            _routes["config"] = call => new NodeConfig { developerNode = true };
            _routes["start"] = call =>
            {
                RefreshVisitors();
                return Account.StartData();
            };
            _routes["resourcedb/{id}"] = ResourceTables;
            _routes["profile"] = call => new ProfileData { id = Account.palace.accountId, name = Account.palace.name };
            _routes["parameters"] = call => Account.parameters;
            _routes["parameters/set"] = call =>
            {
                foreach (var pair in call.Json<Dictionary<string, string>>("parameters"))
                {
                    Account.parameters[pair.Key] = pair.Value;
                }
                return true;
            };
            _routes["parameters/delete"] = call =>
            {
                foreach (var key in call.Json<List<string>>("keys"))
                {
                    Account.parameters.Remove(key);
                }
                return true;
            };
            _routes["debug/deleteaccount"] = call =>
            {
                Account = Account.Load(_seedPath);
                return true;
            };
            _routes["debug/donatetime"] = call =>
            {
                PassTime(call.Int("seconds"));
                return true;
            };
        }

        // The server's versions of the content's items (DatabaseSyncManager), as ResourceDatabase<T> of the client's shapes.
        private object ResourceTables(Call call)
        {
            if (call.Id == ChestResource.GetMetaGuid())
            {
                return new ResourceDatabase<JObject>(call.Id, Items("ChestDatabase", "Items").Select(chest => new JObject
                {
                    ["rewardResources"] = new JArray(List(chest["RewardResources"]).Select(reward => new JObject
                    {
                        ["resource"] = _content.IdOf(reward["resource"]),
                        ["min"] = reward["min"],
                        ["max"] = reward["max"],
                        ["chance"] = reward["chance"] ?? 100
                    })),
                    ["rewardCurrency"] = chest["RewardCurrency"] ?? new JArray(),
                    ["minResourceItems"] = chest["MinResourceItems"],
                    ["maxResourceItems"] = chest["MaxResourceItems"],
                    ["level"] = chest["Level"],
                    ["price"] = chest["Price"],
                    ["guid"] = chest.Id
                }).ToList());
            }
            if (call.Id == WorkbenchResource.GetMetaGuid())
            {
                return new ResourceDatabase<JObject>(call.Id, Items("Workbenches", "workbenches").Select(bench => new JObject
                {
                    ["goldCapacity"] = bench["GoldCapacity"],
                    ["goldProduceSpeed"] = bench["GoldProduceSpeed"],
                    ["production"] = new JArray(_content.List(bench["Production"]).Select(r => r.Id)),
                    ["level"] = bench["Level"],
                    ["price"] = bench["Price"],
                    ["guid"] = bench.Id
                }).ToList());
            }
            if (call.Id == IAPTableResource.GetMetaGuid())
            {
                return new ResourceDatabase<JObject>(call.Id, _content.OfType<IAPTableItem>().Select(table => new JObject
                {
                    ["items"] = new JArray(List(table["Items"]).Select(item => new JObject
                    {
                        ["productId"] = item["ProductId"],
                        ["consumable"] = item["Consumable"],
                        ["enabled"] = item["Enabled"] ?? true,
                        ["currencies"] = item["Currencies"]
                    })),
                    ["guid"] = table.Id,
                    ["prefabName"] = table.Name
                }).ToList());
            }
            throw new ServerError(404, Errors.NotFound, "No resource database " + call.Id);
        }

        // The items a database asset's list field names.
        private List<Asset> Items(string database, string field)
        {
            var asset = _content.Named(database);
            return asset == null ? new List<Asset>() : _content.List(asset[field]);
        }

        private static IEnumerable<JToken> List(JToken array)
        {
            return array == null || array.Type != JTokenType.Array ? Enumerable.Empty<JToken>() : array.Children();
        }
    }
}
