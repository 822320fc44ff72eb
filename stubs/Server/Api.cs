// Stand-in for the partner API service's endpoints (part of the API service replacement): each
// path the client library calls, answered from the in-memory store.
using System.Globalization;
using Newtonsoft.Json.Linq;
using RalviDor.Core;

namespace RalviDor.Server
{
    /// <summary>
    /// Registers HTTP endpoints through On, each with a Need level (none, device, user or
    /// logistic), and answers them from the shared in-memory Store. The endpoints cover accounts
    /// and sessions, product scans, purchases, reward points, chat and logistic assignments. Bad
    /// input is refused by throwing Fail with an error code and a message, and some cases also pass
    /// 404. Handlers change stored JObjects in place, so answers that must not show a field copy
    /// the item first through Without or DeepClone.
    /// </summary>
    public static class Api
    {
        const string Get = "GET", Post = "POST", Put = "PUT", Delete = "DELETE";

        static string Now => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

        public static void Map(WebApplication app, Store s)
        {
            MapAccount(app, s);
            MapProduct(app, s);
            MapPurchase(app, s);
            MapRewards(app, s);
            MapChat(app, s);
            MapLogistic(app, s);
        }

        static void MapAccount(WebApplication app, Store s)
        {
            app.On(s, Post, "/device/register", Need.None, c =>
            {
                var device = (JObject)c.Body.DeepClone();
                if (s.Devices.TryGetValue(c.DeviceId, out var old))
                    device["push"] = old["push"];
                s.Devices[c.DeviceId] = device;
                return new JObject();
            });

            app.On(s, Put, "/device/notification", Need.Device, c =>
            {
                var action = c.B("action");
                if (action != "subscribe" && action != "unsubscribe")
                    throw new Fail("wrong_action", "Unknown push action");
                s.Devices[c.DeviceId]["push"] = action == "subscribe" ? new JObject { ["family"] = c.B("family"), ["push_id"] = c.B("push_id"), ["baidu_channel"] = c.B("baidu_channel") } : null;
                return new JObject();
            });

            app.On(s, Post, "/user/register", Need.Device, c =>
            {
                var phone = c.B("phone");
                var password = c.B("password");
                if (string.IsNullOrWhiteSpace(phone))
                    throw new Fail("missing_phone", "The phone is missing");
                if (!phone.IsValidPhoneNumber())
                    throw new Fail("wrong_phone", "The phone number is not valid");
                if (c.B("name") == null)
                    throw new Fail("wrong_name", "The name is missing");
                if (string.IsNullOrEmpty(password))
                    throw new Fail("missing_password", "The password is missing");
                if (password.Length < 5)
                    throw new Fail("wrong_password", "The password is too short");
                if (s.Users.Any(u => u.Phone == phone))
                    throw new Fail("already_registered", "The phone is already registered");
                if (s.Seed["blocked_phones"].Values<string>().Contains(phone))
                    throw new Fail("authentication_error", "The service refuses to authenticate this phone");
                var user = new User { Id = s.NextId(), Phone = phone, Password = password, Name = c.B("name").Trim() };
                s.Users.Add(user);
                return s.LogIn(user);
            });

            app.On(s, Post, "/user/login", Need.Device, c =>
            {
                if (string.IsNullOrWhiteSpace(c.B("phone")))
                    throw new Fail("missing_phone", "The phone is missing");
                if (string.IsNullOrEmpty(c.B("password")))
                    throw new Fail("missing_password", "The password is missing");
                var user = s.Users.FirstOrDefault(u => u.Phone == c.B("phone") && u.Password == c.B("password"));
                return s.LogIn(user ?? throw new Fail("incorrect_phone_or_password", "Incorrect phone or password"));
            });

            app.On(s, Post, "/user/login/facebook", Need.Device, c =>
            {
                var token = c.B("access_token");
                if (string.IsNullOrWhiteSpace(token))
                    throw new Fail("missing_access_token", "The access token is missing");
                var user = s.Users.FirstOrDefault(u => u.FacebookToken == token);
                if (user == null)
                {
                    var profile = s.Find("facebook_profiles", "token", token) ?? throw new Fail("incorrect_access_token", "Facebook does not know this token");
                    s.Users.Add(user = new User { Id = s.NextId(), FacebookToken = token, Name = (string)profile["name"] });
                }
                return s.LogIn(user);
            });

            app.On(s, Get, "/user/password/reset", Need.Device, c =>
            {
                var phone = "+" + c.Q("phone")?.Trim();
                if (phone == "+")
                    throw new Fail("missing_phone", "The phone is missing");
                if (!phone.IsValidPhoneNumber())
                    throw new Fail("invalid_phone", "The phone number is not valid");
                if (!s.Users.Any(u => u.Phone == phone))
                    throw new Fail("wrong_phone", "No account has this phone");
                if (s.Pins.TryGetValue(phone, out var sent) && sent.At.AddMinutes(2) > DateTime.UtcNow)
                    throw new Fail("sms_send_limit_reached", "A PIN was sent a moment ago") { Next = sent.At.AddMinutes(2) };
                var pin = Random.Shared.Next(1000, 10000).ToString();
                s.Pins[phone] = (pin, DateTime.UtcNow);
                Console.WriteLine("SMS to " + phone + ": your PIN is " + pin);
                return new JObject();
            });

            app.On(s, Post, "/user/password/reset", Need.Device, c =>
            {
                CheckPin(s, c);
                return new JObject();
            });

            app.On(s, Put, "/user/password/reset", Need.Device, c =>
            {
                var user = CheckPin(s, c);
                user.Password = NewPassword(c, null);
                s.Pins.Remove(user.Phone);
                Revoke(s, user, null);
                return s.LogIn(user);
            });

            app.On(s, Put, "/user/password", Need.User, c =>
            {
                if (string.IsNullOrEmpty(c.B("old_password")))
                    throw new Fail("missing_old_password", "The old password is missing");
                if (c.B("old_password") != c.User.Password)
                    throw new Fail("wrong_old_password", "The old password is wrong");
                c.User.Password = NewPassword(c, c.User.Password);
                Revoke(s, c.User, c.Http.Request.Headers["Ralvidor-Mobile-Ticket"]);
                return s.LogIn(c.User);
            });

            app.On(s, Put, "/user/merge", Need.User, c =>
            {
                var user = c.User;
                User other;
                if (!string.IsNullOrWhiteSpace(c.B("facebook_token")))
                {
                    var token = c.B("facebook_token");
                    if (user.FacebookToken != null)
                        throw new Fail("cannot_merge_two_facebook_accounts", "This account already has a Facebook account");
                    other = s.Users.FirstOrDefault(u => u.FacebookToken == token);
                    if (other == null && s.Find("facebook_profiles", "token", token) == null)
                        throw new Fail("incorrect_access_token", "Facebook does not know this token");
                    if (other?.Phone != null && user.Phone != null)
                        throw new Fail("cannot_merge_two_phone_accounts", "Both accounts have a phone");
                    user.FacebookToken = token;
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(c.B("phone")))
                        throw new Fail("missing_phone", "The phone is missing");
                    if (string.IsNullOrEmpty(c.B("password")))
                        throw new Fail("missing_password", "The password is missing");
                    if (user.Phone != null)
                        throw new Fail("cannot_merge_two_phone_accounts", "This account already has a phone");
                    other = s.Users.FirstOrDefault(u => u.Phone == c.B("phone"));
                    if (other != null && other.Password != c.B("password"))
                        throw new Fail("incorrect_phone_or_password", "Incorrect phone or password");
                    if (other?.FacebookToken != null && user.FacebookToken != null)
                        throw new Fail("cannot_merge_two_facebook_accounts", "Both accounts have a Facebook account");
                    user.Phone = c.B("phone");
                    user.Password = c.B("password");
                }
                if (other != null && other != user)
                {
                    user.FacebookToken ??= other.FacebookToken;
                    user.Ba |= other.Ba;
                    s.MoveOwner("u" + other.Id, "u" + user.Id);
                    s.Users.Remove(other);
                }
                return new JObject();
            });

