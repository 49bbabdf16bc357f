// Stand-in for the app's REST API (auth, search, device, notification, password, weather, image and identity services):
// a Kestrel server on 127.0.0.1 at a free port, started in-process, answering from data.json and what callers stored
// (kept in a store file, in the phone's data folder, when one is given).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SmartServiceApi
{
    public sealed class ApiServer : IDisposable
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] FilterNames = { "anyalarm", "criticalalarm", "noncriticalalarm", "running", "notrunning", "incommission", "offline" };
        const string ShowAll = "Show All";

        readonly Data data;
        readonly List<Device> devices;
        readonly Dictionary<string, int> metricIds;
        readonly Stored stored = new Stored();
        readonly string storeFile;
        readonly object gate = new object();
        readonly WebApplication app;
        int inFlight;

        /// <summary>http://127.0.0.1:port, no trailing slash.</summary>
        public string BaseUrl { get; }

        /// <summary>Requests being served right now.</summary>
        public int InFlight => Volatile.Read(ref inFlight);

        /// <summary>The push registration stored for a phone's device id, or null (nothing in the API reads it back).</summary>
        public JObject PushRegistration(string deviceId) { lock (gate) return stored.PushRegistrations.TryGetValue(deviceId, out var r) ? r : null; }

        /// <summary>Port 0 takes a free port; a restart passes the port it had, so the app's address stays valid. A store file
        /// keeps what callers stored and is read back on the next start.</summary>
        public static ApiServer Start(string dataFile = null, int port = 0, string storeFile = null) =>
            new ApiServer(dataFile ?? Path.Combine(Path.GetDirectoryName(typeof(ApiServer).Assembly.Location), "data.json"), port, storeFile);

        ApiServer(string dataFile, int port, string storeFile)
        {
            data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(dataFile));
            this.storeFile = storeFile;
            if (storeFile != null && File.Exists(storeFile))
                JsonConvert.PopulateObject(File.ReadAllText(storeFile), stored);
            foreach (var u in data.Users)
                if (stored.Identities.TryGetValue(u.Identity.Login, out var identity))
                    u.Identity = identity;
            devices = BuildDevices();
            metricIds = data.Metrics.Keys.Select((k, i) => (k, i)).ToDictionary(p => p.k, p => p.i + 1);
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            app = builder.Build();
            app.Use(async (ctx, next) =>
            {
                Interlocked.Increment(ref inFlight);
                try { await next(); }
                finally { Interlocked.Decrement(ref inFlight); }
            });
            foreach (var r in Routes())
                app.MapMethods(r.Path, r.Verbs.Split(','), (RequestDelegate)(ctx => Serve(ctx, r.Anonymous, r.Handle)));
            app.StartAsync().GetAwaiter().GetResult();
            BaseUrl = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');
        }

        (string Verbs, string Path, bool Anonymous, Func<Call, object> Handle)[] Routes() => new (string, string, bool, Func<Call, object>)[]
        {
            // verbs      path under BaseUrl (query parameters read by the handler)                  anonymous  handler
            ("GET",      "/auth/user/GetUserV1",                        /* user, platform */            false, GetUser),
            ("GET,POST", "/auth/user/updateV1",                         /* login,name,email,language,units,mobile */ false, UpdateUser),
            ("GET",      "/auth/userprefs/getNotificationPref",         /* login, securable */          false, GetNotificationPref),
            ("POST",     "/auth/userprefs/addNotificationPref",         /* NotificationSubscription */  false, AddNotificationPref),
            ("GET",      "/search/search/devicev1",                     /* query,filter,tenant,pageSize,pageIndex,subscribedChillers */ false, Search),
            ("GET",      "/device/deviceCoordinates",                   /* id (device id or serial) */  false, Coordinates),
            ("GET",      "/device/deviceAlarmHistory/{serial}",         /* days, lang */                false, AlarmHistory),
            ("GET",      "/device/{id:int}/alarms/{kind}/{arg}",        /* kind d|t|a, arg = days */    false, Alarms),
            ("GET",      "/device/{id:int}/detail",                     /* mainPageMetric */            false, Detail),
            ("GET",      "/device/{id:int}/subsystem",                                                  false, Subsystems),
            ("GET",      "/device/{id:int}/series/{resolution}",        /* metrics=a,b; daily|15min */  false, Series),
            ("GET,POST", "/device/registration/device/existing/{id:int}",                              false, Registration),
            ("GET,POST", "/b2bsmartmobile/registration",                /* UserName,DeviceId,DeviceToken,DeviceType,OSVersion */ false, RegisterPush),
            ("GET",      "/pwdservice/api/PasswordMgmt/getaccesscode/{id:int}/{type}",                 false, c => Secret(c, true)),
            ("GET",      "/pwdservice/api/PasswordMgmt/getservicepassword/{id:int}/{type}",            false, c => Secret(c, false)),
            ("GET",      "/passwordmanagement/generatedevicePassword",  /* code */                      false, GeneratePassword),
            ("GET",      "/weather/conditions/q",                       /* p1 = lat,lon */              false, Conditions),
            ("GET",      "/weather/hourly10day/q",                      /* p1 = lat,lon */              false, Forecast),
            ("GET",      "/image/{name}",                               /* subscription-key */          true,  Image),
            ("GET",      "/identity/userrequest/usercheck/{email}/{oid}",                               false, UserCheck),
            ("GET",      "/identity/userrequest/entity",                                                true,  c => data.Entities),
            ("POST",     "/identity/userrequest/registerV1",            /* UserRegistrationModel */     true,  RegisterUser),
        };

        async Task Serve(HttpContext ctx, bool anonymous, Func<Call, object> handle)
        {
            var call = new Call { Http = ctx, Email = Caller(ctx.Request) };
            if (HttpMethods.IsPost(ctx.Request.Method))
                call.Body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            object result;
            string json = null;
            lock (gate)
            {
                call.User = FindUser(call.Email);
                if (!anonymous && call.Email == null)
                    result = new Err(401, "Missing or unreadable bearer token.");
                else if (!anonymous && call.User == null)
                    result = new Err(403, $"Unknown user {call.Email}.");
                else
                {
                    try { result = handle(call); }
                    catch (JsonException e) { result = new Err(400, e.Message); }
                }
                if (!(result is Err || result is byte[] || result is string))
                    json = JsonConvert.SerializeObject(result);
            }
            var res = ctx.Response;
            switch (result)
            {
                case Err e:
                    res.StatusCode = e.Status;
                    res.ContentType = "text/plain; charset=utf-8";
                    await res.WriteAsync(e.Text);
                    break;
                case byte[] png:
                    res.ContentType = "image/png";
                    await res.Body.WriteAsync(png);
                    break;
                case string text:
                    res.ContentType = "text/plain; charset=utf-8";
                    await res.WriteAsync(text);
                    break;
                default:
                    res.ContentType = "application/json; charset=utf-8";
                    await res.WriteAsync(json);
                    break;
            }
        }

        /// <summary>emails[0] of the bearer token's (unsigned JWT) payload, or null.</summary>
        static string Caller(HttpRequest request)
        {
            var auth = request.Headers.Authorization.ToString();
            if (!auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return null;
            var parts = auth.Substring(7).Trim().Split('.');
            if (parts.Length < 2)
                return null;
            try
            {
                var p = parts[1].Replace('-', '+').Replace('_', '/');
                var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(p.PadRight(p.Length + (4 - p.Length % 4) % 4, '='))));
                var emails = claims["emails"];
                var email = (string)(emails is JArray a ? a.FirstOrDefault() : emails);
                return string.IsNullOrEmpty(email) ? null : email;
            }
            catch (Exception)
            {
                return null;
            }
        }

        List<Device> BuildDevices()
        {
            var list = new List<Device>(data.Devices);
            var t = data.Template;
            foreach (var fill in t.Fill)
                for (int i = 0, id = fill.FirstId; list.Count(d => d.Tenant == fill.Tenant) < fill.Total; i++, id++)
                {
                    var site = t.Sites[i % t.Sites.Count];
                    var model = t.Models.Keys.ElementAt(i % t.Models.Count);
                    list.Add(new Device
                    {
                        DeviceId = id, Tenant = fill.Tenant, SerialNumber = $"{fill.SerialPrefix}-{model.Split('-')[0]}-{id}", Model = model,
                        ChillerType = t.Models[model], CustomerName = site.CustomerName, DeviceAddress = site.DeviceAddress,
                        DeviceLocationName = site.DeviceLocationName, Latitude = Math.Round(site.Latitude + i * 0.0007, 4),
                        Longitude = Math.Round(site.Longitude - i * 0.0005, 4), GatewayType = t.GatewayType, Running = (i + 1) % t.NotRunningEvery != 0
                    });
                }
            foreach (var d in list)
            {
                var values = new Dictionary<string, string>(data.Defaults.Values);
                foreach (var kv in (d.Running ? d.Values : data.Defaults.StoppedValues.Concat(d.Values)))
                    values[kv.Key] = kv.Value;
                d.Values = values;
                d.Main ??= data.Defaults.Main;
                d.Kpi ??= data.Defaults.Kpi;
                d.Subsystems ??= data.Defaults.Subsystems;
            }
            return list;
        }

        User FindUser(string login) =>
            login == null ? null : data.Users.FirstOrDefault(u => u.Identity.Login.Equals(login, StringComparison.OrdinalIgnoreCase));

        IEnumerable<Device> Visible(User u) => devices.Where(d => u.Tenants.Contains(d.Tenant));

        Device VisibleDevice(Call c, string id) => int.TryParse(id, out var n) ? Visible(c.User).FirstOrDefault(d => d.DeviceId == n) : null;

        Device VisibleSerial(Call c, string serial) =>
            Visible(c.User).FirstOrDefault(d => d.SerialNumber.Equals(serial ?? "", StringComparison.OrdinalIgnoreCase));

        static Err NotFound(string what) => new Err(404, what + " not found.");

        static bool HasAlarm(Device d) => d.Alarms.Count > 0;

        static bool Critical(Device d) => d.Alarms.Any(a => a.ActualVal == "Alarm");

        string Color(Device d) => data.Colors[!d.Online ? "offline" : Critical(d) ? "critical" : HasAlarm(d) ? "alert"
            : d.InCommission ? "inCommission" : d.Running ? "running" : "notRunning"];

        string AlarmColor(Device d, Func<Alarm, bool> on)
        {
            var hits = d.Alarms.Where(on).ToList();
            return hits.Count == 0 ? null : data.Colors[hits.Any(a => a.ActualVal == "Alarm") ? "critical" : "alert"];
        }

        static string Val(Device d, string s) => d.Online && d.Values.TryGetValue(s, out var v) ? v : "";

        static double? Num(Device d, string s) =>
            double.TryParse(Val(d, s), NumberStyles.Float, Inv, out var v) && double.IsFinite(v) ? v : (double?)null;

        static DateTime LastSeen(Device d) => DateTime.Now.AddMinutes(-d.LastSeenMinutes);

        static string Stamp(DateTime t) => t.ToString("M/dd/yy h:mm tt", Inv);

        static string ImageName(Device d, string size) => $"{d.Model.Split('-')[0]}_{size}.png";

        object Metric(Device d, string s, string flags = "")
        {
            var m = data.Metrics[s];
            return new
            {
                MetricId = d.DeviceId * 100 + metricIds[s], d.DeviceId, m.Name, ShortName = s, m.Units, Val = Val(d, s), m.MaxValLimit, m.Type,
                m.DataTypeName, DisplayOnSummary = d.Gauges && flags.Contains('D'), GraphOnSummary = flags.Contains('G'),
                MetricTextColor = AlarmColor(d, a => a.Short == s) ?? data.Colors["regular"]
            };
        }

        object GetUser(Call c)
        {
            var u = FindUser(c.Q("user") ?? c.Email);
            if (u == null)
                return NotFound("User " + c.Q("user"));
            var platform = c.Q("platform") ?? "android";
            var store = data.AppVersion[platform] as JObject;
            return new
            {
                u.Identity, u.Roles, Tenants = u.Tenants.ToDictionary(t => t, t => data.Tenants[t]), u.Permissions,
                AppVersionInfo = new
                {
                    platform,
                    latestVersion = u.LatestVersion ?? (string)data.AppVersion["latestVersion"],
                    minimumVersion = u.MinimumVersion ?? (string)data.AppVersion["minimumVersion"],
                    storeURL = (string)store?["storeURL"],
                    directURL = (string)store?["directURL"]
                }
            };
        }

        object UpdateUser(Call c)
        {
            var login = c.Q("login") ?? c.Email;
            string language = c.Q("language"), units = c.Q("units"), mobile = c.Q("mobile") ?? "";
            if (!login.Equals(c.Email, StringComparison.OrdinalIgnoreCase))
                return new Err(403, "Users may only update their own preferences.");
            if (language != "en" && language != "zh")
                return new Err(400, $"Unsupported language '{language}'.");
            if (units != "Imperial" && units != "Metric")
                return new Err(400, $"Unsupported units '{units}'.");
            if (mobile != "" && !Regex.IsMatch(mobile, @"^\+[1-9]\d{1,14}$"))
                return new Err(400, $"Invalid mobile number '{mobile}'.");
            var identity = c.User.Identity;
            identity.language = language;
            identity.Units = units;
            identity.Mobile = mobile;
            if (!string.IsNullOrEmpty(c.Q("name")))
                identity.Name = c.Q("name");
            if (!string.IsNullOrEmpty(c.Q("email")))
                identity.Email = c.Q("email");
            stored.Identities[identity.Login] = identity;
            Save();
            return true;
        }

        object GetNotificationPref(Call c)
        {
            var login = c.Q("login") ?? c.Email;
            var d = VisibleSerial(c, c.Q("securable"));
            if (d == null)
                return NotFound("Device " + c.Q("securable"));
            if (stored.NotificationPrefs.TryGetValue(login + "|" + d.SerialNumber, out var saved))
                return saved;
            var pref = (JObject)data.NotificationDefaults.DeepClone();
            pref["SubscribedEmail"] = FindUser(login)?.Identity.Email ?? login;
            pref["LoginEmail"] = login;
            pref["BusinessKey"] = d.SerialNumber;
            return pref;
        }

        object AddNotificationPref(Call c)
        {
            var pref = JObject.Parse(c.Body ?? "");
            if (string.IsNullOrEmpty((string)pref["LoginEmail"]))
                pref["LoginEmail"] = c.Email;
            var d = VisibleSerial(c, (string)pref["BusinessKey"]);
            if (d == null)
                return NotFound("Device " + pref["BusinessKey"]);
            stored.NotificationPrefs[pref["LoginEmail"] + "|" + d.SerialNumber] = pref;
            Save();
            return true;
        }

        object Search(Call c)
        {
            var u = c.User;
            string query = c.Q("query") ?? "", filter = (c.Q("filter") ?? "").ToLowerInvariant(), tenant = c.Q("tenant") ?? "";
            if (tenant.Contains('%'))
                tenant = Uri.UnescapeDataString(tenant);
            if (int.TryParse(filter, out var f) && f >= 0 && f < FilterNames.Length)
                filter = FilterNames[f];
            Func<Device, bool> match = filter switch
            {
                "" => d => true,
                "anyalarm" => HasAlarm,
                "criticalalarm" => Critical,
                "noncriticalalarm" => d => HasAlarm(d) && !Critical(d),
                "running" => d => d.Running,
                "notrunning" => d => !d.Running,
                "incommission" => d => d.InCommission,
                "offline" => d => !d.Online,
                _ => null
            };
            if (match == null)
                return new Err(400, $"Unknown filter '{filter}'.");
            bool subscribed = string.Equals(c.Q("subscribedChillers"), "true", StringComparison.OrdinalIgnoreCase);
            int pageSize = int.TryParse(c.Q("pageSize"), out var ps) ? ps : 100, pageIndex = int.TryParse(c.Q("pageIndex"), out var pi) ? pi : 0;
            var found = Visible(u)
                .Where(d => tenant == "" || tenant == ShowAll || d.Tenant.Equals(tenant, StringComparison.OrdinalIgnoreCase)
                            || data.Tenants[d.Tenant].Equals(tenant, StringComparison.OrdinalIgnoreCase))
                .Where(d => !subscribed || u.SubscribedDevices.Contains(d.SerialNumber))
                .Where(d => new[] { d.SerialNumber, d.Model, d.DeviceAddress, d.CustomerName }.Any(s => s.Contains(query, StringComparison.OrdinalIgnoreCase)))
                .Where(match)
                .OrderBy(d => d.CustomerName, StringComparer.Ordinal).ThenBy(d => d.SerialNumber, StringComparer.Ordinal).ToList();

            // pageIndex is the offset of the first device (the app passes 0, 100, 200 ...); a site spanning pages repeats its group.
            var groups = new List<object>();
            string key = null;
            List<object> rows = null;
            foreach (var d in found.Skip(pageIndex).Take(pageSize))
            {
                var k = d.CustomerName + "~*" + d.Tenant;
                if (k != key)
                {
                    key = k;
                    rows = new List<object>();
                    groups.Add(new { Key = k, Devices = rows });
                }
                rows.Add(new
                {
                    d.DeviceId, StatusIconColor = Color(d), d.Latitude, d.Longitude, Address = d.DeviceAddress, d.SerialNumber, d.Model,
                    LastUpdated = Stamp(LastSeen(d))
                });
            }
            var alarmed = found.Where(HasAlarm).ToList();
            return new
            {
                GroupedDevices = groups,
                Statuses = new[]
                {
                    Count("AnyAlarm", found, HasAlarm), Count("CriticalAlarm", alarmed, Critical), Count("ChillerRunning", found, d => d.Running),
                    Count("ChillerOnline", found, d => d.Online), Count("ChillerInCommission", found, d => d.InCommission)
                }
            };
        }

        /// <summary>Counts of true and false over the set; a value with no devices is left out.</summary>
        static object Count(string name, List<Device> set, Func<Device, bool> test) => new
        {
            StatusName = name,
            StatusValues = set.GroupBy(test).OrderByDescending(g => g.Key).Select(g => new { StatusValue = g.Key, StatusCount = g.Count() }).ToList()
        };

        object Coordinates(Call c)
        {
            var d = VisibleDevice(c, c.Q("id")) ?? VisibleSerial(c, c.Q("id"));
            if (d == null)
                return NotFound("Device " + c.Q("id"));
            return new { d.DeviceId, d.SerialNumber, d.Latitude, d.Longitude, d.DeviceAddress, d.DeviceLocationName };
        }

        object Detail(Call c)
        {
            var d = VisibleDevice(c, c.R("id"));
            if (d == null)
                return NotFound("Device " + c.R("id"));
            return new
            {
                d.DeviceId, ChillerId = d.DeviceId, d.SerialNumber, d.Model, d.ChillerType, d.CustomerName, d.DeviceAddress, d.DeviceLocationName,
                d.Latitude, d.Longitude, StatusIconColor = Color(d), IsOnline = d.Online, HasAlarm = HasAlarm(d), StartStop = d.Running ? "Start" : "Stop",
                d.GatewayType, d.IsEvapTransInstalled, d.IsCondTransInstalled, d.IsSpecialPasswordEnabled, d.IsSpecialCustomer,
                SmImageUrl = ImageName(d, "sm"), LgImageUrl = ImageName(d, "lg"), SvgUrl = "", LastUpdateDateTime = Stamp(LastSeen(d)),
                CoolerEnteringTemp = Num(d, "ecwt"), CoolerLeavingTemp = Num(d, "lcwt"), CondenserEnteringTemp = Num(d, "ecdwt"),
                CondenserLeavingTemp = Num(d, "lcdwt"), CoolerControlPointTemp = Num(d, "controlPoint"),
                CirAFanDriveFrequency = Num(d, "cirAFanHz"), CirBFanDriveFrequency = Num(d, "cirBFanHz"),
                ComfortIndex = Num(d, "comfortIndex") ?? 0, PerformanceIndex = Num(d, "kwTon") ?? 0, Load = Num(d, "load") ?? 0,
                CalculatedLoad = Num(d, "calcLoad") ?? 0,
                MainPageMetrics = c.Q("mainPageMetric") == "false" ? new List<object>() : d.Main.Select(m => Metric(d, m.Key, m.Value)).ToList(),
                DeviceKpiMetrics = d.Kpi.Select(s => Metric(d, s)).ToList(),
                Alarms = AlarmList(d, "a", null)
            };
        }

        object Subsystems(Call c)
        {
            var d = VisibleDevice(c, c.R("id"));
            if (d == null)
                return NotFound("Device " + c.R("id"));
            return d.Subsystems.Select(s => new
            {
                Name = s.Key,
                StatusIconColor = AlarmColor(d, a => s.Value.Contains(a.Short)) ?? data.Colors[!d.Online ? "offline" : d.Running ? "running" : "notRunning"],
                Metrics = s.Value.Select(m => Metric(d, m)).ToList()
            }).ToList();
        }

        object Alarms(Call c)
        {
            var d = VisibleDevice(c, c.R("id"));
            var kind = c.R("kind").ToLowerInvariant();
            if (d == null)
                return NotFound("Device " + c.R("id"));
            if (kind != "d" && kind != "t" && kind != "a")
                return new Err(400, $"Unknown alarm set '{kind}'.");
            return AlarmList(d, kind, int.TryParse(c.R("arg"), out var days) ? days : (int?)null);
        }

        /// <summary>AlarmModel list, newest first; kind d/t selects type D/T, a all; days limits the age when given.</summary>
        static List<object> AlarmList(Device d, string kind, int? days) => d.Alarms
            .Where(a => kind == "a" || a.Type.Equals(kind, StringComparison.OrdinalIgnoreCase))
            .Where(a => days == null || a.HoursAgo <= days * 24)
            .OrderBy(a => a.HoursAgo)
            .Select(a => (object)new
            {
                type = a.Type, metric = a.Metric, minVal = a.MinVal, maxVal = a.MaxVal, targetVal = a.TargetVal, actualVal = a.ActualVal,
                eventDate = DateTimeOffset.Now.AddHours(-a.HoursAgo)
            })
            .ToList();

        object AlarmHistory(Call c)
        {
            var d = VisibleSerial(c, c.R("serial"));
            if (d == null)
                return NotFound("Device " + c.R("serial"));
            int days = int.TryParse(c.Q("days"), out var n) ? n : 7;
            bool zh = (c.Q("lang") ?? "").StartsWith("zh", StringComparison.OrdinalIgnoreCase);
            var types = data.AlarmTypes[zh ? "zh" : "en"];
            return d.History.Where(h => h.HoursAgo <= days * 24).OrderBy(h => h.HoursAgo).Select(h => new
            {
                AlertAlarmDateTime = DateTimeOffset.Now.AddHours(-h.HoursAgo), alertalarmtype = types[h.Type], description = zh ? h.Zh : h.En
            }).ToList();
        }

        object Series(Call c)
        {
            var d = VisibleDevice(c, c.R("id"));
            var resolution = c.R("resolution");
            if (d == null)
                return NotFound("Device " + c.R("id"));
            if (resolution != "daily" && resolution != "15min")
                return new Err(400, $"Unknown resolution '{resolution}'.");
            var known = d.Main.Keys.Concat(d.Kpi).Concat(d.Subsystems.Values.SelectMany(v => v)).ToHashSet();
            var shorts = (c.Q("metrics") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Where(known.Contains).Distinct();
            bool daily = resolution == "daily";
            var step = daily ? TimeSpan.FromDays(1) : TimeSpan.FromMinutes(15);
            var now = DateTime.Now;
            var last = daily ? now.Date : new DateTime(now.Ticks - now.Ticks % step.Ticks, now.Kind);
            int count = daily ? d.HistoryDays : Math.Min(48, d.HistoryDays * 24) * 4;
            return shorts.Select(s => new
            {
                Metric = data.Metrics[s].Name,
                HistoricalDetails = Enumerable.Range(0, count).Select(i => last - step * (count - 1 - i)).Select(t => new
                {
                    dateTime = t, Value = Point(d, s, t, daily ? 168 : 24), Unit = data.Metrics[s].Units,
                    Day = t.ToString(daily ? "ddMMM" : "ddMMM hh:mm tt", Inv)
                }).ToList()
            }).ToList();
        }

        /// <summary>The metric's current value swung by a sine over the period (hours), phase from its short name.</summary>
        string Point(Device d, string s, DateTime t, double periodHours)
        {
            var v = d.Values.TryGetValue(s, out var x) ? x : "";
            if (!double.TryParse(v, NumberStyles.Float, Inv, out var n) || !double.IsFinite(n))
                return v;
            double phase = s.Sum(ch => (int)ch) % periodHours;
            return Math.Round(n * (1 + data.SeriesSwing * Math.Sin(2 * Math.PI * (t.Ticks / (double)TimeSpan.TicksPerHour + phase) / periodHours)), 2).ToString(Inv);
        }

        object Registration(Call c)
        {
            var d = VisibleDevice(c, c.R("id"));
            return d == null ? NotFound("Device " + c.R("id")) : new { d.GatewayType };
        }

        /// <summary>Stores the phone's push registration; answers the user's id (the same for every phone of that user).</summary>
        object RegisterPush(Call c)
        {
            var deviceId = c.Q("DeviceId");
            if (string.IsNullOrEmpty(deviceId))
                return new Err(400, "DeviceId is required.");
            stored.PushRegistrations[deviceId] = new JObject
            {
                ["Login"] = c.User.Identity.Login, ["UserName"] = c.Q("UserName"), ["DeviceToken"] = c.Q("DeviceToken"),
                ["DeviceType"] = c.Q("DeviceType"), ["OSVersion"] = c.Q("OSVersion")
            };
            Save();
            return c.User.UserId;
        }

        /// <summary>Access code (6 digits) or service/factory password (8 characters) of a device for today.</summary>
        object Secret(Call c, bool accessCode)
        {
            var d = VisibleDevice(c, c.R("id"));
            var type = c.R("type").ToLowerInvariant();
            if (d == null)
                return NotFound("Device " + c.R("id"));
            if (type != "service" && type != "factory")
                return new Err(400, $"Unknown access type '{type}'.");
            var permission = accessCode ? "specialcustomer" + type + "password" : type + "passwordmanagement";
            if (!c.User.Permissions.Contains(permission))
                return new Err(403, $"Permission {permission} required.");
            var hash = Hash($"{(accessCode ? "access" : "password")}|{d.DeviceId}|{type}|{DateTime.UtcNow.ToString("yyyy-MM-dd", Inv)}");
            return new { ErrorCode = 0, Password = accessCode ? (BitConverter.ToUInt32(hash, 0) % 1000000).ToString("D6", Inv) : Code(hash, 8) };
        }

        /// <summary>A valid code is 8-16 letters or digits starting with a letter; else ErrorCode 101 (length/characters) or 102 (first character).</summary>
        object GeneratePassword(Call c)
        {
            var p = c.User.Permissions;
            if (!p.Contains("servicepasswordmanagement") && !p.Contains("factorypasswordmanagement"))
                return new Err(403, "Password management permission required.");
            var code = c.Q("code") ?? "";
            int error = !Regex.IsMatch(code, "^[A-Za-z0-9]{8,16}$") ? 101 : !char.IsLetter(code[0]) ? 102 : 0;
            return new
            {
                ErrorCode = error,
                Password = error == 0 ? Code(Hash($"device|{code.ToUpperInvariant()}|{DateTime.UtcNow.ToString("yyyy-MM-dd", Inv)}"), 10) : null
            };
        }

        static byte[] Hash(string s) => SHA256.HashData(Encoding.UTF8.GetBytes(s));

        static string Code(byte[] hash, int length) => new string(hash.Take(length).Select(b => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[b % 32]).ToArray());

        object Conditions(Call c)
        {
            if (!Place(c, out var lat, out var lon))
                return new Err(400, "p1 must be 'latitude,longitude'.");
            var local = DateTime.UtcNow.AddHours(lon / 15);
            double f = TempF(lat, lon, local.Date, local.TimeOfDay.TotalHours);
            var sky = Sky(lat, lon, local.Date, f);
            return new
            {
                temp_f = f.ToString("0.0", Inv), temp_c = ((f - 32) * 5 / 9).ToString("0.0", Inv), weather = sky.Text, icon_url = IconUrl(sky),
                relative_humidity = $"{Math.Round(55 + 30 * SkyValue(lat, lon, local.Date))}%"
            };
        }

        /// <summary>Ten days (today first) of WeatherForecastModel, in °F.</summary>
        object Forecast(Call c)
        {
            if (!Place(c, out var lat, out var lon))
                return new Err(400, "p1 must be 'latitude,longitude'.");
            var today = DateTime.UtcNow.AddHours(lon / 15).Date;
            return Enumerable.Range(0, 10).Select(i => today.AddDays(i)).Select(day => new
            {
                DayName = day.DayOfWeek.ToString(), Date = day.ToString("yyyy-MM-dd", Inv),
                HighTemp = (int)Math.Round(TempF(lat, lon, day, 15)), LowTemp = (int)Math.Round(TempF(lat, lon, day, 3)),
                Icon = IconUrl(Sky(lat, lon, day, TempF(lat, lon, day, 15)))
            }).ToList();
        }

        static bool Place(Call c, out double lat, out double lon)
        {
            var p = (c.Q("p1") ?? "").Split(',');
            lat = lon = 0;
            return p.Length == 2 && double.TryParse(p[0], NumberStyles.Float, Inv, out lat) && double.TryParse(p[1], NumberStyles.Float, Inv, out lon);
        }

        /// <summary>Climate by latitude and season (flipped south of the equator), a daily swing, and day-to-day variation by place.</summary>
        static double TempF(double lat, double lon, DateTime day, double hour) =>
            80 - 0.75 * Math.Abs(lat) + 3 * Math.Sin(lon / 7 + lat)
            - 0.45 * lat * Math.Cos(2 * Math.PI * (day.DayOfYear - 15) / 365.25)
            + 4 * Math.Sin(day.DayOfYear * 1.7 + lon)
            + 7 * Math.Sin(2 * Math.PI * (hour - 9) / 24);

        static double SkyValue(double lat, double lon, DateTime day) => Math.Sin(day.DayOfYear * 0.7 + lon * 0.3 + lat);

        /// <summary>The first condition the sky value exceeds; the first (wettest) one turns to snow below the snow temperature.</summary>
        Condition Sky(double lat, double lon, DateTime day, double f)
        {
            var all = data.Weather.Conditions;
            var sky = all.First(k => SkyValue(lat, lon, day) > k.Above);
            return sky == all[0] && f < data.Weather.Snow.BelowF ? data.Weather.Snow : sky;
        }

        string IconUrl(Condition sky) => $"{BaseUrl}/image/{sky.Icon}.png";

        /// <summary>A small PNG coloured from the image name, for device pictures and weather icons.</summary>
        object Image(Call c)
        {
            var name = c.R("name");
            bool known = devices.Any(d => name == ImageName(d, "sm") || name == ImageName(d, "lg"))
                         || data.Weather.Conditions.Append(data.Weather.Snow).Any(k => name == k.Icon + ".png");
            return known ? Png(name) : NotFound("Image " + name);
        }

        static byte[] Png(string name)
        {
            const int size = 16;
            var rgb = Hash(name);
            var raw = new byte[size * (1 + size * 3)];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    bool edge = x == 0 || y == 0 || x == size - 1 || y == size - 1;
                    for (int k = 0; k < 3; k++)
                        raw[y * (1 + size * 3) + 1 + x * 3 + k] = (byte)(edge ? rgb[k] / 2 : rgb[k]);
                }
            var idat = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true))
                z.Write(raw);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", BigEndian(size).Concat(BigEndian(size)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", idat.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] body)
        {
            var typed = Encoding.ASCII.GetBytes(type).Concat(body).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (var b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            s.Write(BigEndian(body.Length));
            s.Write(typed);
            s.Write(BigEndian((int)~crc));
        }

        static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        /// <summary>The account status by email: the user's own, "pending" once a registration was sent, "newuser" when unknown.</summary>
        object UserCheck(Call c)
        {
            var email = c.R("email");
            var status = FindUser(email)?.Status ?? "newuser";
            if (status == "newuser" && stored.UserRegistrations.ContainsKey(email))
                status = "pending";
            return new { status };
        }

        /// <summary>Stores a UserRegistrationModel; answers "" when accepted, else a message (400/409).</summary>
        object RegisterUser(Call c)
        {
            var r = JObject.Parse(c.Body ?? "");
            var email = (string)r["EmailAddress"];
            var missing = new[] { "FirstName", "LastName", "EmailAddress", "Login", "Role", "Country" }.FirstOrDefault(k => string.IsNullOrWhiteSpace((string)r[k]));
            if (missing != null)
                return new Err(400, missing + " is required.");
            if (!data.Entities.Any(e => (int)e["Id"] == (int?)r["EntityId"]))
                return new Err(400, "Unknown organization.");
            var u = FindUser(email);
            if (u != null && u.Status != "newuser")
                return new Err(409, $"An account for {email} already exists ({u.Status}).");
            if (stored.UserRegistrations.ContainsKey(email))
                return new Err(409, $"A registration for {email} is already waiting for approval.");
            stored.UserRegistrations[email] = r;
            Save();
            return "";
        }

        void Save()
        {
            if (storeFile != null)
                File.WriteAllText(storeFile, JsonConvert.SerializeObject(stored));
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        sealed class Call
        {
            public HttpContext Http;
            public string Email, Body;
            public User User;

            public string Q(string name)
            {
                var v = Http.Request.Query[name];
                return v.Count == 0 ? null : string.Join(",", v.ToArray());
            }

            public string R(string name) => Http.Request.RouteValues[name]?.ToString();
        }

        sealed class Err
        {
            public readonly int Status;
            public readonly string Text;

            public Err(int status, string text)
            {
                Status = status;
                Text = text;
            }
        }

        /// <summary>
        /// Empty lifetime used in place of the host's default ConsoleLifetime. ConsoleLifetime
        /// stops the host on Ctrl+C or a process-exit signal and logs startup messages; this one
        /// hooks no signal and writes nothing, so stopping the server is left to Dispose.
        /// </summary>
        sealed class QuietLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }
    }
}
