/*
 * Holds the replicator's fixed names and works out the folder where sign-in tokens are stored.
 * GoogleAuthStorePath appends the client id to the base folder from GoogleAuthStorePathInternal.
 * That base folder is a GoogleAuthStore folder next to the running assembly, or one under the
 * user's local application data if that cannot be found.
 */
using System.IO;

namespace EGooglePeopleReplicator
{
    internal static class EStatics
    {
        internal const string DB_ID = "DB39";

        internal const string DATABASENAME = "Google";

        internal const string ENTRYIDSTORE = "GooglePeople";

        internal const string GOOGLEAUTHSTORE = "GoogleAuthStore";

        internal const string m_Application = "MetaDirectory";

        internal const string EREPLICATOR_PASSWORD_PHRASE = "REPLACE_WITH_PASSWORD_PHRASE";

        internal const int iTimeoutSecondsOpenSourceDatabase = 300;

        internal static string GoogleAuthStorePath(string sClientId)
        {
            // Each client id gets its own subfolder: client id abc, with the assembly in folder X,
            // gives X\GoogleAuthStore\abc.
            return Path.Combine(GoogleAuthStorePathInternal, sClientId);
        }

        internal static string GoogleAuthStorePathInternal
        {
            get
            {
                try
                {
                    // Primary: Use the directory containing the executing assembly
                    var exePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    
                    // If executing assembly location is valid, use it
                    string googleAuthStorePath = string.Empty;
                    // An empty or unusable assembly location either throws or leaves the path
                    // empty, and both cases end in the fallback below.
                    if (!string.IsNullOrEmpty(exePath))
                    {
                        googleAuthStorePath = Path.Combine(exePath, GOOGLEAUTHSTORE);
                    }
                    
                    if (!string.IsNullOrEmpty(googleAuthStorePath))
                    {
                        return googleAuthStorePath;
                    }
                }
                catch (System.Exception ex)
                {
                    // The exception is only traced and not rethrown, so the caller always gets a
                    // path.
                    EGooglePeopleLog.Trace("Using fallback path.", ex);
                }
                
                // Fallback: Use LocalApplicationData for user-specific storage when executing assembly location fails
                var localAppDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(localAppDataPath, "jallavik", "MetaServer5", GOOGLEAUTHSTORE);
            }
        }

        internal static string UserDeclinedFilename = "UserDeclined.txt";
    }
}