            app.On(s, Get, "/user/profile", Need.User, c => new JObject
            {
                ["name"] = c.User.Name, ["birthday"] = c.User.Birthday, ["gender"] = c.User.Gender, ["phone"] = c.User.Phone, ["ba"] = c.User.Ba
            });

            app.On(s, Put, "/user/profile", Need.User, c =>
            {
                c.User.Name = c.B("name");
                c.User.Birthday = c.B("birthday");
                c.User.Gender = c.B("gender");
                return new JObject();
            });

            app.On(s, Get, "/user/settings", Need.User, c => c.User.Settings ?? new JObject
            {
                ["is_enabled"] = true,
                ["brands"] = new JArray(s.List("brands").Select(b => new JObject { ["id"] = b["id"].ToString(), ["name"] = b["name"], ["is_offer"] = true, ["is_info"] = true }))
            });

            app.On(s, Put, "/user/settings", Need.User, c =>
            {
                if (c.Body["is_enabled"]?.Type != JTokenType.Boolean)
                    throw new Fail("wrong_is_enabled", "is_enabled must be true or false");
                foreach (var b in c.Body["brands"] ?? new JArray())
                {
                    var brand = s.Find("brands", "id", (string)b["id"]) ?? throw new Fail("missing_brand_id", "Unknown brand");
                    if (b["is_offer"]?.Type != JTokenType.Boolean)
                        throw new Fail("wrong_is_offer", "is_offer must be true or false");
                    if (b["is_info"]?.Type != JTokenType.Boolean)
                        throw new Fail("wrong_is_info", "is_info must be true or false");
                    b["name"] = brand["name"];
                }
                c.User.Settings = new JObject { ["is_enabled"] = c.Body["is_enabled"], ["brands"] = c.Body["brands"] ?? new JArray() };
                return new JObject();
            });

