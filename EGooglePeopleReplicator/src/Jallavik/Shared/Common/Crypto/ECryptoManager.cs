/*
 * Wraps EDefaultEncryptionWithMAC so callers get the result as a return value; if nothing is
 * written, the empty starting string is returned.
 */
namespace Jallavik.Shared.Common.Crypto
{
    internal class ECryptoManager
    {
        public static string EncryptString(string text, string key)
        {
            string data = "";
            EDefaultEncryptionWithMAC.Encode(text, key, ref data);
            return data;
        }

        public static string DecryptString(string text, string key)
        {
            string data = "";
            EDefaultEncryptionWithMAC.Decode(text, key, ref data);
            return data;
        }
    }
}
