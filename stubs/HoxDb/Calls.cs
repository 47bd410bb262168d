// Part of the HoxDb stand-in (stubs/HoxDb): the calls that RalsaFen's clients make of the real
// back-end, each doing its work on the Store; both transports (HTTP and AMQP) reach Dispatch.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using RalsaFen.DB.Models;
using RalsaFen.DB.Utils;

namespace HoxDb
{
    public class Calls
    {
        /// <summary>
        /// Billing is not rebuilt: ChargeStripe answers unpaid unless a test's own code sets this.
        /// </summary>
        public static bool Pays;

        public static readonly string[] Keys =
        {
            "HoAdd", "HoUpdate", "HoDelete", "HoGetById", "HoCount", "HoSearch", "HoAdvProc",
            "WiAuth", "WiLogin", "WiLoginPro", "WiLoginFromAlias", "WiNewUser", "WiUpdateUser", "WiDeleteUser",
            "WiListUsers", "WiNewProfile", "WiListProfiles", "WiNewAccount", "WiNewAccountFromAlias",
            "WiActivateAccount", "WiActivateAccWithPack", "WiSendActivationLink", "WiNewPublicKey",
            "WiUpdatePublicKey", "WiCheckForCliUpdates", "WiGetForm", "WiGetFormFromAlias", "WiSearchFromAlias",
            "WiInsertFromAlias", "WiUpdateFromAlias", "WiDeleteFromAlias", "WiNewDocFromAlias", "WiDyn",
            "WiDynAuth", "WiDynGet", "WiDynGetAuth", "BrFeatures", "BrDeployFeature", "WiChargeStripe"
        };

        private readonly Store store;
        private readonly IConfiguration cfg;

        public Calls(Store store, IConfiguration cfg)
        {
            this.store = store;
            this.cfg = cfg;
        }

