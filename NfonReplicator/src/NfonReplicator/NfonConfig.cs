/*
 * Holds the NFON portal API settings: connection target, credentials, customer number, import
 * type, page size and whether restricted entries are kept. The constructor supplies defaults, and
 * ParseConfig overlays a JSON object on them. apiKey, apiSecret and kNumber are required; every
 * other key is optional and keeps its default when absent. GetAsJson writes the same key names
 * that ParseConfig reads, including the capitalised "PageSize", so its output parses back to the
 * same values.
 */
using Newtonsoft.Json.Linq;
using System;

namespace NfonReplicator
{
    class NfonConfig
    {
        public NfonConfig()
        {
            scheme = "https";
            host = "portal-api.nfon.net";
            port = 8090;
            AddRestricted = false;
            Type = ImportType.PHONEBOOK;
            PageSize = 100;
            ApiKey = @"";
            ApiSecret = "";
            KNumber = "";
        }

        public string scheme { get; set; }
        public string host { get; set; }
        public int port { get; set; }
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
        public string KNumber { get; set; }
        public bool AddRestricted { get; set; }
        public ImportType Type { get; set; }
        public int PageSize { get; set; }

        /// <summary>
        /// PHONEBOOK is 1 and EXTENSIONS is implicitly 2; these integers are what the JSON "type"
        /// key and NfonSettings.SetExtra carry.
        /// </summary>
        public enum ImportType { PHONEBOOK = 1, EXTENSIONS };

        /// <summary>
        /// Throws instead of returning null. Missing or blank required keys set LastError and raise
        /// InvalidOperationException with that message, and a value of the wrong JSON type fails in
        /// its cast.
        /// </summary>
        public static NfonConfig ParseConfig(string sJson)
        {
            // A JSON array or scalar fails this cast, and the text "null" yields a null object
            // that the lookups below cannot read.
            JObject data = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(sJson);

            if (String.IsNullOrWhiteSpace(data["apiKey"]?.ToString()) || String.IsNullOrWhiteSpace(data["apiSecret"]?.ToString()) || String.IsNullOrWhiteSpace(data["kNumber"]?.ToString()))
            {
                NfonReplicatorLog.Error("Some required configuration values are missing");
                throw new System.InvalidOperationException(NfonReplicatorLog.LastError);
            }

            var cfg = new NfonConfig { ApiKey = data["apiKey"].ToString(), ApiSecret = data["apiSecret"].ToString(), KNumber = data["kNumber"].ToString() };
            if (data["addRestricted"] != null) cfg.AddRestricted = (bool)(data["addRestricted"]);
            // Any integer is accepted without a range check; for example, 2 becomes EXTENSIONS,
            // and 5 is stored as is and later handled like PHONEBOOK only where code compares
            // against EXTENSIONS.
            if (data["type"] != null) cfg.Type = (ImportType)(int)data["type"];
            if (data["scheme"] != null) cfg.scheme = data["scheme"].ToString();
            if (data["host"] != null) cfg.host = data["host"].ToString();
            if (data["port"] != null) cfg.port = (int)data["port"];
            if (data["PageSize"] != null) cfg.PageSize = (int)data["PageSize"];

            return cfg;
        }

        public static void GetAsJson(NfonConfig cfg, out string sJson)
        {
            JObject o = new JObject();
            o["kNumber"] = cfg.KNumber;
            o["apiKey"] = cfg.ApiKey;
            o["apiSecret"] = cfg.ApiSecret;
            o["scheme"] = cfg.scheme;
            o["host"] = cfg.host;
            o["port"] = cfg.port;
            o["addRestricted"] = cfg.AddRestricted;
            o["type"] = (int)cfg.Type;
            o["PageSize"] = cfg.PageSize;
            sJson = Newtonsoft.Json.JsonConvert.SerializeObject(o);
        }
    }
}
