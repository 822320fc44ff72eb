// Stand-in for the partner API service's data (part of the API service replacement): users,
// devices, tickets, scans, messages, purchases and points in memory, seeded from seed.json.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace RalviDor.Server
{
    public class User
    {
        public int Id { get; set; }
        public string Phone { get; set; }
        public string Password { get; set; }
        public string FacebookToken { get; set; }
        public string Name { get; set; }
        public string Birthday { get; set; }
        public string Gender { get; set; }
        public bool Ba { get; set; }
        public List<string> Roles { get; set; } = new List<string> { "autorized" };
        public List<string> ParticipantTypes { get; set; } = new List<string>();
        public int ParticipantId { get; set; }
        public JObject Settings { get; set; }
    }

    public class Ticket
    {
        public int UserId;
        public DateTime Issued;
        public bool Revoked;
    }

    public class Wallet
    {
        public int Accepted;
        public List<(int EventId, DateTime At, int Lat, int Lng)> Awards = new List<(int, DateTime, int, int)>();
    }

    public class Store
    {
        public readonly JObject Seed;
        public readonly List<User> Users;
        public readonly Dictionary<string, JObject> Devices = new Dictionary<string, JObject>();
        public readonly Dictionary<string, Ticket> Tickets = new Dictionary<string, Ticket>();
        public readonly Dictionary<string, (string Pin, DateTime At)> Pins = new Dictionary<string, (string, DateTime)>();
        public readonly List<JObject> Scans = new List<JObject>();
        public readonly List<JObject> Messages = new List<JObject>();
        public readonly List<JObject> Purchases = new List<JObject>();
        public readonly List<JObject> Reports = new List<JObject>();
        public readonly Dictionary<string, Wallet> Wallets = new Dictionary<string, Wallet>();
        public readonly Dictionary<string, Dictionary<string, float>> Ratings = new Dictionary<string, Dictionary<string, float>>();
        public readonly Dictionary<string, List<JObject>> Assignments = new Dictionary<string, List<JObject>>();
        public readonly Dictionary<string, List<byte>> Uploads = new Dictionary<string, List<byte>>();
        public readonly HashSet<string> UsedAmbassadorCodes = new HashSet<string>();
        /// <summary>How many times each code or serial number was sent to /authenticate.</summary>
        public readonly Dictionary<string, int> Asked = new Dictionary<string, int>();
        int mNextId = 1000;

        static readonly JsonSerializer Snake = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() }
        });

        public Store(string seedPath)
        {
            Seed = JObject.Parse(File.ReadAllText(seedPath));
            Users = Seed["users"].ToObject<List<User>>(Snake);
        }

        public int NextId() => ++mNextId;

        public IEnumerable<JObject> List(string name) => (Seed[name] as JArray ?? new JArray()).Cast<JObject>();

        public JObject Find(string name, string key, object value) => List(name).FirstOrDefault(o => (string)o[key] == value?.ToString());

        public JObject Product(string code) => Find("products", "code", code);

        /// <summary>
        /// The product of a code, else (a serial number is no product code) the one of the scan.
        /// </summary>
        public JObject Product(string code, JToken scanId) => Product(code) ?? Product((string)Scans.FirstOrDefault(x => (long)x["id"] == ((long?)scanId ?? 0))?["code"]);

        public Wallet Wallet(string owner) => Wallets.TryGetValue(owner, out var w) ? w : Wallets[owner] = new Wallet();

        /// <summary>
        /// A ticket lives for the session key lifetime; an unknown one gets no error code, so the
        /// client logs in again, while an expired or revoked one gets its own reason.
        /// </summary>
        public User CheckTicket(string ticket)
        {
            var user = Tickets.TryGetValue(ticket, out var t) ? Users.FirstOrDefault(u => u.Id == t.UserId) : null;
            if (user == null)
                throw new Fail(null, "The ticket is not valid", 401);
            if (t.Revoked)
                throw new Fail("session_revoked", "The session was closed after a password change", 401);
            if (t.Issued.AddHours(RalviDor.Core.AppConfig.SessionKeyLifetime) < DateTime.UtcNow)
                throw new Fail("expire_session", "The session has expired", 401);
            return user;
        }

        public JObject LogIn(User user)
        {
            var ticket = Guid.NewGuid().ToString("N");
            Tickets[ticket] = new Ticket { UserId = user.Id, Issued = DateTime.UtcNow };
            return new JObject
            {
                ["ralvidor_mobile_ticket"] = ticket,
                ["roles"] = new JArray(user.Roles),
                ["participant_types"] = new JArray(user.ParticipantTypes),
                ["participant_id"] = user.ParticipantId,
                ["accounts"] = new JObject { ["phone"] = user.Phone != null, ["facebook"] = user.FacebookToken != null }
            };
        }

        /// <summary>
        /// Moves everything one owner holds to another, when two accounts are merged.
        /// </summary>
        public void MoveOwner(string from, string to)
        {
            foreach (var o in Scans.Concat(Messages).Concat(Purchases).Concat(Reports).Where(o => (string)o["owner"] == from))
                o["owner"] = to;
            if (Wallets.Remove(from, out var w))
            {
                var target = Wallet(to);
                target.Accepted += w.Accepted;
                target.Awards.AddRange(w.Awards);
            }
        }
    }
}
