/*
 * Stand-in: the phone-directory REST service that ESwissCom calls. POST /api/auth/AccessToken
 * (username and password in the query) hands out a bearer token with its expires_in; POST
 * /api/etv/searchlight finds entries by lastname, firstname, Street (search type 0 whole word,
 * 1 prefix, 2 sound-alike), zip and location; POST /api/etv/lookuplight finds entries by a number
 * in national form. Users and entries come from swisscom.json.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ContactServices
{
    public class DirectoryService : StubService
    {
        public static int DefaultPort = 8183;

        private readonly JArray _users;
        private readonly JArray _entries;
        private readonly ConcurrentDictionary<string, DateTime> _tokens = new ConcurrentDictionary<string, DateTime>();

        public DirectoryService(string dataFolder)
        {
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(dataFolder, "swisscom.json")));
            _users = (JArray)data["users"];
            _entries = (JArray)data["entries"];
        }

        protected override void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath.ToLowerInvariant();
            if (ctx.Request.HttpMethod != "POST")
                Reply(ctx, 405, "text/plain", "POST only");
            else if (path == "/api/auth/accesstoken")
                Json(ctx, AccessToken(ctx.Request.QueryString["username"], ctx.Request.QueryString["password"]));
            else if (path != "/api/etv/searchlight" && path != "/api/etv/lookuplight")
                Reply(ctx, 404, "text/plain", "not found");
            else if (!Authorized(ctx.Request.Headers["Authorization"]))
                Json(ctx, Message("Authorization has been denied for this request.", "The bearer token is missing, unknown or expired."));
            else
            {
                try
                {
                    JObject query = JObject.Parse(ReadBody(ctx.Request));
                    IEnumerable<JToken> found = path.EndsWith("searchlight") ? Search(query) : Lookup(query);
                    Json(ctx, new JObject { ["Data"] = new JArray(new JObject { ["EtvRecords"] = new JArray(found) }) });
                }
                catch (Exception ex) when (ex is ArgumentException || ex is Newtonsoft.Json.JsonException)
                {
                    Json(ctx, Message("The request is invalid.", ex.Message));
                }
            }
        }

        private JObject AccessToken(string username, string password)
        {
            JToken user = _users.FirstOrDefault(u => (string)u["username"] == username && (string)u["password"] == password);
            if (user == null)
                return new JObject { ["error"] = "invalid_grant", ["error_description"] = "The user name or password is incorrect." };
            string token = Guid.NewGuid().ToString("N");
            int expiresIn = (int)user["expires_in"];
            _tokens[token] = DateTime.UtcNow.AddSeconds(expiresIn);
            return new JObject { ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = expiresIn };
        }

        private bool Authorized(string header)
        {
            DateTime expires;
            return header != null && header.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase)
                && _tokens.TryGetValue(header.Substring(7).Trim(), out expires) && expires > DateTime.UtcNow;
        }

        private IEnumerable<JToken> Search(JObject query)
        {
            // (request field, its search type field, entry field)
            string[][] criteria =
            {
                new[] { "lastname", "lastnameSearchType", "Lastname" },
                new[] { "firstname", "firstnameSearchType", "Firstname" },
                new[] { "Street", "streetSearchType", "Street" },
                new[] { "zip", null, "Zip" },
                new[] { "location", null, "Location" },
            };
            var given = new List<Func<JToken, bool>>();
            foreach (string[] c in criteria)
            {
                string value = ((string)query.GetValue(c[0], StringComparison.OrdinalIgnoreCase) ?? "").Trim();
                if (value.Length == 0)
                    continue;
                int type = c[1] == null ? 0 : (int?)query.GetValue(c[1], StringComparison.OrdinalIgnoreCase) ?? 0;
                if (type < 0 || type > 2)
                    throw new ArgumentException(c[1] + " must be 0 (whole word), 1 (prefix) or 2 (sound-alike).");
                string field = c[2];
                given.Add(add => Matches((string)add[field] ?? "", value, type));
            }
            if (given.Count == 0)
                throw new ArgumentException("Give at least one of lastname, firstname, Street, zip and location.");
            return _entries.Where(e => e["EntryAdds"].Any(add => given.All(match => match(add))));
        }

        private IEnumerable<JToken> Lookup(JObject query)
        {
            string number = Digits((string)query.GetValue("value", StringComparison.OrdinalIgnoreCase));
            if (number.Length == 0)
                throw new ArgumentException("Give the number as value.");
            return _entries.Where(e => e["EntryAdds"].Any(add => add["Services"].Any(s => Digits((string)s["Value"]) == number)));
        }

        private static bool Matches(string field, string value, int type)
        {
            if (type == 2)
                return Regex.Split(field, @"\W+").Any(word => Sound(word) == Sound(value));
            string pattern = @"(?<!\w)" + Regex.Escape(value) + (type == 0 ? @"(?!\w)" : "");
            return Regex.IsMatch(field, pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>The stand-in's sound-alike rule: umlauts spelled out, ph as f, letters of one
        /// sound group alike (b/p, d/t, f/v/w, c/g/k/q, s/x/z), vowels, y and h dropped after the
        /// first letter, repeats collapsed. Meier, Maier and Meyer give "mr".</summary>
        private static string Sound(string word)
        {
            string text = word.ToLowerInvariant().Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue").Replace("ß", "ss").Replace("ph", "f");
            StringBuilder code = new StringBuilder();
            foreach (char c in text.Where(char.IsLetter))
            {
                int group = "bpdtfvwcgkqsxz".IndexOf(c);
                char k = group < 0 ? c : "bbddfffkkkksss"[group];
                if (code.Length > 0 && ("aeiouyh".IndexOf(k) >= 0 || code[code.Length - 1] == k))
                    continue;
                code.Append(k);
            }
            return code.ToString();
        }

        private static string Digits(string text)
        {
            return new string((text ?? "").Where(char.IsDigit).ToArray());
        }

        private static JObject Message(string message, string detail)
        {
            return new JObject { ["Message"] = message, ["MessageDetail"] = detail };
        }

        private static void Json(HttpListenerContext ctx, JObject body)
        {
            Reply(ctx, 200, "application/json; charset=utf-8", body.ToString());
        }
    }
}