        public JObject Dispatch(string key, JToken request)
        {
            var r = Store.AsDoc(request) as JObject ?? new JObject();
            try
            {
                switch (key)
                {
                    case "HoAdd": return Added(Secret(r), S(r, "container"), Doc(r["document"]));
                    case "HoUpdate": return Replaced(Secret(r), S(r, "container"), Doc(r["document"]));
                    case "HoDelete": return Deleted(Secret(r), S(r, "container"), r["document"]);
                    case "HoGetById":
                        var id = Store.AsDoc(r["document"]);
                        return Found(store.Find(Secret(r), S(r, "container"), id is JObject ? id : new JObject { ["_id"] = id }));
                    case "HoCount":
                        return Ok(null, store.Find(Secret(r), S(r, "container"), r["document"]).Length.ToString());
                    case "HoSearch":
                        return Found(store.Find(Secret(r), S(r, "container"), r["document"], (int?)r["limit"], (int?)r["skip"], S(r, "orderby")));
                    case "HoAdvProc": Secret(r); return AdvProc(r["document"]);
                    case "WiAuth": return CliAuth(r);
                    case "WiLogin": return Login(FindLogin(null, S(r, "user"), S(r, "pwd")), "wi");
                    case "WiLoginPro":
                        return Login(FindLogin(Customer("pk", S(r, "alg")), S(r["args"], "user"), S(r["args"], "pwd")), "wi");
                    case "WiLoginFromAlias":
                        return Login(FindLogin(Alias(S(r, "alias")), S(r["request"], "user"), S(r["request"], "pwd")), S(r, "role") ?? "wi");
                    case "WiNewUser":
                        var user = Doc(r["document"]) ?? r;
                        if (user["pwd"] != null && !S(user, "pwd").EndsWith("==")) user["pwd"] = IwCript.Encrypt(S(user, "pwd"), false);
                        return Added(Secret(r), "hoxusers", user);
                    case "WiUpdateUser":
                        var upd = Doc(r["document"]);
                        var old = store.Find(Secret(r), "hoxusers", new JObject { ["user"] = upd["user"] }).FirstOrDefault();
                        if (old == null) return Fail("No such user.");
                        old.Merge(upd);
                        if (!S(old, "pwd").EndsWith("==")) old["pwd"] = IwCript.Encrypt(S(old, "pwd"), false);
                        return Replaced(Secret(r), "hoxusers", old);
                    case "WiDeleteUser": return Deleted(Secret(r), "hoxusers", new JObject { ["user"] = r["document"]?["user"] });
                    case "WiListUsers": return Found(store.Find(Secret(r), "hoxusers", r["document"]));
                    case "WiNewProfile": return Added(Secret(r), "hoxprofiles", Doc(r["document"]));
                    case "WiListProfiles": return Found(store.Find(Secret(r), "hoxprofiles", r["document"]));
                    case "WiNewAccount":
                    case "WiNewAccountFromAlias": return NewAccount(Doc(r["document"]) ?? r);
                    case "WiActivateAccount":
                    case "WiActivateAccWithPack":
                        var cust = Customer("code", S(Doc(r["document"]) ?? r, "code"));
                        if (cust == null) return Fail("Invalid activation code.");
                        cust["enabled"] = true;
                        return Replaced(store.Master, "hoxcustomers", cust);
                    case "WiSendActivationLink":
                        var to = Customer("code", S(r, "code"));
                        if (to == null) return Fail("Invalid account.");
                        return Added(store.Master, "hoxoutbox", new JObject
                        {
                            ["to"] = to["email"], ["subject"] = "Activate your RalsaFen account",
                            ["body"] = "Please activate your account: /Auth/Activate/" + S(to, "code")
                        });
                    case "WiNewPublicKey":
                    case "WiUpdatePublicKey":
                        var acc = Customer("secret", Secret(r));
                        if (acc == null) return Fail("Invalid account.");
                        acc["pk"] = Guid.NewGuid().ToString("N");
                        store.Replace(store.Master, "hoxcustomers", acc);
                        return Ok(S(acc, "pk"));
                    case "WiCheckForCliUpdates": return Ok(store.CliVersion);
                    case "WiGetForm":
                        return Found(store.Find(Secret(r, S(r, "secretKey") ?? S(r, "hkey")), "hoxshi", new JObject { ["tag"] = r["tag"] }));
                    case "WiGetFormFromAlias":
                        return Found(store.Find(AliasSecret(S(r, "alias") ?? S(r, "id")), "hoxshi", new JObject { ["tag"] = r["tag"] }));
                    case "WiSearchFromAlias":
                        return Found(store.Find(AliasSecret(S(r, "alias")), S(r, "container"), r["parameters"] ?? r["document"]));
                    case "WiInsertFromAlias": return Added(AliasSecret(S(r, "alias")), S(r, "container"), Doc(r["doc"]));
                    case "WiUpdateFromAlias": return Replaced(AliasSecret(S(r, "alias")), S(r, "container"), Doc(r["doc"]));
                    case "WiDeleteFromAlias":
                        return Deleted(AliasSecret(S(r, "alias")), S(r, "container"), new JObject { ["_id"] = r["doc"]?["Id"] ?? r["doc"]?["_id"] });
                    case "WiNewDocFromAlias":
                        var doc = Doc(r["doc"] ?? r["document"]?["doc"]);
                        return Added(AliasSecret(S(r, "alias")), S(r["document"], "container") ?? S(doc, "container"), doc);
                    case "WiDyn":
                    case "WiDynGet":
                        var owner = Customer("pk", S(r, "publickey") ?? S(r, "command"));
                        if (owner == null) return Fail("Invalid public key.");
                        return Dyn(S(owner, "secret"), S(r, "endpoint") ?? S(r, "instance"), r["request"] ?? r["body"]);
                    case "WiDynAuth":
                    case "WiDynGetAuth": return Dyn(Secret(r, S(r, "hkey")), S(r, "endpoint"), r["request"]);
                    case "BrFeatures": return Found(store.Find(store.Master, "hoxfeatures", r["document"]));
                    case "BrDeployFeature":
                        var feature = Doc(r["document"]);
                        Secret(r);
                        feature.Remove("_id");
                        feature["approved"] = false;
                        return Added(store.Master, "hoxfeatures", feature);
                    case "WiChargeStripe":
                        return Pays ? Ok("paid") : Fail("Payment not processed: billing is not available here.");
                    default: return Fail($"Unknown call {key}.");
                }
            }
            catch (Exception e)
            {
                return Fail(e.Message);
            }
        }

