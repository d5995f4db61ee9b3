/*
 * Builds and signs GET requests to the NFON portal API and returns the raw response body.
 * InitialUriPath picks the first-page path from the import type. SendRequest stamps the current
 * UTC date, signs the HTTP method, Content-MD5, content type, date and relative path with
 * HMAC-SHA1 keyed by the API secret, and sends the signature, date and MD5 as headers. The signed
 * strings and the sent headers come from the same variables, so they must stay in step.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace NfonReplicator
{
    class NfonConnector
    {
        /// <summary>
        /// Always starts at offset 0; for example, KNumber "K1" with PageSize 100 gives
        /// "/api/customers/K1/phone-books?_offset=0&amp;_pagesize=100". Every type other than
        /// PHONEBOOK goes to phone extensions.
        /// </summary>
        protected string InitialUriPath(NfonConfig cfg)
        {
            if (cfg.Type == NfonConfig.ImportType.PHONEBOOK)
            {
                return string.Format("/api/customers/{0}/phone-books?_offset=0&_pagesize={1}", cfg.KNumber, cfg.PageSize);
            }
            else
                return string.Format("/api/customers/{0}/targets/phone-extensions?_offset=0&_pagesize={1}", cfg.KNumber, cfg.PageSize);
        }

        public string SendRequest(NfonConfig cfg, string url)
        {
            // ServicePointManager is process-wide, so this setting applies to every request made
            // in the process after this point.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            // The "R" (RFC 1123) format is signed and also sent as x-nfon-date, so both use this
            // single value.
            String utcDate = DateTime.UtcNow.ToString("R");
            String contentType = "application/json";
            String contentMD5 = "d41d8cd98f00b204e9800998ecf8427e";
            String signature = Sign(cfg.ApiSecret, "GET", contentMD5, contentType, utcDate, url);

            // url is appended directly after the port, so it must be a relative path starting with
            // '/'; only that relative part is signed above.
            string requestUri = $"{cfg.scheme}://{cfg.host}:{cfg.port}{url}";
            WebRequest request = WebRequest.Create(requestUri);
            request.Method = "GET";
            request.ContentType = contentType;
            ((HttpWebRequest)request).Accept = "*/*";
            request.Headers.Add("Authorization", $"NFON-API {cfg.ApiKey}:{signature}");
            request.Headers.Add("x-nfon-date", utcDate);
            request.Headers.Add("Content-MD5", contentMD5);

            // GetResponse throws a WebException for error statuses, so failures reach the caller
            // as exceptions.
            using (WebResponse response = request.GetResponse())
            using (Stream dataStream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(dataStream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Orders the signed fields as method, MD5, content type, date and path. For non-GET
        /// methods the MD5 and type are empty and are dropped by the list overload, leaving three
        /// lines; a GET gives "GET\n&lt;md5&gt;\napplication/json\n&lt;date&gt;\n&lt;url&gt;".
        /// </summary>
        public static string Sign(string secret, string method, string contentMD5, string contentType, string utcDate, string url)
        {
            var dataList = new List<string> { method }; // http_method

            if (method == "GET")
            {
                dataList.Add(contentMD5); // content_md5
                dataList.Add(contentType); // content_type
            }
            else
            {
                dataList.Add(""); // content_md5
                dataList.Add(""); // content_type
            }

            dataList.Add(utcDate); // date
            dataList.Add(url); // url (uri relative path with query string)
            return Sign(secret, dataList);
        }

        public static string Sign(string secret, List<string> values)
        {
            var str = new StringBuilder();

            foreach (var value in values)
            {
                // Empty values add no line at all rather than a blank line.
                if (value != string.Empty)
                {
                    str.Append(value).Append('\n');
                }
            }

            // Removes the trailing separator, and with it any newlines at the end of the last
            // value.
            return Base64_HMACSHA1(str.ToString().TrimEnd(new char[] { '\n' }), secret);
        }

        /// <summary>
        /// Encodes both the key and the message as UTF-8; the 20-byte SHA-1 HMAC becomes a
        /// 28-character Base64 string.
        /// </summary>
        private static string Base64_HMACSHA1(string message, string secret)
        {
            var encoding = new UTF8Encoding();
            HMACSHA1 hmac = new HMACSHA1(encoding.GetBytes(secret));
            byte[] data = encoding.GetBytes(message);
            var hash = hmac.ComputeHash(data);
            return Convert.ToBase64String(hash);
        }
    }
}
