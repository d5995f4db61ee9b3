/*
 * Stand-in: the Google People API that EGooglePeopleReplicator reads, and the photo server
 * behind its photo URLs. GET /v1/people/me/connections with personFields (required), pageSize
 * (1-1000, default 100), sortOrder and pageToken answers the persons of people.json, sorted, with
 * only the requested fields, one page at a time with an opaque next token and totalItems; it
 * answers 401 unless the request carries the bearer token that people.json names. Every person
 * gets a photo entry (default true when the person has no photo of their own, as the API does);
 * GET /photos/{id} serves that photo's bytes, the default picture for a person without one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ContactServices
{
    public class PeopleService : StubService
    {
        public static int DefaultPort = 8184;

        private readonly string _token;
        private readonly byte[] _defaultPhoto;
        private readonly List<JObject> _people;

        public PeopleService(string dataFolder)
        {
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(dataFolder, "people.json")));
            _token = (string)data["accessToken"];
            _defaultPhoto = Convert.FromBase64String((string)data["defaultPhoto"]);
            _people = data["people"].Cast<JObject>().ToList();
        }

        protected override void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            if (ctx.Request.HttpMethod != "GET")
                Error(ctx, 405, "METHOD_NOT_ALLOWED", "GET only.");
            else if (path.StartsWith("/photos/"))
            {
                JObject person = _people.FirstOrDefault(p => (string)p["id"] == path.Substring(8));
                if (person == null)
                    Reply(ctx, 404, "text/plain", "no such photo");
                else
                    Reply(ctx, 200, "image/jpeg", person["photo"] == null ? _defaultPhoto : Convert.FromBase64String((string)person["photo"]));
            }
            else if (path != "/v1/people/me/connections")
                Error(ctx, 404, "NOT_FOUND", "Requested entity was not found.");
            else if (ctx.Request.Headers["Authorization"] != "Bearer " + _token)
            {
                ctx.Response.AddHeader("WWW-Authenticate", "Bearer realm=\"https://accounts.google.com/\"");
                Error(ctx, 401, "UNAUTHENTICATED", "Request had invalid authentication credentials.");
            }
            else
                List(ctx, ctx.Request.QueryString["personFields"], ctx.Request.QueryString["pageSize"], ctx.Request.QueryString["sortOrder"], ctx.Request.QueryString["pageToken"]);
        }

        private void List(HttpListenerContext ctx, string personFields, string pageSize, string sortOrder, string pageToken)
        {
            int size = 100, offset = 0;
            if (string.IsNullOrEmpty(personFields))
                Error(ctx, 400, "INVALID_ARGUMENT", "personFields mask is required. Please specify one or more valid paths.");
            else if (pageSize != null && (!int.TryParse(pageSize, out size) || size < 1 || size > 1000))
                Error(ctx, 400, "INVALID_ARGUMENT", "pageSize must be between 1 and 1000.");
            else if (!string.IsNullOrEmpty(pageToken) && (offset = Offset(pageToken)) < 0)
                Error(ctx, 400, "INVALID_ARGUMENT", "Page token is not valid.");
            else
            {
                // Unlike the People API, which answers 400 INVALID_ARGUMENT for a personFields
                // path it does not know, this stub accepts any comma-separated name, and Person
                // silently leaves out names that match no field of the stored person.
                HashSet<string> fields = new HashSet<string>(personFields.Split(','));
                IEnumerable<JObject> sorted = _people;
                // An unrecognised sortOrder keeps the order of people.json here, whereas the API
                // rejects a value outside its enum with 400; LAST_MODIFIED_ASCENDING also keeps
                // the file order rather than sorting by modification time.
                if (sortOrder == "LAST_NAME_ASCENDING")
                    sorted = _people.OrderBy(p => (string)p.SelectToken("names[0].familyName") ?? "", StringComparer.OrdinalIgnoreCase);
                else if (sortOrder == "FIRST_NAME_ASCENDING")
                    sorted = _people.OrderBy(p => (string)p.SelectToken("names[0].givenName") ?? "", StringComparer.OrdinalIgnoreCase);
                else if (sortOrder == "LAST_MODIFIED_DESCENDING")
                    sorted = Enumerable.Reverse(_people);
                JObject page = new JObject
                {
                    ["connections"] = new JArray(sorted.Skip(offset).Take(size).Select(p => Person(p, fields, BaseUrl))),
                    ["totalPeople"] = _people.Count,
                    ["totalItems"] = _people.Count,
                };
                if (!page["connections"].HasValues)
                    page.Remove("connections");     // the API leaves out an empty list
                if (offset + size < _people.Count)
                    page["nextPageToken"] = Convert.ToBase64String(Encoding.UTF8.GetBytes("offset:" + (offset + size)));
                Reply(ctx, 200, "application/json; charset=UTF-8", page.ToString());
            }
        }

        /// <summary>The person as the API gives it: the requested fields only, photo entry and metadata made here.</summary>
        private static JObject Person(JObject p, HashSet<string> fields, string baseUrl)
        {
            string id = (string)p["id"];
            JObject source = new JObject { ["type"] = "CONTACT", ["id"] = id };
            JObject person = new JObject { ["resourceName"] = "people/c" + id, ["etag"] = "%" + id };
            foreach (string field in fields)
            {
                if (field == "metadata")
                    person["metadata"] = new JObject { ["sources"] = new JArray(source) };
                else if (field == "photos")
                {
                    JObject photo = new JObject { ["metadata"] = new JObject { ["primary"] = true, ["source"] = source }, ["url"] = baseUrl + "/photos/" + id };
                    if (p["photo"] == null)
                        photo["default"] = true;
                    person["photos"] = new JArray(photo);
                }
                else if (field != "id" && field != "photo" && p[field] != null)
                    person[field] = p[field];
            }
            return person;
        }

        private static int Offset(string pageToken)
        {
            try
            {
                string text = Encoding.UTF8.GetString(Convert.FromBase64String(pageToken));
                return text.StartsWith("offset:") ? int.Parse(text.Substring(7)) : -1;
            }
            catch (FormatException)
            {
                return -1;
            }
        }

        private static void Error(HttpListenerContext ctx, int code, string status, string message)
        {
            Reply(ctx, code, "application/json; charset=UTF-8", new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message, ["status"] = status } }.ToString());
        }
    }
}
