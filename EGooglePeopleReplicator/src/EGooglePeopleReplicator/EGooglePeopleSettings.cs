/*
 * Holds the fixed People API request settings and the per-run account values, all as static state
 * shared across the program. InitSettings must run before the account values are read: it stores
 * the client id, then loads the XML profile into one shared XmlDocument and copies the user name,
 * secret and sign-in archive text into the private backing fields.
 */
namespace EGooglePeopleReplicator
{
    internal static class EGooglePeopleSettings
    {
        /// <summary>
        /// people/me addresses the signed-in user's own record in the People API.
        /// </summary>
        public static string Resource { get { return "people/me"; } }

        public static string PersonFields
        {
            get
            {
                // Each piece ends in a comma before the next one starts, so the joined list has no
                // gaps or spaces; keep that pattern when adding a field.
                return "addresses,ageRanges,biographies,birthdays,calendarUrls,clientData,coverPhotos," +
                       "emailAddresses,events,externalIds,genders,imClients,interests,locales,locations," +
                       "memberships,metadata,miscKeywords,names,nicknames,occupations,organizations,phoneNumbers," +
                       "photos,relations,sipAddresses,skills,urls,userDefined";
            }
        }

        public static int PageSize { get { return 1000; } }

        public static string client_id { get { return _client_id; } private set { _client_id = value; } }

        public static string client_user { get { return _client_user; } private set { _client_user = value; } }

        public static string client_secret { get { return _client_secret; } private set { _client_secret = value; } }

        public static string authstore_archive { get { return _authstore_archive; } private set { _authstore_archive = value; } }

        private static string _client_id;
        private static string _client_user;
        private static string _client_secret;
        private static string _authstore_archive;

        private static System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();

        /// <summary>
        /// The client id is stored before parsing, so it is set even when LoadXml throws an
        /// XmlException on a malformed profile.
        /// </summary>
        public static bool InitSettings(string sClientId, string sXmlUserPass)
        {
            client_id = sClientId;

            // Next, parse the user/pass from the XML profile
            xmlDoc.LoadXml(sXmlUserPass);

            System.Xml.XmlElement root = xmlDoc.DocumentElement;
            if (root != null)
            {
                // The XPath paths are absolute, so the root element must be GooglePeopleRoot. A
                // missing element leaves the value from any earlier call in place, because the
                // fields are never cleared.
                System.Xml.XmlNode node = root.SelectSingleNode("/GooglePeopleRoot/SourceUserName");
                if (node != null)
                {
                    client_user = node.InnerText;
                }

                node = root.SelectSingleNode("/GooglePeopleRoot/SourceUserPass");
                if (node != null)
                {
                    client_secret = node.InnerText;
                }

                node = root.SelectSingleNode("/GooglePeopleRoot/GoogleAuthStore");
                if (node != null)
                {
                    authstore_archive = node.InnerText;
                }

                // Only the user name and secret decide success; the sign-in archive may be absent.
                return (!string.IsNullOrEmpty(client_user) && !string.IsNullOrEmpty(client_secret));
            }

            return(false);  
        }
    }
}
