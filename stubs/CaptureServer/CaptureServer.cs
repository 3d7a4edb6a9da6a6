// Stand-in for the capture app's server: https://{Remote}/mobile/... with the routes, bodies and status
// rules of the app's Services/WebApi client, and the SignalR hub mobile/accountHub ("AccountMoved").
// SMS and e-mail "sent" by it are printed on its console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace TALDEVAN.Stubs
{
    public class CaptureServer
    {
        // The app's own rule (AuthenticationService.PasswordPolicyCheck), applied where the app applies it.
        const string PasswordPolicy = @"(?=.{8,})(?=(.*[a-z]){1,})(?=(.*[A-Z]){1,})(?=(.*[\W_]){1,})";

        // The check-event type that stands for every event a shipment requires.
        const string AllRequiredEvents = "VALMERIA_ALL";

        readonly CaptureStore _store;
        readonly CaptureData _data;
        readonly CaptureState _state;
        readonly IHubContext<AccountHub> _hub;

        CaptureServer(CaptureStore store, IHubContext<AccountHub> hub)
        {
            _store = store;
            _data = store.Data;
            _state = store.State;
            _hub = hub;
        }

        /// <summary>Usage: CaptureServer [STATE_DIR] [URL]; defaults ~/.taldevan-capture-server and https://127.0.0.1:443.</summary>
        public static async Task Main(string[] args)
        {
            var stateDir = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".taldevan-capture-server");
            var app = await Start(args.Length > 1 ? args[1] : "https://127.0.0.1:443", stateDir);
            Console.WriteLine($"Capture server stand-in on {string.Join(", ", app.Urls)}, state in {stateDir}");
            await app.WaitForShutdownAsync();
        }

        /// <summary>
        /// Starts the server on url (port 0 takes a free port; app.Urls tells which) with its state in
        /// stateDir. Its certificate's CA is trusted by this user's .NET once this returns.
        /// </summary>
        public static async Task<WebApplication> Start(string url, string stateDir)
        {
            Directory.CreateDirectory(stateDir);
            var certificate = Certificates.ServerCertificate(stateDir);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url).ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = certificate));
            var store = new CaptureStore(Path.Combine(Path.GetDirectoryName(typeof(CaptureServer).Assembly.Location), "capture-data.json"), stateDir);
            builder.Services.AddSingleton(store).AddSignalR();
            var app = builder.Build();
            new CaptureServer(store, app.Services.GetRequiredService<IHubContext<AccountHub>>()).Map(app);
            app.MapHub<AccountHub>("/mobile/accountHub");
            var apk = Path.Combine(stateDir, "ESPCapture.apk");
            app.MapGet("/ESPCapture.apk", () => File.Exists(apk) ? Results.File(apk, "application/vnd.android.package-archive") : Results.NotFound());
            await app.StartAsync();
            return app;
        }

        void Map(WebApplication app)
        {
            app.MapGet("/mobile/keepalive", () => "OK");
            app.MapPost("/mobile/Token", (Delegate)Token);
            Route(app, "Account/Register", (d, b, c) => Register(b), true);
            Route(app, "Account/ResetPassword", (d, b, c) => ResetPassword(b), true);
            Route(app, "Account/ResetPasswordNew", (d, b, c) => ResetPasswordNew(b), true);
            Route(app, "Account/CheckAppVersion", (d, b, c) => CheckAppVersion(c.Request.Headers["AppVersion"]), true);
            Route(app, "Account/GetClaimsV2", (d, b, c) => J(d.Claims));
            Route(app, "Account/ChangePassword", (d, b, c) => ChangePassword(d, b));
            Route(app, "Account/MoveAccount", (d, b, c) => MoveAccount(d));
            Route(app, "Account/Logout", (d, b, c) => Logout(d));
            Route(app, "ESPvalidate/Activate", (d, b, c) => Activate(S(b, "code"), c.Request.Headers["Os"]), true);
            Route(app, "ESPvalidate/UploadFiles", (d, b, c) => UploadValidation(b), true);
            Route(app, "Event/EventCodeList", (d, b, c) => J(_data.EventCodes));
            Route(app, "Event/RefCodeList", (d, b, c) => J(_data.RefCodes));
            Route(app, "Event/DamageCodeList", (d, b, c) => J(_data.DamageCodes));
            Route(app, "Event/EventProcessList", (d, b, c) => J(_data.EventProcesses));
            Route(app, "Event/MandatoryFieldList", (d, b, c) => J(_data.MandatoryFields));
            Route(app, "Event/CheckEventTypeList", (d, b, c) => J(_data.CheckEventTypes));
            Route(app, "Event/CheckReference", (d, b, c) => CheckReference(b));
            Route(app, "Event/CheckEvent", (d, b, c) => CheckEvent(b));
            Route(app, "Event/GetShipmentDetails", (d, b, c) => ShipmentDetails(b));
            Route(app, "Event/Transmit", (d, b, c) => Transmit(d, b));
            Route(app, "FileUpload/CheckMissingAttachments", (d, b, c) => MissingAttachments(b));
            Route(app, "FileUpload/UploadEventFile", (d, b, c) => UploadAttachment(d, b, false));
            Route(app, "FileUpload/UploadPieceFile", (d, b, c) => UploadAttachment(d, b, true));
            Route(app, "FileUpload/PieceFileValidForUpload", (d, b, c) =>
                V(Guid.TryParse((b as JsonValue)?.ToString(), out var id) && PieceIdsOf(id) != null && !_state.Uploads.ContainsKey(id), null));
            Route(app, "Log/App", (d, b, c) => AppLog(d, b));
        }

        /// <summary>A route under /mobile/: bearer check (401), the body with the client's $type/$values wrappers removed.</summary>
        void Route(WebApplication app, string path, Func<Device, JsonNode, HttpContext, IResult> handler, bool anonymous = false) =>
            app.Map("/mobile/" + path, async (HttpContext c) =>
            {
                var device = _store.Authenticate(c);
                if (device == null && !anonymous)
                    return Results.Json(new { Message = "Authorization has been denied for this request." }, CaptureStore.Json, statusCode: 401);
                JsonNode body;
                try
                {
                    body = c.Request.ContentLength > 0 ? Plain(await JsonNode.ParseAsync(c.Request.Body)) : null;
                }
                catch (JsonException e)
                {
                    return Invalid("body", e.Message);
                }
                lock (_store)
                    return handler(device, body, c);
            });

        static JsonNode Plain(JsonNode n) => n switch
        {
            JsonObject o when o.ContainsKey("$values") => Plain(o["$values"]),
            JsonObject o when o.ContainsKey("$value") => Plain(o["$value"]),
            JsonObject o => new JsonObject(o.Where(p => p.Key != "$type").Select(p => KeyValuePair.Create(p.Key, Plain(p.Value)))),
            JsonArray a => new JsonArray(a.Select(Plain).ToArray()),
            _ => n?.DeepClone()
        };

        static string S(JsonNode n, string key) => (n as JsonObject)?[key] is JsonValue v && v.TryGetValue(out string s) ? s : null;

        static Guid G(JsonNode n, string key) => Guid.TryParse(S(n, key), out var g) ? g : Guid.Empty;

        static IEnumerable<Guid> Ids(JsonNode n) => ((n as JsonObject)?["AttachmentLst"] as JsonArray ?? new JsonArray()).Select(x => Guid.Parse(x.GetValue<string>()));

        static IEnumerable<Guid> PieceIds(JsonNode n) => ((n as JsonObject)?["Pieces"] as JsonArray ?? new JsonArray()).SelectMany(Ids);

        StoredEvent PieceIdsOf(Guid attachment) => _state.Events.Values.FirstOrDefault(e => PieceIds(e.Event).Contains(attachment));

        static IResult J(object o) => Results.Json(o, CaptureStore.Json);

        static IResult V(bool valid, string message) => J(new { isValid = valid, Message = message });

        static IResult Invalid(string field, string message) =>
            Results.Json(new { Message = "The request is invalid.", ModelState = new Dictionary<string, string[]> { [field] = new[] { message } } }, CaptureStore.Json, statusCode: 400);

        static bool PolicyOk(string password) => password != null && Regex.IsMatch(password, PasswordPolicy);

        static string Send(string channel, string to, string text)
        {
            Console.WriteLine($"[{channel} to {to}] {text}");
            return $"A message was sent by {channel} to {to}.";
        }

        void Save() => _store.Save();

        #region Account

        async Task<IResult> Token(HttpContext c)
        {
            var form = await c.Request.ReadFormAsync();
            lock (_store)
            {
                if (form["grant_type"] != "password")
                    return Results.Json(new { error = "unsupported_grant_type" }, CaptureStore.Json, statusCode: 400);
                var device = _state.Devices.GetValueOrDefault(form["username"].ToString());
                if (device == null || !CaptureStore.CheckPassword(device, form["password"]))
                    return Results.Json(new { error = "invalid_grant", error_description = "The user name or password is incorrect." }, CaptureStore.Json, statusCode: 400);
                foreach (var old in _state.Tokens.Where(t => t.Value.Expires < DateTimeOffset.Now).ToList())
                    _state.Tokens.Remove(old.Key);
                var token = CaptureStore.NewCode();
                var issued = DateTimeOffset.UtcNow;
                var expires = issued.AddHours(_data.TokenHours);
                _state.Tokens[token] = new Grant { UserName = device.UserName, Expires = expires };
                Save();
                return J(new Dictionary<string, object>
                {
                    ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = _data.TokenHours * 3600,
                    ["userName"] = device.UserName, [".issued"] = issued.ToString("R"), [".expires"] = expires.ToString("R")
                });
            }
        }

        /// <summary>A registration access token from the data file, or a move code (the old device loses the account).</summary>
        IResult Register(JsonNode b)
        {
            string name = S(b, "DeviceId"), password = S(b, "Password"), code = S(b, "AccessToken")?.Trim() ?? "", phone = S(b, "PhoneNumber");
            if (name == null || name.Split('@').Length != 3 || name.Split('@').Any(string.IsNullOrEmpty))
                return Invalid("model.DeviceId", "The device id must read Platform@Model@Id.");
            if (!PolicyOk(password))
                return Invalid("model.Password", "The password does not meet the password policy.");
            var profile = _data.AccessTokens.FirstOrDefault(t => t.Token == code);
            Device old = null;
            if (profile == null && _state.MoveCodes.Remove(code, out var move) && move.Expires > DateTimeOffset.Now)
                old = _state.Devices.GetValueOrDefault(move.UserName);
            if (profile == null && old == null)
                return Invalid("model.AccessToken", "The access token is not valid.");

            var device = _state.Devices.GetValueOrDefault(name) ?? new Device { UserName = name, Registered = DateTimeOffset.Now };
            device.Company = profile?.Company ?? old.Company;
            device.Email = profile?.Email ?? old.Email;
            device.Claims = profile?.Claims.Select((c, i) => new Claim { ClaimId = (i + 1).ToString(), ClaimType = c.ClaimType, ClaimValue = c.ClaimValue }).ToList() ?? old.Claims;
            device.PhoneNumber = string.IsNullOrEmpty(phone) ? device.PhoneNumber ?? old?.PhoneNumber : phone;
            CaptureStore.SetPassword(device, password);
            _state.Devices[name] = device;
            if (old != null && old.UserName != name)
            {
                _state.Devices.Remove(old.UserName);
                foreach (var t in _state.Tokens.Where(t => t.Value.UserName == old.UserName).ToList())
                    _state.Tokens.Remove(t.Key);
                _hub.Clients.Group(old.UserName).SendAsync("AccountMoved");
                Console.WriteLine($"Account of {old.UserName} moved to {name}");
            }
            else
                Console.WriteLine($"Device {name} registered for {device.Company}");
            Save();
            return Results.Ok();
        }

        IResult ChangePassword(Device d, JsonNode b)
        {
            if (!CaptureStore.CheckPassword(d, S(b, "OldPassword")))
                return Invalid("model.OldPassword", "Incorrect password.");
            if (!PolicyOk(S(b, "NewPassword")))
                return Invalid("model.NewPassword", "The password does not meet the password policy.");
            CaptureStore.SetPassword(d, S(b, "NewPassword"));
            Save();
            return Results.Ok();
        }

        string NewPassword(Device d)
        {
            var password = $"Pw-{RandomNumberGenerator.GetInt32(100000, 1000000)}k";
            CaptureStore.SetPassword(d, password);
            Save();
            return $"Your new password for {d.UserName} is {password}";
        }

        IResult ResetPassword(JsonNode b)
        {
            var d = _state.Devices.GetValueOrDefault(S(b, "DeviceId") ?? "");
            if (d == null)
                return J($"The device {S(b, "DeviceId")} is not registered.");
            return J(string.IsNullOrEmpty(d.PhoneNumber) ? Send("e-mail", d.Email, NewPassword(d)) : Send("SMS", d.PhoneNumber, NewPassword(d)));
        }

        /// <summary>No receiver: the receiver list; e-mail: a new password; SMS: a code and token, then with them the new password.</summary>
        IResult ResetPasswordNew(JsonNode b)
        {
            var d = _state.Devices.GetValueOrDefault(S(b, "DeviceId") ?? "");
            if (d == null)
                return J($"The device {S(b, "DeviceId")} is not registered.");
            string channel = S(b?["Receiver"], "Key"), to = S(b?["Receiver"], "Value"), token = S(b, "Token");
            if (channel == null)
                return J(new[] { new { Key = "SMS", Value = d.PhoneNumber }, new { Key = "Email", Value = d.Email } }.Where(r => !string.IsNullOrEmpty(r.Value)));
            if (channel == "Email" && to == d.Email)
                return J(Send("e-mail", to, NewPassword(d)));
            if (channel != "SMS" || to != d.PhoneNumber)
                return J("This receiver is not known for the device.");
            if (token == null)
            {
                var code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
                token = CaptureStore.NewCode();
                _state.ResetCodes[token] = new Grant { UserName = d.UserName, Code = code, Expires = DateTimeOffset.Now.AddMinutes(15) };
                Save();
                Send("SMS", to, $"Your password reset code is {code}");
                return J(new[] { new { Key = "Code", Value = code }, new { Key = "Token", Value = token } });
            }
            if (!_state.ResetCodes.TryGetValue(token, out var g) || g.UserName != d.UserName || g.Code != S(b, "SmsCodeValidation") || g.Expires < DateTimeOffset.Now)
                return J("The reset code is not valid or has expired.");
            if (!PolicyOk(S(b, "Password")))
                return J("The password does not meet the password policy.");
            _state.ResetCodes.Remove(token);
            CaptureStore.SetPassword(d, S(b, "Password"));
            Save();
            return J("Your password has been changed.");
        }

        IResult MoveAccount(Device d)
        {
            var code = "MOVE-" + CaptureStore.NewCode(9);
            _state.MoveCodes[code] = new Grant { UserName = d.UserName, Expires = DateTimeOffset.Now.AddMinutes(15) };
            Save();
            return V(true, code);
        }

        IResult Logout(Device d)
        {
            foreach (var t in _state.Tokens.Where(t => t.Value.UserName == d.UserName).ToList())
                _state.Tokens.Remove(t.Key);
            Save();
            return Results.Ok();
        }

        IResult CheckAppVersion(string build)
        {
            var force = int.TryParse(build, out var b) && b < _data.MinimumBuild;
            return J(new { ForceUpdate = force, Message = force ? $"Build {b} is no longer supported; please install build {_data.MinimumBuild} or later." : null });
        }

        #endregion

        #region Label validation

        IResult Activate(string code, string os)
        {
            if (!_data.ActivationCodes.Contains(code?.Trim(), StringComparer.OrdinalIgnoreCase))
                return V(false, "The activation code is not valid.");
            _state.Activations.Add($"{DateTimeOffset.Now:u} {code} {os}");
            Save();
            return V(true, "Label validation is activated on this device.");
        }

        IResult UploadValidation(JsonNode b)
        {
            var id = G(b, "Id");
            var images = new[] { S(b, "image1"), S(b, "image2") };
            if (id == Guid.Empty || images.All(string.IsNullOrEmpty))
                return V(false, "No label photo was received.");
            for (var i = 0; i < images.Length; i++)
                if (!string.IsNullOrEmpty(images[i]))
                    _store.SaveFile("validate", $"{id}_{i + 1}.jpg", images[i]);
            _state.ValidateUploads[id] = new Upload { Kind = "validate", File = $"validate/{id}_*.jpg", Received = DateTimeOffset.Now };
            Save();
            Console.WriteLine($"Label photos {id} received");
            return V(true, null);
        }

        #endregion

        #region Events

        string Name(string code) => _data.EventCodes.FirstOrDefault(e => e.Key == code)?.Value ?? code;

        static List<Process> Prune(IEnumerable<Process> processes, ISet<string> codes) => processes
            .Select(p => new Process { Key = p.Key, Value = p.Value, ContainerSelectionRequired = p.ContainerSelectionRequired, Steps = Prune(p.Steps, codes) })
            .Where(p => p.Steps.Count > 0 || codes.Contains(p.Key)).ToList();

        /// <summary>The shipment's statuses from the data file and from the events transmitted for it, latest first.</summary>
        List<Status> History(Shipment s) => s.Statusses.Concat(_state.Events.Values.Where(e => e.ShipmentId == s.ShipmentId).Select(e => new Status
        {
            Code = e.EventType, StatusName = Name(e.EventType), StatusLocalDate = e.EventTime.DateTime,
            StatusGmtDate = e.EventTime.UtcDateTime.ToString("yyyy-MM-dd HH:mm"),
            Location = _data.EventCodes.FirstOrDefault(c => c.Key == e.EventType)?.EventPlace == "DESTINATION" ? s.DestinationCode : s.OriginCode
        })).OrderByDescending(st => st.StatusGmtDate).ToList();

        IResult CheckReference(JsonNode b)
        {
            string type = S(b, "RefType"), number = S(b, "RefNumber"), eventType = S(b, "EventType");
            var s = _data.Find(type, number);
            if (s == null)
                return J(new { ValidReference = false, EventCaptureAllowed = false, Reason = $"{type} {number} is not a known reference." });
            var codes = _data.EventCodes.Where(e => e.ReferenceCodeList.Contains(type)).Select(e => e.Key).ToHashSet();
            var reason = !s.CaptureAllowed ? s.Reason : eventType != null && !codes.Contains(eventType) ? $"{Name(eventType)} cannot be captured for {type} {number}." : null;
            var master = s.References.FirstOrDefault(r => r.Type == "BOLN");
            var containers = s.References.Where(r => r.Type == "CN").Select(r => new { r.Type, r.Number, Kind = 2 }).ToList();
            return J(new
            {
                ValidReference = true, EventCaptureAllowed = reason == null, Reason = reason, s.EventPlace, s.Handling, s.TotalPieces,
                ContainerSelection = type == "CN" || containers.Count == 0 && !s.ManualContainer ? null : new
                {
                    FileReference = master == null ? null : new { master.Type, master.Number, Kind = 2 }, Containers = containers,
                    IsManualAllowed = s.ManualContainer, IsMasterVisible = true, s.ForceContainerSelection,
                    AllowMultiContainerSelection = true, MaintainPrimaryReferenceWhenSelected = false
                },
                ProcessCodesList = eventType == null ? Prune(_data.EventProcesses, codes) : null,
                EventType = reason == null ? eventType : null, ValidationServiceDown = false
            });
        }

        IResult CheckEvent(JsonNode b)
        {
            string type = S(b, "RefType"), number = S(b, "RefNumber");
            var s = _data.Find(type, number);
            if (s == null)
                return J(new { ValidReference = false, ErrorText = $"{type} {number} is not a known reference.", IsCompleted = false, Events = new object[0] });
            var codes = ((b as JsonObject)?["Codes2Check"] as JsonArray ?? new JsonArray()).Select(x => x.GetValue<string>()).ToList();
            if (codes.Contains(AllRequiredEvents))
                codes = s.RequiredEvents;
            var history = History(s);
            var events = codes.Select((code, i) => new
            {
                EventCode = code, EventName = Name(code),
                EventDateTime = history.Where(st => st.Code == code).Select(st => (DateTime?)st.StatusLocalDate).FirstOrDefault(),
                AddAllowed = s.CaptureAllowed && _data.EventCodes.Any(e => e.Key == code && e.ReferenceCodeList.Contains(type)), Order = i
            }).ToList();
            return J(new { ValidReference = true, IsCompleted = events.All(e => e.EventDateTime != null), Events = events });
        }

        IResult ShipmentDetails(JsonNode b)
        {
            var s = _data.Find(S(b, "RefType"), S(b, "RefNumber"));
            if (s == null)
                return J(new { ShipmentId = 0 });
            var history = History(s);
            return J(new
            {
                Statusses = history, s.ShipmentId, s.ShipmentType, Housebill = s.References.FirstOrDefault(r => r.Type == "HBN")?.Number,
                HousebillOriginal = S(b, "RefNumber"), s.OriginCode, s.OriginCity, s.OriginCountry, s.DestinationCode, s.DestinationCity,
                s.DestinationCountry, s.TotalPieces, s.TotalWeight, s.TotalVolume,
                LatestStatCode = history.FirstOrDefault()?.Code, LatestStatDate = history.FirstOrDefault()?.StatusGmtDate
            });
        }

        IResult Transmit(Device d, JsonNode b)
        {
            var id = G(b, "Id");
            string type = S(b, "RefType"), number = S(b, "RefNumber"), code = S(b, "EventType");
            var eventCode = _data.EventCodes.FirstOrDefault(e => e.Key == code);
            if (id == Guid.Empty || string.IsNullOrEmpty(number))
                return V(false, "The event has no reference.");
            if (eventCode == null)
                return V(false, $"Unknown event type {code}.");
            if (!eventCode.ReferenceCodeList.Contains(type))
                return V(false, $"{eventCode.Value} cannot be captured for {type}.");
            var s = _data.Find(type, number);
            if (s is { CaptureAllowed: false })
                return V(false, s.Reason);
            _state.Events[id] = new StoredEvent
            {
                UserName = d.UserName, EventType = code, ShipmentId = s?.ShipmentId, Received = DateTimeOffset.Now,
                EventTime = DateTimeOffset.TryParse(S(b, "EventDateTimeOffset"), out var t) ? t : DateTimeOffset.Now, Event = (JsonObject)b
            };
            Save();
            Console.WriteLine($"Event {code} for {type} {number} from {d.UserName}, {Ids(b).Count() + PieceIds(b).Count()} attachment(s) announced");
            return V(true, $"Event {code} for {type} {number} received.");
        }

        IResult MissingAttachments(JsonNode b)
        {
            var events = (b as JsonArray ?? new JsonArray()).Select(x => _state.Events.GetValueOrDefault(Guid.Parse(x.GetValue<string>()))).Where(e => e != null).ToList();
            return J(new
            {
                EventAttachments = events.SelectMany(e => Ids(e.Event)).Where(a => !_state.Uploads.ContainsKey(a)).Distinct(),
                PieceAttachments = events.SelectMany(e => PieceIds(e.Event)).Where(a => !_state.Uploads.ContainsKey(a)).Distinct()
            });
        }

        IResult UploadAttachment(Device d, JsonNode b, bool piece)
        {
            var id = G(b, "Id");
            var content = S(b, "BytesArray");
            var owner = piece ? PieceIdsOf(id) : _state.Events.Values.FirstOrDefault(e => Ids(e.Event).Contains(id));
            if (owner == null)
                return V(false, $"Attachment {id} belongs to no transmitted event.");
            if (string.IsNullOrEmpty(content))
                return V(false, $"Attachment {id} has no content.");
            var size = _store.SaveFile("attachments", $"{id}.jpg", content);
            _state.Uploads[id] = new Upload { UserName = d.UserName, Kind = piece ? "piece" : "event", File = $"attachments/{id}.jpg", Received = DateTimeOffset.Now };
            Save();
            Console.WriteLine($"Attachment {id} ({size} bytes) of event {owner.EventType} {S(owner.Event, "RefNumber")} received");
            return V(true, null);
        }

        IResult AppLog(Device d, JsonNode b)
        {
            var entries = (b as JsonArray ?? new JsonArray()).ToList();
            File.AppendAllLines(Path.Combine(_store.Dir, "applog.jsonl"), entries.Select(e => e.ToJsonString()));
            foreach (var e in entries)
                Console.WriteLine($"Log from {d.UserName}: [{S(e, "Area")}] {S(e, "Message")}");
            return Results.Ok();
        }

        #endregion
    }

    /// <summary>mobile/accountHub: a connection with a live token joins its device's group, which hears "AccountMoved".</summary>
    public class AccountHub : Hub
    {
        readonly CaptureStore _store;

        public AccountHub(CaptureStore store)
        {
            _store = store;
        }

        public override async Task OnConnectedAsync()
        {
            var device = _store.Authenticate(Context.GetHttpContext());
            if (device == null)
                Context.Abort();
            else
                await Groups.AddToGroupAsync(Context.ConnectionId, device.UserName);
        }
    }
}
