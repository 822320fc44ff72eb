// Stand-in for the partner API service the client library calls (it cannot be reached from here):
// an ASP.NET Core minimal API under /mapi/v425 keeping its state in memory, seeded from seed.json.
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalviDor.Server
{
    public enum Need { None, Device, User, Logistic }

    public class Fail : Exception
    {
        public readonly string Reason;
        public readonly int Code;
        public DateTime? Next;

        public Fail(string reason, string message, int code = 400) : base(message)
        {
            Reason = reason;
            Code = code;
        }
    }

    /// <summary>
    /// One request as the handlers see it: the parsed JSON body, the query, the caller's device
    /// and, with a valid ticket, its user.
    /// </summary>
    public class Call
    {
        public HttpContext Http;
        public JObject Body;
        public byte[] Raw;
        public string DeviceId;
        public User User;

        public string Q(string name) => Http.Request.Query[name].FirstOrDefault();
        public long QL(string name) => long.TryParse(Q(name), out var v) ? v : 0;
        public string B(string name) => (string)Body[name];
        public string Owner => User != null ? "u" + User.Id : "d" + DeviceId;
        public User NeedUser() => User ?? throw new Fail(null, "Log in first", 401);
    }

    public static class ServerApp
    {
        public const string Prefix = "/mapi/v425";

        /// <summary>
        /// Builds the server from command-line style arguments (for example --urls
        /// http://127.0.0.1:0) with a fresh store from the seed beside the assembly.
        /// </summary>
        public static WebApplication Build(params string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var store = new Store(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            Api.Map(app, store);
            return app;
        }

        /// <summary>
        /// Leaves empty fields out of an answer: the library cannot read null into its numbers.
        /// </summary>
        public static JObject Clean(JObject json)
        {
            foreach (var empty in json.Properties().Where(p => p.Value is JValue v && v.Value == null).ToList())
                empty.Remove();
            return json;
        }

        /// <summary>
        /// Adds a route: the Device-Id and the ticket are checked as the endpoint needs, the body is
        /// parsed, and the answer is written with status ok unless the handler set another.
        /// </summary>
        public static void On(this WebApplication app, Store store, string method, string path, Need need, Func<Call, object> handler)
        {
            app.MapMethods(Prefix + path, new[] { method }, async ctx =>
            {
                var ms = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(ms);
                var call = new Call { Http = ctx, Raw = ms.ToArray(), Body = new JObject(), DeviceId = ctx.Request.Headers["Device-Id"].FirstOrDefault() };
                int code = 200;
                object result;
                lock (store)
                {
                    try
                    {
                        if ((ctx.Request.ContentType ?? "").Contains("json") && call.Raw.Length > 0)
                            call.Body = JObject.Parse(Encoding.UTF8.GetString(call.Raw));
                        if (string.IsNullOrWhiteSpace(call.DeviceId) || (need != Need.None && !store.Devices.ContainsKey(call.DeviceId)))
                            throw new Fail("device_is_not_registered", "The device is not registered");
                        var ticket = ctx.Request.Headers["Ralvidor-Mobile-Ticket"].FirstOrDefault();
                        if (need != Need.None && !string.IsNullOrEmpty(ticket))
                            call.User = store.CheckTicket(ticket);
                        if (need >= Need.User)
                            call.NeedUser();
                        if (need == Need.Logistic && !call.User.Roles.Contains("logistic"))
                            throw new Fail("missed_role_mobile_logistic", "The user has no logistic role", 403);
                        result = handler(call);
                    }
                    catch (Fail e)
                    {
                        code = e.Code;
                        result = new JObject { ["status"] = "failed", ["error_reason"] = e.Reason, ["error_msg"] = e.Message, ["next_date"] = e.Next?.ToString("yyyy-MM-ddTHH:mm:ssZ") };
                    }
                    catch (JsonException e)
                    {
                        code = 400;
                        result = new JObject { ["status"] = "failed", ["error_msg"] = e.Message };
                    }
                }
                var json = Clean(result as JObject ?? JObject.FromObject(result));
                if (json["status"] == null)
                    json.AddFirst(new JProperty("status", "ok"));
                var files = ctx.Request.Scheme + "://" + ctx.Request.Host + Prefix + "/files/";
                ctx.Response.StatusCode = code;
                ctx.Response.ContentType = "application/json";
                await ctx.Response.WriteAsync(json.ToString(Formatting.None).Replace("\"~/", "\"" + files));
            });
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var app = ServerApp.Build(args);
            app.Start();
            foreach (var url in app.Urls)
                Console.WriteLine("API service replacement at " + url + ServerApp.Prefix);
            app.WaitForShutdown();
        }
    }
}
