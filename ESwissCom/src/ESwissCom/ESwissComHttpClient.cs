/*
 * Wraps a JSON HTTP directory service behind blocking calls. Access posts the user name and
 * password as URI query parameters. It keeps the returned bearer token in a static field that
 * every instance shares, and stores the expiry and credentials on the instance. SearchLight and
 * LookupLight call Access again with the stored credentials once the expiry has passed. They then
 * post the caller's JSON pattern with that token and wrap the records at Data[0].EtvRecords in an
 * EContacts. When the response body carries no token or no records, they return false or null and
 * fill LastError from that body.
 */
using CyviTor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Text;

namespace ESwissCom
{
    internal class ESwissComHttpClient
    {
        private static EContacts oContacts;
        private static string accessToken = string.Empty;
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Set at construction, so a new instance already counts as expired on its first search and
        /// calls Access with the empty stored credentials unless Access ran first.
        /// </summary>
        private DateTime _dtExpiration = DateTime.Now;
        private string _sUser = string.Empty;
        private string _sPass = string.Empty;

        // Base address of the directory service; the environment variable ESWISSCOM_BASE_ADDRESS overrides it.
        private static string BaseAddress => (Environment.GetEnvironmentVariable("ESWISSCOM_BASE_ADDRESS") ?? "https://api.multisource.ch").TrimEnd('/');

        public bool Access(string sUser, string sPass)
        {
            var se_sUser = WebUtility.UrlEncode(sUser);
            var se_sPass = WebUtility.UrlEncode(sPass);
            var uri = new Uri(BaseAddress + "/api/auth/AccessToken?username=" + se_sUser + "&password=" + se_sPass);

            // Wait blocks until the post finishes on a pool thread; an error status from
            // EnsureSuccessStatusCode reaches the caller as an AggregateException from Wait, not
            // as a false result.
            var task = System.Threading.Tasks.Task.Run(() => PostAccess(uri));
            task.Wait();
            var result = (JsonConvert.DeserializeObject(task.Result) as JObject);
            var sToken = result["access_token"];
            if (sToken != null)
            {
                var iExpiresIn = result["expires_in"];
                // expires_in is taken as seconds, so 3600 puts the expiry one hour from now.
                _dtExpiration = DateTime.Now.AddSeconds(double.Parse(iExpiresIn.ToString()));
                _sUser = sUser;
                _sPass = sPass;

                ESwissCom.m_Log.Info("New token aquired. Expires: " + _dtExpiration.ToString());

                accessToken = sToken.ToString();
                return true;
            }
            else
            {
                // Reached only when the body has no access_token; the error fields come from that
                // same body.
                LastError.Message = result["error"].ToString();
                LastError.Description = result["error_description"].ToString();
                return false;
            }
        }

        public IECOMContacts SearchLight(string jsSearchPattern)
        {
            if (_dtExpiration < DateTime.Now)
            {
                if (!Access(_sUser, _sPass))
                    return null;
            }

            var postUri = new Uri(BaseAddress + "/api/etv/searchlight");
            HttpContent bodyContent = new StringContent(jsSearchPattern, Encoding.UTF8, "application/json");

            var task = System.Threading.Tasks.Task.Run(() => PostSearch(postUri, bodyContent));
            task.Wait();

            var result = (JsonConvert.DeserializeObject(task.Result) as JObject);
            // A body without EtvRecords under the first Data element is read as an error reply
            // with Message and MessageDetail.
            var jContacts = result.SelectToken("$.Data[0].EtvRecords");
            if (jContacts != null)
            {
                // The static field holds the latest result for all instances.
                oContacts = new EContacts(jContacts);
                return oContacts;
            }
            else
            {
                LastError.Message = result["Message"].ToString();
                LastError.Description = result["MessageDetail"].ToString();
                return null;
            }
        }

        /// <summary>
        /// Same flow as SearchLight; only the endpoint path differs.
        /// </summary>
        public IECOMContacts LookupLight(string jsSearchPattern)
        {
            if (_dtExpiration < DateTime.Now)
            {
                if (!Access(_sUser, _sPass))
                    return null;
            }

            var postUri = new Uri(BaseAddress + "/api/etv/lookuplight");
            HttpContent bodyContent = new StringContent(jsSearchPattern, Encoding.UTF8, "application/json");

            var task = System.Threading.Tasks.Task.Run(() => PostSearch(postUri, bodyContent));
            task.Wait();

            var result = (JsonConvert.DeserializeObject(task.Result) as JObject);
            var jContacts = result.SelectToken("$.Data[0].EtvRecords");
            if (jContacts != null)
            {
                oContacts = new EContacts(jContacts);
                return oContacts;
            }
            else
            {
                LastError.Message = result["Message"].ToString();
                LastError.Description = result["MessageDetail"].ToString();
                return null;
            }
        }

        private static async System.Threading.Tasks.Task<string> PostAccess(Uri u)
        {
            // The body is empty; the credentials travel in the URI built by Access.
            var requestBody = "";
            HttpContent bodyContent = new StringContent(requestBody, Encoding.UTF8, "application/json");
            using (HttpResponseMessage response = await client.PostAsync(u, bodyContent))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        private static async System.Threading.Tasks.Task<string> PostSearch(Uri u, HttpContent c)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, u) { Content = c };
            // The token is read when the request is built, so it is whatever the most recent
            // successful Access on any instance stored.
            request.Headers.Add("Authorization", "bearer " + accessToken);
            using (HttpResponseMessage response = await client.SendAsync(request))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }
    }
}