        private JObject CliAuth(JObject r)
        {
            var login = FindLogin(null, S(r, "user"), S(r, "pwd"));
            if (login == null || login.Item2 != null) return Fail("Invalid user or password.");
            var c = login.Item1;
            var reply = Ok(null);
            foreach (var f in new[] { "secret", "alias", "startaction", "startpage", "mqttuser", "mqttpwd" }) reply[f] = c[f];
            reply["symkey"] = cfg["symkey"];
            return reply;
        }

        /// <summary>
        /// A customer's own login (email and pwd), or a user of the customer's hoxusers, whose pwd
        /// is stored encrypted. Without a customer, every enabled customer is tried.
        /// </summary>
        private Tuple<JObject, JObject> FindLogin(JObject customer, string user, string pwd)
        {
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pwd)) return null;
            var customers = customer != null ? new[] { customer } : store.Find(store.Master, "hoxcustomers", new JObject());
            foreach (var c in customers)
            {
                if (S(c, "email") == user && (S(c, "pwd") == pwd || S(c, "pwd") == IwCript.Encrypt(pwd, false)))
                    return Tuple.Create(c, (JObject)null);
                if (!store.Has(S(c, "secret"))) continue;
                var u = store.Find(S(c, "secret"), "hoxusers", new JObject { ["user"] = user })
                    .FirstOrDefault(x => S(x, "pwd") == IwCript.Encrypt(pwd, false) || S(x, "pwd") == pwd);
                if (u != null) return Tuple.Create(c, u);
            }
            return null;
        }

        private JObject Login(Tuple<JObject, JObject> login, string role)
        {
            if (login == null) return Fail("Invalid user or password.");
            var (c, u) = login;
            var claims = new List<Claim>
            {
                new Claim("name", S(u, "name") ?? S(u, "user") ?? S(c, "email")),
                new Claim("profile", S(u, "profile") ?? "admin"),
                new Claim("role", u == null ? "admin" : S(u, "role") ?? "user"),
                new Claim("hoxrole", role),
                new Claim("secretkey", IwCript.Encrypt(S(c, "secret"), false)),
                new Claim("alias", IwCript.Encrypt(S(c, "alias"), false)),
                new Claim("startpage", "/Wi/Index")
            };
            var key = new SymmetricSecurityKey(Convert.FromBase64String(cfg["symkey"]));
            var token = new JwtSecurityToken("www.tokenissuer.example", null, claims, DateTime.UtcNow,
                DateTime.UtcNow.AddDays(1), new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
            var reply = Ok(S(c, "alias"));
            reply["Token"] = new JwtSecurityTokenHandler().WriteToken(token);
            return reply;
        }

        private JObject NewAccount(JObject r)
        {
            var alias = S(r, "alias") ?? S(r, "email")?.Split('@')[0];
            if (string.IsNullOrEmpty(alias) || string.IsNullOrEmpty(S(r, "email")) || string.IsNullOrEmpty(S(r, "pwd")))
                return Fail("An account needs an email and a pwd.");
            if (Alias(alias) != null) return Fail("This alias is in use.");
            var secret = Guid.NewGuid().ToString("N");
            var cust = new JObject
            {
                ["id"] = alias, ["alias"] = alias, ["email"] = r["email"], ["pwd"] = r["pwd"], ["secret"] = secret,
                ["pk"] = Guid.NewGuid().ToString("N"), ["code"] = Guid.NewGuid().ToString("N"), ["enabled"] = false,
                ["startaction"] = "Home", ["startpage"] = "Index", ["origin"] = r["origin"]
            };
            store.AddAccount(secret);
            store.Insert(store.Master, "hoxcustomers", cust);
            return Ok(alias, "Account created, waiting for activation.");
        }

        private JObject Dyn(string secret, string endpoint, JToken request)
        {
            var def = store.Find(secret, "hoxendpoints", new JObject { ["name"] = endpoint }).FirstOrDefault();
            if (def == null) return Fail($"Unknown endpoint {endpoint}.");
            var container = S(def, "container");
            var doc = Store.AsDoc(request) as JObject ?? new JObject();
            switch (S(def, "action"))
            {
                case "Insert": return Added(secret, container, doc);
                case "Update": return Replaced(secret, container, doc);
                case "Delete": return Deleted(secret, container, doc);
                case "GetById": return Found(store.Find(secret, container, new JObject { ["_id"] = doc["_id"] ?? doc["Id"] }));
                case "Count": return Ok(null, store.Find(secret, container, doc).Length.ToString());
                default: return Found(store.Find(secret, container, doc));
            }
        }

        private JObject AdvProc(JToken document)
        {
            var sql = S(document, "Value") ?? Store.Text(document);
            using (var conn = new MySqlConnection(cfg["DefaultMysqlServer"]))
            {
                conn.Open();
                using (var cmd = new MySqlCommand(sql, conn))
                using (var rd = cmd.ExecuteReader())
                {
                    var rows = new JArray();
                    do
                    {
                        while (rd.Read())
                        {
                            var row = new JObject();
                            for (var i = 0; i < rd.FieldCount; i++)
                                row[rd.GetName(i)] = rd.IsDBNull(i) ? JValue.CreateNull() : JToken.FromObject(rd.GetValue(i));
                            rows.Add(row);
                        }
                    } while (rd.NextResult());
                    rd.Close();
                    var reply = Ok(rd.RecordsAffected.ToString());
                    reply["Results"] = rows;
                    return reply;
                }
            }
        }

        private JObject Added(string secret, string container, JObject doc)
        {
            if (doc == null) return Fail("No document.");
            return Ok(store.Insert(secret, container, doc));
        }

        private JObject Replaced(string secret, string container, JObject doc)
        {
            if (doc == null) return Fail("No document.");
            return store.Replace(secret, container, doc) ? Ok(S(doc, "_id")) : Fail("No record with this _id.");
        }

        private JObject Deleted(string secret, string container, JToken filter)
        {
            var n = store.Delete(secret, container, filter);
            return n > 0 ? Ok(n.ToString()) : Fail("No record matched.");
        }

        private static JObject Found(JObject[] rows)
        {
            var reply = rows.Length == 0 ? Fail("No records found.") : Ok(null, rows.Length.ToString());
            reply["Results"] = new JArray(rows);
            return reply;
        }

        private string Secret(JObject r, string secret = null)
        {
            secret = secret ?? S(r, "secretkey");
            if (!store.Has(secret)) throw new InvalidOperationException("Invalid secret key.");
            return secret;
        }

        private string AliasSecret(string alias)
        {
            var c = Alias(alias);
            if (c == null || !store.Has(S(c, "secret"))) throw new InvalidOperationException("Invalid alias.");
            return S(c, "secret");
        }

        private JObject Alias(string alias) =>
            string.IsNullOrEmpty(alias) ? null : Customer("id", alias) ?? Customer("alias", alias);

        private JObject Customer(string field, string value) =>
            string.IsNullOrEmpty(value) ? null : store.Find(store.Master, "hoxcustomers", new JObject { [field] = value }).FirstOrDefault();

        private static JObject Doc(JToken t) => Store.AsDoc(t) as JObject;

        private static string S(JToken t, string name) => t is JObject o ? Store.Text(o[name]) : null;

        private static JObject Ok(string result, string message = null) =>
            JObject.FromObject(new BasicResponse { Success = true, Result = result, Message = message });

        private static JObject Fail(string error) =>
            JObject.FromObject(new BasicResponse { Success = false, Error = error });
    }
}
