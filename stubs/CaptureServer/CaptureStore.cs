// Stand-in for the capture app's server: its data file (capture-data.json) and its state (devices,
// tokens, codes, events, uploads), kept in state.json of the state folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace TALDEVAN.Stubs
{
    public class CaptureData
    {
        public int MinimumBuild, TokenHours = 24;
        public List<AccessToken> AccessTokens = new();
        public List<string> ActivationCodes = new();
        public List<EventCode> EventCodes = new(), CheckEventTypes = new();
        public List<Process> EventProcesses = new();
        public JsonArray RefCodes, DamageCodes, MandatoryFields;
        public List<Shipment> Shipments = new();

        public Shipment Find(string type, string number) => Shipments.FirstOrDefault(s => s.References.Any(r =>
            r.Type == type && string.Equals(r.Number, number?.Trim(), StringComparison.OrdinalIgnoreCase)));
    }

    public class AccessToken
    {
        public string Token, Company, Email;
        public List<Claim> Claims = new();
    }

    public class Claim
    {
        public string ClaimId, ClaimType, ClaimValue;
    }

    public class EventCode
    {
        public string Key, Value, EventPlace;
        public bool IsEstimate;
        public List<string> ReferenceCodeList = new();
    }

    public class Process
    {
        public string Key, Value;
        public bool ContainerSelectionRequired;
        public List<Process> Steps = new();
    }

    public class Shipment
    {
        public int ShipmentId, Handling, TotalPieces;
        public string ShipmentType, EventPlace, Reason, OriginCode, OriginCity, OriginCountry, DestinationCode, DestinationCity, DestinationCountry;
        public bool CaptureAllowed = true, ManualContainer, ForceContainerSelection;
        public double TotalWeight, TotalVolume;
        public List<Reference> References = new();
        public List<string> RequiredEvents = new();
        public List<Status> Statusses = new();
    }

    public class Reference
    {
        public string Type, Number;
    }

    public class Status
    {
        public string Code, StatusName, StatusGmtDate, Location, FlightNumber;
        public DateTime StatusLocalDate;
    }

    public class Device
    {
        public string UserName, PhoneNumber, Company, Email, Salt, PasswordHash;
        public List<Claim> Claims = new();
        public DateTimeOffset Registered;
    }

    public class Grant
    {
        public string UserName, Code;
        public DateTimeOffset Expires;
    }

    public class StoredEvent
    {
        public string UserName, EventType;
        public int? ShipmentId;
        public DateTimeOffset Received, EventTime;
        public JsonObject Event;
    }

    public class Upload
    {
        public string UserName, Kind, File;
        public DateTimeOffset Received;
    }

    public class CaptureState
    {
        public Dictionary<string, Device> Devices = new();
        public Dictionary<string, Grant> Tokens = new(), MoveCodes = new(), ResetCodes = new();
        public Dictionary<Guid, StoredEvent> Events = new();
        public Dictionary<Guid, Upload> Uploads = new(), ValidateUploads = new();
        public List<string> Activations = new();
    }

    public class CaptureStore
    {
        public static readonly JsonSerializerOptions Json = new()
        {
            IncludeFields = true, PropertyNameCaseInsensitive = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
        public readonly CaptureData Data;
        public readonly CaptureState State;
        public readonly string Dir;

        public CaptureStore(string dataFile, string stateDir)
        {
            Dir = stateDir;
            Data = JsonSerializer.Deserialize<CaptureData>(File.ReadAllText(dataFile), Json);
            var file = Path.Combine(stateDir, "state.json");
            State = File.Exists(file) ? JsonSerializer.Deserialize<CaptureState>(File.ReadAllText(file), Json) : new CaptureState();
        }

        public void Save()
        {
            var file = Path.Combine(Dir, "state.json");
            File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(State, Json));
            File.Move(file + ".tmp", file, true);
        }

        public int SaveFile(string folder, string name, string base64)
        {
            Directory.CreateDirectory(Path.Combine(Dir, folder));
            var bytes = Convert.FromBase64String(base64);
            File.WriteAllBytes(Path.Combine(Dir, folder, name), bytes);
            return bytes.Length;
        }

        /// <summary>The device of a live bearer token (header, or the query string of the SignalR transports).</summary>
        public Device Authenticate(HttpContext c)
        {
            var header = c.Request.Headers.Authorization.ToString();
            var token = header.StartsWith("Bearer ") ? header.Substring(7) : c.Request.Query["access_token"].ToString();
            lock (this)
            {
                return State.Tokens.TryGetValue(token, out var g) && g.Expires > DateTimeOffset.Now
                    ? State.Devices.GetValueOrDefault(g.UserName) : null;
            }
        }

        public static string NewCode(int bytes = 24) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).Replace('+', '-').Replace('/', '_').TrimEnd('=');

        public static void SetPassword(Device d, string password)
        {
            d.Salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            d.PasswordHash = Hash(d.Salt, password);
        }

        public static bool CheckPassword(Device d, string password) => password != null && d.PasswordHash == Hash(d.Salt, password);

        static string Hash(string salt, string password) =>
            Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(salt), 10000, HashAlgorithmName.SHA256, 32));
    }
}
