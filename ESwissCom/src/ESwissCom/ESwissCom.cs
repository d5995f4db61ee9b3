/*
 * COM entry point for Swisscom directory lookups. Init must be called first to set the TLS
 * protocols, store the search type and sign in through the shared HTTP client. SearchContact turns
 * the filled find options into a JSON pattern for SearchLight, or hands off to SearchNumber, which
 * converts a Swiss number for LookupLight. The client and the search type are static, so all
 * instances share one session and one setting. Failures are caught, stored in LastError and
 * logged, and the search methods then return null; GetLastError and GetLastErrorDetailed read that
 * stored state back.
 */
using CyviTor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;

namespace ESwissCom
{
    [Guid("774F3FBA-7EDB-43BB-ADB6-F60825D21154")]
    [ProgId("ESwissCom")]
    public class ESwissCom : ISwissCom
    {
        private static readonly ESwissComHttpClient client = new ESwissComHttpClient();
        private static etvSearchType etvSearch;
        internal static Logger m_Log = LogManager.GetCurrentClassLogger();

        public bool Init(string sUser, string sPass, etvSearchType etv)
        {
            // Sets the protocol for every ServicePointManager connection in the process, not just
            // this client's, before the sign-in request is made.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            try
            {
                etvSearch = etv;
                return client.Access(sUser, sPass);
            }
            catch (Exception ex)
            {
                LastError.Message = ex.Message;
                LastError.Description = ex.ToString();
                m_Log.Error(ex);
            }

            return false;
        }

        public void Exit()
        {
        }

        /// <summary>
        /// In Automatic mode the pattern decides: a trailing asterisk selects Like, otherwise
        /// Default. Any other configured mode is returned unchanged as its integer value. Callers
        /// check for an empty pattern first, because Last throws on an empty string.
        /// </summary>
        private int CheckAutomaticSearchType(etvSearchType eType, string sPattern)
        {
            if(etvSearch == etvSearchType.Automatic)
            {
                if (sPattern.Last() == '*')
                    eType = etvSearchType.Like;
                else
                    eType = etvSearchType.Default;
            }
            return (int)eType;
        }

        public object SearchContact(IDatabaseFindOptions findOptions)
        {
            try
            {
                // Create json search pattern
                JObject jSearchPattern = new JObject();

                // Last Name
                // If LastName ends with "*" then LastnameSearchType = Like
                if (!string.IsNullOrEmpty(findOptions.LastName))
                {
                    jSearchPattern["lastnameSearchType"] = CheckAutomaticSearchType(etvSearch, findOptions.LastName);
                    // Trimming comes after the search type is chosen, because that check needs the
                    // trailing asterisk. Trim removes asterisks from both ends, and the trimmed
                    // value is written back into the caller's options.
                    findOptions.LastName = findOptions.LastName.Trim(new char[] { '*' });
                    jSearchPattern["lastname"] = findOptions.LastName;
                }

                // First Name
                // If FirstName ends with "*" then FirstnameSearchType = Like
                if (!string.IsNullOrEmpty(findOptions.FirstName))
                {
                    jSearchPattern["firstnameSearchType"] = CheckAutomaticSearchType(etvSearch, findOptions.FirstName);
                    findOptions.FirstName = findOptions.FirstName.Trim(new char[] { '*' });
                    jSearchPattern["firstname"] = findOptions.FirstName;
                }

                // Street address
                // If StreetAddress ends with "*" then StreetSearchType = Like
                if (!string.IsNullOrEmpty(findOptions.StreetAddress))
                {
                    jSearchPattern["streetSearchType"] = CheckAutomaticSearchType(etvSearch, findOptions.StreetAddress);
                    findOptions.StreetAddress = findOptions.StreetAddress.Trim(new char[] { '*' });
                    jSearchPattern["Street"] = findOptions.StreetAddress;
                }

                // Area Code
                if (!string.IsNullOrEmpty(findOptions.AreaCode))
                {
                    findOptions.AreaCode = findOptions.AreaCode.Trim(new char[] { '*' });
                    jSearchPattern["zip"] = findOptions.AreaCode;
                }

                // Location
                if (!string.IsNullOrEmpty(findOptions.Location))
                {
                    findOptions.Location = findOptions.Location.Trim(new char[] { '*' });
                    jSearchPattern["location"] = findOptions.Location;
                }

                // Phone number
                if (!string.IsNullOrEmpty(findOptions.PhoneNo))
                    return SearchNumber(findOptions);

                // Reached only when no phone number is given; a phone number makes the method
                // return SearchNumber's result and drop the name and address criteria built above.
                return client.SearchLight(jSearchPattern.ToString());
            }
            catch (Exception ex)
            {
                LastError.Message = ex.Message;
                LastError.Description = ex.ToString();
                m_Log.Error(ex);
            }
            return null;
        }

        public object SearchNumber(IDatabaseFindOptions findOptions)
        {
            try
            {
                findOptions.PhoneNo = findOptions.PhoneNo.Trim(new char[] { '*' });
                // Rewrites a +41 or 0041 prefix to a leading zero, so "+41441234567" becomes
                // "0441234567". Any other input, including one with spaces, is sent as given.
                var sPtrn = "0";
                if (findOptions.PhoneNo.Length > 3 && findOptions.PhoneNo.Substring(0, 3) == "+41")
                {
                    sPtrn += findOptions.PhoneNo.Substring(3);
                }
                else if (findOptions.PhoneNo.Length > 4 && findOptions.PhoneNo.Substring(0, 4) == "0041")
                {
                    sPtrn += findOptions.PhoneNo.Substring(4);
                }
                else
                {
                    sPtrn = findOptions.PhoneNo;
                }

                // Create json pattern for API call
                var jSearchPattern = new JObject();
                jSearchPattern["value"] = sPtrn;
                return client.LookupLight(jSearchPattern.ToString());
            }
            catch (Exception ex)
            {
                LastError.Message = ex.Message;
                LastError.Description = ex.ToString();
                m_Log.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Joins the message and description with " : ", or returns the description alone when no
        /// message is stored.
        /// </summary>
        public string GetLastError()
        {
            if (!string.IsNullOrEmpty(LastError.Message))
            {
                return LastError.Message + " : " + LastError.Description;
            }
            else
                return LastError.Description;
        }

        public int GetLastErrorDetailed(out string sError, out string sErrorTranslated)
        {
            sError = LastError.Message;
            sErrorTranslated = LastError.Description;
            // The return value is always 0; the details come back only through the out parameters.
            return 0;
        }
    }
}
