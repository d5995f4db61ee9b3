/*
 * COM-visible configuration contract: integer-returning calls set, get, encode and read client
 * credential data for a path, reset an auth store, and export it as Base64.
 */
using Jallavik.Shared.Common.Crypto;
using System.Runtime.InteropServices;

namespace EGooglePeopleReplicator
{
    [ComVisible(true)]
    public interface IEGooglePeopleConfig
    {
        int SetConfigurationData(string sPathClientId);

        int GetConfigurationData(out string sXmlAttributes);

        int EncodeConfigurationData(string sPathClientId);

        int ReadConfigurationData(string sPathClientId, out string sClientId, out string sClientPass);

        int ResetAuthStore();

        bool GetAuthStoreBase64(out string sAuthstoreBas64);
    }
}