            app.On(s, Post, "/brand_ambassador/activate_agent", Need.User, c =>
            {
                var code = c.B("code");
                if (!s.Seed["ambassador_codes"].Values<string>().Contains(code) || !s.UsedAmbassadorCodes.Add(code))
                    throw new Fail("activation_code_not_found", "No such activation code");
                c.User.Ba = true;
                return new JObject();
            });
        }

        static User CheckPin(Store s, Call c)
        {
            var phone = c.B("phone");
            if (string.IsNullOrWhiteSpace(c.B("pin")))
                throw new Fail("invalid_pin", "The PIN is missing");
            if (phone == null || !s.Pins.TryGetValue(phone, out var pin))
                throw new Fail("incorrect_pin_or_phone", "No PIN was sent to this phone");
            if (pin.Pin != c.B("pin"))
                throw new Fail("wrong_pin", "The PIN is wrong");
            return s.Users.First(u => u.Phone == phone);
        }

        static string NewPassword(Call c, string old)
        {
            var password = c.B("new_password");
            if (string.IsNullOrEmpty(password))
                throw new Fail("missing_new_password", "The new password is missing");
            if (password.Length < 5 || password == old)
                throw new Fail("wrong_new_password", "The new password is too short or the same as the old one");
            return password;
        }

        /// <summary>
        /// A new password closes the user's sessions on other devices.
        /// </summary>
        static void Revoke(Store s, User user, string keep)
        {
            foreach (var t in s.Tickets.Where(t => t.Value.UserId == user.Id && t.Key != keep))
                t.Value.Revoked = true;
        }

        static JObject Scan(Store s, Call c, long id)
        {
            return s.Scans.FirstOrDefault(x => (long)x["id"] == id && ((string)x["owner"] == c.Owner || (string)x["device"] == c.DeviceId)) ?? throw new Fail(null, "Unknown scan " + id, 404);
        }

        /// <summary>
        /// The product's answer: its status, its own info items then its name, brand and image, the
        /// modules of its channel and the reward events it offers.
        /// </summary>
        static JObject ProductAnswer(Store s, JObject p)
        {
            var brand = s.Find("brands", "id", p["brand_id"]);
            var channel = s.Find("channels", "id", p["channel_id"]);
            var info = (JArray)(p["info"] ?? new JArray()).DeepClone();
            info.Add(new JObject { ["name"] = "Product Name", ["type"] = "Text", ["content"] = p["name"] });
            if (brand != null)
                info.Add(new JObject { ["name"] = "Brand", ["type"] = "Text", ["content"] = brand["name"] });
            if (p["image"] != null)
                info.Add(new JObject { ["name"] = "Product Image", ["type"] = "Image", ["content"] = p["image"] });
            return new JObject
            {
                ["status"] = p["status"],
                ["channel_id"] = p["channel_id"],
                ["info"] = info,
                ["pi_colors"] = brand?["pi_colors"],
                ["modules"] = channel?["modules"],
                ["facebook_url"] = channel?["facebook_url"],
                ["warranty_process_id"] = p["warranty_process_id"],
                ["warranty"] = p["warranty"],
                ["ext_warranty"] = p["ext_warranty"],
                ["events"] = new JArray(s.List("reward_events").Where(e => (p["events"] ?? new JArray()).Values<int>().Contains((int)e["id"])))
            };
        }

