/*
 * Stand-in: the NFON PBX portal REST API as NfonReplicator calls it (GET requests signed with
 * "NFON-API key:signature"): the customer record, its phone-book entries and its phone extensions,
 * paged by _offset/_pagesize with a "next" link. Data: stubs/data/nfon.json.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ContactServices
{
    public class PbxService : StubService
    {
        public static int DefaultPort = 8181;

        private readonly JObject _data;

        public PbxService(string dataFolder)
        {
            _data = JObject.Parse(File.ReadAllText(Path.Combine(dataFolder, "nfon.json")));
        }

        protected override void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest request = ctx.Request;
            if (!Authorized(request))
            {
                Reply(ctx, 401, "application/json", "{\"detail\":\"signature mismatch or unknown key\"}");
                return;
            }
            Match route = Regex.Match(request.Url.AbsolutePath, "^/api/customers/([^/]+)(/phone-books|/targets/phone-extensions)?$");
            JObject customer = route.Success ? _data["customers"][route.Groups[1].Value] as JObject : null;
            if (customer == null)
            {
                Reply(ctx, 404, "application/json", "{\"detail\":\"not found\"}");
                return;
            }
            string path = request.Url.AbsolutePath;
            if (route.Groups[2].Value.Length == 0)
            {
                Reply(ctx, 200, "application/json", Item(path, (JObject)customer["record"]).ToString());
                return;
            }
            bool phoneBook = route.Groups[2].Value == "/phone-books";
            JObject[] entries = customer[phoneBook ? "phoneBook" : "extensions"].Cast<JObject>().ToArray();
            int offset = int.TryParse(request.QueryString["_offset"], out int o) ? Math.Max(o, 0) : 0;
            int pageSize = int.TryParse(request.QueryString["_pagesize"], out int s) && s > 0 ? s : 100;
            JArray links = new JArray();
            if (offset + pageSize < entries.Length)
                links.Add(new JObject { ["rel"] = "next", ["href"] = $"{path}?_offset={offset + pageSize}&_pagesize={pageSize}" });
            JObject page = new JObject
            {
                ["offset"] = offset,
                ["total"] = entries.Length,
                ["items"] = new JArray(entries.Skip(offset).Take(pageSize)
                    .Select(e => Item(path + "/" + (phoneBook ? e["phonebookEntryId"] : e["extensionNumber"]), e))),
                ["links"] = links
            };
            Reply(ctx, 200, "application/json", page.ToString());
        }

        /// <summary>An API resource: its href, a self link and its fields as name/value pairs.</summary>
        private static JObject Item(string href, JObject fields)
        {
            return new JObject
            {
                ["href"] = href,
                ["links"] = new JArray(new JObject { ["rel"] = "self", ["href"] = href }),
                ["data"] = new JArray(fields.Properties().Select(p => new JObject { ["name"] = p.Name, ["value"] = p.Value }))
            };
        }

        /// <summary>Recomputes the request's signature from the key's secret: method, Content-MD5,
        /// Content-Type, x-nfon-date and path with query, non-empty ones joined by newlines, HMAC-SHA1, base64.</summary>
        private bool Authorized(HttpListenerRequest request)
        {
            Match auth = Regex.Match(request.Headers["Authorization"] ?? "", "^NFON-API ([^:]+):(.+)$");
            string secret = auth.Success ? (string)_data["keys"][auth.Groups[1].Value] : null;
            if (secret == null)
                return false;
            var values = new List<string> { request.HttpMethod, request.Headers["Content-MD5"], request.ContentType, request.Headers["x-nfon-date"], request.RawUrl };
            string message = string.Join("\n", values.Where(v => !string.IsNullOrEmpty(v)));
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(secret)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(message))) == auth.Groups[2].Value;
        }
    }
}
