/*
 * A COM-visible settings object that reads and writes one static NfonConfig in pairs of get and
 * set methods, grouped as authentication, connection, and extra options. Because the config is
 * static, every instance in the process shares the same values. The values can also be read or
 * replaced as a whole through JSON in the NfonConfig format.
 */
using System;
using System.Runtime.InteropServices;

namespace NfonReplicator
{
    [ComVisible(true)]
    [Guid("5C25548F-4307-4B6F-AE7B-EDC48EA9AA52")]
    [ProgId("NfonReplicator.NfonSettings")]
    public class NfonSettings : INfonSettings
    {
        /// <summary>
        /// Starts with the NfonConfig defaults and lasts for the life of the process.
        /// </summary>
        private static NfonConfig _cfg = new NfonConfig();

        public void GetAuthentication(out string ApiKey, out string ApiSecret, out string KNumber)
        {
            ApiKey = _cfg.ApiKey;
            ApiSecret = _cfg.ApiSecret;
            KNumber = _cfg.KNumber;
        }

        public void SetAuthentication(string ApiKey, string ApiSecret, string KNumber)
        {
            _cfg.ApiKey = ApiKey;
            _cfg.ApiSecret = ApiSecret;
            _cfg.KNumber = KNumber;
        }

        public void GetConnection(out string sScheme, out string sHost, out int nPort)
        {
            sScheme = _cfg.scheme;
            sHost = _cfg.host;
            nPort = _cfg.port;
        }

        public void SetConnection(string sScheme, string sHost, int nPort)
        {
            _cfg.scheme = sScheme;
            _cfg.host = sHost;
            _cfg.port = nPort;
        }

        public void GetExtra(out bool bAddRestricted, out int nImportType, out int nPageSize)
        {
            bAddRestricted = _cfg.AddRestricted;
            nImportType = (int)_cfg.Type;
            nPageSize = _cfg.PageSize;
        }

        public void SetExtra(bool bAddRestricted, int nImportType, int nPageSize)
        {
            _cfg.AddRestricted = bAddRestricted;
            // Not range-checked; for example, 2 becomes EXTENSIONS, and any other integer is
            // stored as given.
            _cfg.Type = (NfonConfig.ImportType)nImportType;
            _cfg.PageSize = nPageSize;
        }

        public void GetAsJson(out string sJsonSettings)
        {
            NfonConfig.GetAsJson(_cfg, out sJsonSettings);
        }

        /// <summary>
        /// Replaces the whole config, so keys missing from the JSON revert to defaults rather than
        /// keeping earlier values. A null string throws before the try. A parse failure returns
        /// false and leaves _cfg unchanged, because the assignment happens only after ParseConfig
        /// succeeds.
        /// </summary>
        public bool SetToJson(string sJsonSettings)
        {
            if (sJsonSettings.Length == 0)
                return false;
            try
            {
                _cfg = NfonConfig.ParseConfig(sJsonSettings);
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }
    }
}