        static void MapProduct(WebApplication app, Store s)
        {
            app.On(s, Get, "/authenticate", Need.Device, c =>
            {
                var code = c.Q("code");
                if (c.Q("brand_id") != null)
                {
                    var brand = s.Find("brands", "id", c.Q("brand_id")) ?? throw new Fail(null, "Unknown brand", 404);
                    code = (string)brand["serials"]?[c.Q("sn")?.Trim() ?? ""] ?? throw new Fail("invalid_sn", "The serial number is not known for this brand");
                }
                var product = s.Product(code) ?? throw new Fail("unknown_databar", "The code is not known");
                var answer = ProductAnswer(s, product);
                // A product with "pending": N answers N requests with scan id -1 (not final yet)
                // before each final answer.
                var asked = s.Asked[c.Q("code") ?? c.Q("sn")] = s.Asked.GetValueOrDefault(c.Q("code") ?? c.Q("sn")) + 1;
                if (asked % (((int?)product["pending"] ?? 0) + 1) != 0)
                {
                    answer["scanid"] = -1;
                    return answer;
                }
                var scan = new JObject
                {
                    ["id"] = s.NextId(), ["barcode"] = c.Q("code") ?? c.Q("sn"), ["code"] = code, ["ts"] = Now, ["channel"] = product["channel_id"],
                    ["is_answered"] = false, ["owner"] = c.Owner, ["device"] = c.DeviceId
                };
                answer["scanid"] = scan["id"];
                answer["ts"] = scan["ts"];
                scan["json_result"] = ServerApp.Clean(answer).ToString(Newtonsoft.Json.Formatting.None);
                s.Scans.Add(scan);
                return answer;
            });

            app.On(s, Put, "/authenticate", Need.Device, c =>
            {
                var scan = Scan(s, c, (long?)c.Body["scanid"] ?? 0);
                scan["is_answered"] = true;
                return new JObject();
            });

            app.On(s, Put, "/authenticate/confirm", Need.Device, c =>
            {
                var scan = Scan(s, c, long.TryParse(c.B("scan_id"), out var id) ? id : 0);
                var shop = s.Find("shops", "id", c.B("location_id")) ?? throw new Fail(null, "Unknown location", 404);
                return new JObject { ["new_status"] = (bool?)shop["authorized"] == true ? (string)s.Product((string)scan["code"])["status"] : "unknown_authenticity" };
            });

            app.On(s, Get, "/authenticate/locations", Need.Device, c =>
            {
                var scan = Scan(s, c, c.QL("scan_id"));
                var brandId = (string)s.Product((string)scan["code"])["brand_id"];
                var online = c.Q("is_online_shops") == "True" || c.Q("is_online_shops") == "true";
                var shops = s.List("shops").Where(x => (bool?)x["online"] == online && (x["brands"] == null || x["brands"].Values<string>().Contains(brandId))).ToList();
                var take = (int)c.QL("take") > 0 ? (int)c.QL("take") : AuthenticateLocationModel.ItemsPerPage;
                return new JObject
                {
                    ["locations"] = new JArray(shops.Skip((int)c.QL("skip")).Take(take).Select(x => new JObject { ["id"] = x["id"], ["name"] = x["name"], ["address"] = x["address"], ["url"] = x["url"] })),
                    ["total"] = shops.Count
                };
            });

            app.On(s, Get, "/authenticate/history", Need.Device, c =>
            {
                var before = c.QL("before");
                return new JObject
                {
                    ["scans_ids"] = new JArray(s.Scans.Where(x => (string)x["owner"] == c.Owner && (before == 0 || (long)x["id"] < before))
                        .Select(x => (long)x["id"]).OrderByDescending(x => x).Take(20))
                };
            });

            app.On(s, Get, "/authenticate/info", Need.Device, c =>
            {
                var ids = (c.Q("scan_ids") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToList();
                return new JObject
                {
                    ["scans"] = new JArray(s.Scans.Where(x => (string)x["owner"] == c.Owner && ids.Contains((long)x["id"])).Select(x => new JObject
                    {
                        ["id"] = x["id"], ["barcode"] = x["barcode"], ["json_result"] = x["json_result"], ["ts"] = x["ts"], ["channel"] = x["channel"], ["is_answered"] = x["is_answered"]
                    }))
                };
            });

            app.On(s, Get, "/authenticate/channelinfo", Need.Device, c =>
            {
                var channel = s.Find("channels", "id", c.Q("id")) ?? throw new Fail(null, "Unknown channel", 404);
                return new JObject { ["modules"] = channel["modules"], ["facebook_url"] = channel["facebook_url"] };
            });

            app.On(s, Post, "/authentication_image", Need.Device, c =>
            {
                Scan(s, c, (long?)c.Body["scan_id"] ?? 0)["image_url"] = c.B("image_url");
                return new JObject();
            });

            app.On(s, Post, "/upload", Need.Device, c =>
            {
                var name = c.Q("name") ?? throw new Fail(null, "The file name is missing");
                int.TryParse(c.Q("chunk"), out var chunk);
                int.TryParse(c.Q("chunks"), out var chunks);
                if (chunk == 0)
                    s.Uploads[name] = new List<byte>();
                if (!s.Uploads.ContainsKey(name))
                    throw new Fail(null, "The upload did not start with chunk 0");
                s.Uploads[name].AddRange(c.Raw);
                return chunk >= chunks - 1 ? new JObject { ["url"] = "~/" + Uri.EscapeDataString(name) } : new JObject();
            });

            app.On(s, Get, "/product/rating", Need.Device, c => Rating(s, c.Q("code")));

            app.On(s, Post, "/product/rating", Need.Device, c =>
            {
                var code = (string)(s.Product(c.B("code"), c.Body["scanid"]) ?? throw new Fail("unknown_databar", "The code is not known"))["code"];
                var rate = (float?)c.Body["rate"] ?? 0;
                if (rate < 1 || rate > 5)
                    throw new Fail("wrong_rate", "The rate must be 1 to 5");
                if (!s.Ratings.TryGetValue(code, out var votes))
                    s.Ratings[code] = votes = new Dictionary<string, float>();
                if (!votes.TryAdd(c.Owner, rate))
                    throw new Fail("revote_forbidden", "This product was already rated");
                return Rating(s, code);
            });

            app.On(s, Get, "/ingredient", Need.Device, c => new JObject { ["ingredient"] = Text(s, "ingredients", c) });
            app.On(s, Get, "/nutritional-stuff", Need.Device, c => new JObject { ["stuff"] = Text(s, "nutrition_texts", c) });

            app.On(s, Get, "/gtin/info", Need.Device, c =>
            {
                var brandId = (string)s.Product((string)Scan(s, c, c.QL("scan_id"))["code"])["brand_id"];
                return new JObject { ["product_info_rewards"] = new JArray(s.List("labels").Where(l => (string)l["brand_id"] == brandId)) };
            });

            app.On(s, Post, "/gtin/info", Need.User, c =>
            {
                var scan = Scan(s, c, (long?)c.Body["scan_id"] ?? 0);
                if (!(c.Body["labels"] is JArray labels) || labels.Count == 0)
                    throw new Fail(null, "No labels were sent");
                scan["custom_info"] = new JObject { ["language"] = c.B("language"), ["labels"] = labels };
                return new JObject();
            });

            app.On(s, Put, "/inform", Need.Device, c =>
            {
                var scanId = (long?)c.Body["scanid"] ?? 0;
                if (scanId != 0)
                    Scan(s, c, scanId);
                if (scanId != 0 && s.Reports.Any(r => (long)r["scanid"] == scanId))
                    throw new Fail("already_informed", "This scan was already reported");
                var report = (JObject)c.Body.DeepClone();
                report["scanid"] = scanId;
                report["owner"] = c.Owner;
                s.Reports.Add(report);
                return new JObject { ["points"] = s.List("reward_events").Where(e => (string)e["action"] == "REPORTSENT").Sum(e => (int)e["points"]) };
            });

            app.On(s, Get, "/product/brand", Need.Device, c => new JObject
            {
                ["brands"] = new JArray(s.List("brands").Select(b => new JObject
                {
                    ["id"] = b["id"], ["name"] = b["name"], ["image_url"] = b["image_url"], ["authenticity_check"] = b["authenticity_check"], ["product_insight"] = b["product_insight"]
                }))
            });

            app.On(s, Get, "/location", Need.Device, c =>
            {
                int lat = (int)c.QL("lat"), lng = (int)c.QL("lng");
                return new JObject
                {
                    ["locations"] = new JArray(s.List("shops").Where(x => (bool?)x["online"] != true)
                        .OrderBy(x => LocationHelper.DistanceBetweenPlaces(lat / 1e6, lng / 1e6, (int)x["lat"] / 1e6, (int)x["lng"] / 1e6))
                        .Select(x => new JObject { ["id"] = x["id"], ["name"] = x["name"] }))
                };
            });

            app.On(s, Get, "/product/type", Need.Device, c => new JObject
            {
                ["types"] = new JArray(s.List("product_types").Where(t => c.Q("brand_id") == null || (string)t["brand_id"] == c.Q("brand_id"))
                    .Select(t => new JObject { ["code"] = t["code"], ["description"] = t["description"] }))
            });
        }

        static JObject Rating(Store s, string code)
        {
            var votes = s.Ratings.TryGetValue(code ?? "", out var v) ? v.Values.ToList() : new List<float>();
            return new JObject { ["avg_rate"] = votes.Count > 0 ? votes.Average() : 0, ["total"] = votes.Count };
        }

        static JObject Text(Store s, string list, Call c)
        {
            var items = s.List(list).Where(i => (string)i["id"] == c.Q("id")).ToList();
            return items.FirstOrDefault(i => (string)i["language"] == c.Q("language")) ?? items.FirstOrDefault(i => (string)i["language"] == "en")
                ?? throw new Fail(null, "No text for " + c.Q("id"), 404);
        }

        static void MapPurchase(WebApplication app, Store s)
        {
            Func<Call, JObject> find = c => s.Purchases.FirstOrDefault(p => (int?)p["id"] == ((int?)c.Body["id"] ?? (int?)c.Body["purchase_id"]) && (string)p["owner"] == c.Owner)
                ?? throw new Fail("wrong_purchase_object", "No such purchase");
            Func<JObject, JObject> answer = p => new JObject { ["id"] = p["id"], ["purchase_status"] = p["purchase_status"] };

            app.On(s, Post, "/purchase", Need.User, c =>
            {
                var product = s.Product(c.B("barcode"), c.Body["scan_id"]);
                if (product == null)
                    throw new Fail("wrong_purchase_object", "The purchase names no known product or scan");
                var purchase = (JObject)c.Body.DeepClone();
                purchase["id"] = s.NextId();
                purchase["owner"] = c.Owner;
                if (string.IsNullOrEmpty((string)purchase["product_name"]))
                    purchase["product_name"] = product["name"];
                purchase["max_warranty"] = product["warranty"];
                purchase["max_ext_warranty"] = product["ext_warranty"];
                purchase["purchase_status"] = PurchaseStatus(s, product, purchase);
                s.Purchases.Add(purchase);
                return answer(purchase);
            });

            app.On(s, Put, "/purchase", Need.User, c =>
            {
                var purchase = find(c);
                foreach (var field in c.Body.Properties().Where(f => f.Value.Type != JTokenType.Null && f.Name != "id" && f.Name != "purchase_status"))
                    purchase[field.Name] = field.Value;
                purchase["purchase_status"] = PurchaseStatus(s, s.Product((string)purchase["barcode"], purchase["scan_id"]), purchase);
                return answer(purchase);
            });

            app.On(s, Get, "/purchase", Need.User, c =>
            {
                var mine = s.Purchases.Where(p => (string)p["owner"] == c.Owner && (int)p["id"] > c.QL("ts_id")).OrderBy(p => (int)p["id"]).ToList();
                var page = mine.Take(10).Select(p => Without(p, "owner")).ToList();
                return new JObject { ["purchases"] = new JArray(page), ["next_ts_id"] = page.LastOrDefault()?["id"], ["next_package_ready"] = mine.Count > page.Count };
            });

            app.On(s, Post, "/purchase/image", Need.User, c =>
            {
                var purchase = find(c);
                var key = (bool?)c.Body["is_receipt"] == true ? "receipt_photos" : "product_photos";
                if (!(purchase[key] is JArray photos))
                    purchase[key] = photos = new JArray();
                photos.Add(c.B("url"));
                return answer(purchase);
            });

            app.On(s, Delete, "/purchase/image", Need.User, c =>
            {
                var purchase = find(c);
                var photos = purchase[(bool?)c.Body["is_receipt"] == true ? "receipt_photos" : "product_photos"] as JArray;
                var photo = photos?.FirstOrDefault(u => (string)u == c.B("url")) ?? throw new Fail("wrong_purchase_object", "The purchase has no such image");
                photo.Remove();
                return answer(purchase);
            });
        }

        /// <summary>
        /// A purchase older than the product's warranty has expired; one with an activation code is
        /// accepted when the code is one of the brand's serial numbers for it and rejected otherwise;
        /// any other waits for review.
        /// </summary>
        static string PurchaseStatus(Store s, JObject product, JObject purchase)
        {
            var sn = (string)purchase["sn"];
            if (product?["warranty"] != null && DateTime.TryParse((string)purchase["purchase_date"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var bought)
                && bought.AddMonths((int)product["warranty"] + ((int?)purchase["extended_warranty"] ?? 0)) < DateTime.UtcNow)
                return "expired";
            if (string.IsNullOrWhiteSpace(sn) || product == null)
                return "pending";
            var serials = s.Find("brands", "id", product["brand_id"])?["serials"] as JObject;
            return (string)serials?[sn] == (string)product["code"] ? "accept" : "reject";
        }

        static JObject Points(Store s, Call c) => new JObject { ["points"] = new JObject { ["pending"] = 0, ["accepted"] = s.Wallet(c.Owner).Accepted } };

        static void MapRewards(WebApplication app, Store s)
        {
            app.On(s, Get, "/reward/points", Need.Device, c => Points(s, c));

            app.On(s, Get, "/reward/events", Need.Device, c => new JObject
            {
                ["events"] = new JArray(s.List("reward_events").Where(e => InCountry(e, c.Q("country_iso"))).Select(e => Without(e, "countries")))
            });

            app.On(s, Get, "/reward/redeem", Need.Device, c => new JObject
            {
                ["redeem_types"] = new JArray(s.List("redeem_types").Where(t => (c.Q("os") ?? "").StartsWith((string)t["os"], StringComparison.OrdinalIgnoreCase))),
                ["accepted_points"] = s.Wallet(c.Owner).Accepted
            });

            app.On(s, Post, "/reward/redeem", Need.User, c =>
            {
                var type = s.Find("redeem_types", "id", c.Body["reward_type_id"]) ?? throw new Fail(null, "Unknown reward type", 404);
                var wallet = s.Wallet(c.Owner);
                if (wallet.Accepted < (int)type["points"])
                    throw new Fail(null, "Not enough points for " + type["name"]);
                if (string.IsNullOrWhiteSpace(c.B("phone")) && string.IsNullOrWhiteSpace(c.B("email")))
                    throw new Fail("missing_phone", "The reward needs a phone or an email");
                wallet.Accepted -= (int)type["points"];
                Console.WriteLine("Reward " + type["name"] + " goes to " + (c.B("email") ?? c.B("phone")));
                return new JObject();
            });

            app.On(s, Post, "/device/log", Need.Device, c =>
            {
                if (!(c.Body["actions"] is JArray actions))
                    throw new Fail("wrong_action", "No actions were sent");
                if (!DateTime.TryParse(c.B("current_phone_ts"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out _))
                    throw new Fail("wrong_timestamp", "current_phone_ts is not a time");
                var wallet = s.Wallet(c.Owner);
                foreach (var action in actions)
                {
                    var at = DateTime.TryParse((string)action["ts"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var t) ? t : DateTime.UtcNow;
                    int lat = (int?)action["lat"] ?? 0, lng = (int?)action["lng"] ?? 0;
                    foreach (var e in s.List("reward_events").Where(e => (string)e["action"] == (string)action["action"] && InCountry(e, c.B("country_iso"))))
                    {
                        var id = (int)e["id"];
                        var last = wallet.Awards.Where(a => a.EventId == id).ToList();
                        if (Earns((string)e["period"], last.Select(a => a.At).DefaultIfEmpty().Max(), last.Count > 0, at)
                            && ((bool?)e["is_new_location"] != true || !last.Any(a => LocationHelper.SameLocations(a.Lat, a.Lng, lat, lng))))
                        {
                            wallet.Accepted += (int)e["points"];
                            wallet.Awards.Add((id, at, lat, lng));
                        }
                    }
                }
                return Points(s, c);
            });
        }

        /// <summary>
        /// A reward event that names no countries holds in every one.
        /// </summary>
        static bool InCountry(JObject e, string iso) => e["countries"] == null || e["countries"].Values<string>().Contains(iso?.TrimStart('0'));

        static bool Earns(string period, DateTime last, bool earned, DateTime at)
        {
            if (!earned || period == "always" || string.IsNullOrEmpty(period))
                return true;
            var days = period == "once a day" ? 1 : period == "once a week" ? 7 : period == "once a month" ? 30 : double.MaxValue;
            return (at - last).TotalDays >= days;
        }

        static void MapChat(WebApplication app, Store s)
        {
            Func<string, JObject> channel = id => s.Find("channels", "id", id) ?? throw new Fail(null, "Unknown channel " + id, 404);
            Func<JObject> channels = () => new JObject
            {
                ["channels"] = new JArray(s.List("channels").Select(ch => new JObject { ["id"] = ch["id"], ["name"] = ch["name"], ["enabled_chat"] = ch["enabled_chat"] }))
            };

            app.On(s, Get, "/device/chat/channels", Need.Device, c => channels());

            app.On(s, Get, "/device/chat/channelstatus", Need.Device, c => new JObject { ["online"] = channel(c.Q("id"))["online"] });

            app.On(s, Put, "/device/chat", Need.Device, c =>
            {
                channel(c.B("channel_id"));
                return new JObject();
            });

            app.On(s, Post, "/device/chat", Need.Device, c =>
            {
                var ch = channel(c.B("channel_id"));
                if ((bool?)ch["enabled_chat"] != true)
                    throw new Fail(null, "Chat is off in this channel");
                if (string.IsNullOrWhiteSpace(c.B("text")))
                    throw new Fail(null, "The message is empty");
                var first = !s.Messages.Any(m => (string)m["owner"] == c.Owner && (int)m["channel_id"] == (int)ch["id"]);
                var message = Message(s, c.Owner, ch, c.B("text"), MessageType.Outcome, (long?)c.Body["scanid"]);
                var reply = (string)ch[(bool?)ch["online"] == true ? "auto_answer" : "offline_answer"];
                if (first && reply != null)
                    Message(s, c.Owner, ch, reply, MessageType.Income, null);
                return new JObject { ["id"] = message["id"], ["ts"] = message["ts"] };
            });

            app.On(s, Get, "/device/chat", Need.Device, c =>
            {
                var mine = s.Messages.Where(m => (string)m["owner"] == c.Owner && (int)m["id"] > c.QL("message_id")).ToList();
                var answer = channels();
                answer["messages"] = new JArray(mine.Take(50).Select(m => Without(m, "owner")));
                answer["next_package_ready"] = mine.Count > 50;
                return answer;
            });
        }

        static JObject Message(Store s, string owner, JObject channel, string text, MessageType type, long? scanId)
        {
            var m = new JObject { ["id"] = s.NextId(), ["owner"] = owner, ["channel_id"] = channel["id"], ["text"] = text, ["type"] = (int)type, ["ts"] = Now, ["scanid"] = scanId };
            s.Messages.Add(m);
            return m;
        }

        static void MapLogistic(WebApplication app, Store s)
        {
            app.On(s, Get, "/logistic/barcode", Need.Logistic, c =>
            {
                var code = c.Q("code") ?? "";
                var pack = s.Find("packs", "code", code);
                if (pack != null)
                {
                    var info = new JObject { ["barcodes"] = pack["barcodes"], ["owner_name"] = pack["owner_name"], ["owner_id"] = pack["owner_id"], ["multipack_id"] = pack["multipack_id"] };
                    var answer = (JObject)info.DeepClone();
                    answer["multipack_info"] = info;
                    answer["assignments"] = Assigned(s, code);
                    return answer;
                }
                var product = s.Find("products", "gtin", code.Gtin()) ?? throw new Fail("unknown_databar", "The code is not known");
                var item = ProductAnswer(s, product);
                var owner = s.List("packs").FirstOrDefault(p => p["barcodes"].Any(b => (string)b["databar"] == code)) ?? s.Find("brands", "id", product["brand_id"]);
                item["id"] = product["id"];
                item["gtin"] = product["gtin"];
                item["owner_id"] = owner["owner_id"];
                item["owner_name"] = owner["owner_name"];
                item["assignments"] = Assigned(s, code);
                return item;
            });

            app.On(s, Get, "/logistic/location", Need.Logistic, c => new JObject
            {
                ["locations"] = new JArray(s.List("logistic_locations").Where(l => ((bool?)l["rma"] == true) == (c.Q("rma") == "true"))
                    .Select(l => Without(l, "rma")))
            });

            app.On(s, Post, "/logistic/assign", Need.Logistic, c =>
            {
                var location = s.Find("logistic_locations", "id", c.Body["location_id"]) ?? throw new Fail(null, "Unknown location", 404);
                var result = new JArray();
                foreach (var b in c.Body["barcodes"] ?? new JArray())
                {
                    var code = (string)b["barcode"] ?? "";
                    var known = s.Find("packs", "code", code) != null || s.Find("products", "gtin", code.Gtin()) != null;
                    if (known)
                    {
                        if (!s.Assignments.TryGetValue(code, out var list))
                            s.Assignments[code] = list = new List<JObject>();
                        list.Add(new JObject { ["ts"] = Now, ["location"] = location, ["participant"] = location["participant"] });
                    }
                    result.Add(new JObject { ["barcode"] = code, ["mp"] = b["mp"], ["status"] = known ? "ok" : "unknown_databar" });
                }
                return new JObject { ["result"] = result };
            });
        }

        /// <summary>
        /// A copy of a stored item for an answer, without the field the store keeps for itself.
        /// </summary>
        static JObject Without(JObject item, string field)
        {
            var copy = (JObject)item.DeepClone();
            copy.Remove(field);
            return copy;
        }

        static JArray Assigned(Store s, string code) => new JArray(s.Assignments.TryGetValue(code, out var list) ? list : new List<JObject>());
    }
}
