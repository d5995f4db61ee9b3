/*
 * Parses an authentication XML string into a static UserDataFromXml instance and hands it out as
 * IUserData. Each GetUserData call creates a fresh instance and replaces the static field, so
 * references returned earlier keep their older values. Missing elements give empty strings, false
 * flags, log level 0, and a null password or URL. A separate static ExchangeVersion can be set and
 * read independently of the parse.
 */
using System;
using System.Xml;
using Microsoft.Exchange.WebServices.Data;
using System.Security;
using Jallavik.Shared.Common.Crypto;
using System.Net;

namespace EWSReplicator
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UserDataFromXml : IUserData
    {
        /// <summary>
        /// Key phrase handed to DecryptString for passwords written with a leading '$'.
        /// </summary>
        private static string EREPLICATOR_PASSWORD_PHRASE = "PASSWORD_PHRASE_PLACEHOLDER";
        /// <summary>
        /// Null until the first parse; each parse replaces it with a new instance.
        /// </summary>
        public static UserDataFromXml UserData = null;
        static ExchangeVersion exVersion;
        public static ExchangeVersion GetExVersion()
        {
            return exVersion;
        }

        public static void SetExVersion(ExchangeVersion version)
        {
            exVersion = version;
        }

        public static IUserData GetUserData(string sXml)
        {
            GetUserDataFromXml(sXml);
            return UserData;
        }

        private static string DeNull(string s)
        {
            if (s == null)
                return "";
            return s;
        }

        private static string GetInnerText(XmlDocument xmlDoc, string xPath)
        {
            XmlNode nodeUri = xmlDoc.SelectSingleNode(xPath);
            if (nodeUri != null)
            {
                return DeNull(nodeUri.InnerText);
            }
            return "";
        }

        /**
         * <authentication>
         *   <username>user@mail.example</username>
         *   <password>abracadabra</password>
         *   <uri>https://autodiscover.mail.example</uri>
         *  </authentication>
         *  
        */
        private static void GetUserDataFromXml(string sXml)
        {
            XmlDocument xml = new XmlDocument();

			// Matching is case-sensitive, so an empty, unknown or differently cased value such as
			// "tls11" falls to Tls12.
			SecurityProtocolType GetSecurityType(string sType)
			{
				switch (sType)
				{
					case "SystemDefault": return SecurityProtocolType.SystemDefault;
					case "Ssl3": return SecurityProtocolType.Ssl3;
					case "Tls": return SecurityProtocolType.Tls;
					case "Tls11": return SecurityProtocolType.Tls11;
					case "Tls13": return SecurityProtocolType.Tls13;
					case "Tls12":
					default:
						return SecurityProtocolType.Tls12;
				}

			}

            try
            {

                // The instance is created before LoadXml, so after malformed XML the static field
                // holds a blank instance.
                UserData = new UserDataFromXml();

                xml.LoadXml(sXml);

                string sUri = GetInnerText(xml, "/authentication/uri");
                // An empty uri leaves AutodiscoverUrl null, which makes ConnectToService run
                // autodiscover; a malformed uri throws UriFormatException, which the XmlException
                // catch does not handle.
                if (sUri.Length > 0)
                    UserData.AutodiscoverUrl = new Uri(sUri);
			//
			UserData.FolderID = GetInnerText(xml, "/authentication/folderid");
			//
			string subt = GetInnerText(xml, "/authentication/folderid/@subtree");
			int iTmp = 0;
			// "1" or "5" gives true, "0" gives false, and a missing or non-numeric value gives
			// false.
			if (int.TryParse(subt ,out iTmp))
			{
				UserData.Subtree = (iTmp != 0);
			}
			else
			{
				UserData.Subtree = false;
			}
            //
			UserData.EmailAddress = GetInnerText(xml, "/authentication/username");

			string secStyle = GetInnerText(xml, "/authentication/SecProtoType");
			UserData.SecProtoType = GetSecurityType(secStyle);
			//

            string encryptedPassword = GetInnerText(xml, "/authentication/password");

			string decrypted = encryptedPassword;
			// The whole string, '$' included, is decrypted; anything without that prefix is used
			// as plain text.
			if (encryptedPassword.Length > 0 && encryptedPassword[0] == '$')
				decrypted = ECryptoManager.DecryptString(encryptedPassword, EREPLICATOR_PASSWORD_PHRASE);

			// An empty password leaves Password null on the fresh instance.
			if (decrypted.Length > 0){

                if (UserData.Password != null)
                {
                    UserData.Password.Clear();
                }
                else
                {
                    UserData.Password = new SecureString();
                }
				for (int i = 0; i < decrypted.Length; i++)
                {
                    UserData.Password.AppendChar(decrypted[i]);
                    
                }
            }
            if (int.TryParse(GetInnerText(xml, "/authentication/logging/@level"), out iTmp))
            {
                UserData.LogLevel = iTmp;
            }
            else
            {
                UserData.LogLevel = 0;
            }
            UserData.LogPath = GetInnerText(xml, "/authentication/logging/@path");
            // The showhidden flag is read from the logging element, with the same number rule as
            // subtree.
            if (int.TryParse(GetInnerText(xml, "/authentication/logging/@showhidden"), out iTmp))
            {
                UserData.ShowHiddenFolders = (iTmp != 0);
            }
            else
            {
                UserData.ShowHiddenFolders = false;
            }
            }
            catch (XmlException ex)
            {
                // Only XmlException is wrapped, and only its message is kept.
                throw new Exception(ex.Message);
            }
        }

		/**
		 * <folderid subtree=\"1\"> ... </>
		 * **/
		public string EmailAddress
        {
            // Only the parser can set the address and password.
            get;
            private set;
        }

        public SecureString Password
        {
            get;
            private set;
        }

        /// <summary>
        /// Publicly settable so ConnectToService can store a discovered endpoint.
        /// </summary>
        public Uri AutodiscoverUrl { get; set; }

        /** 
         * folder as configured on client side
         **/
        public string FolderID { get; set; }

        public bool Subtree { get; set; }
        public bool ShowHiddenFolders { get; set; }
        public string LogPath { get; set; }
        public int LogLevel { get; set; }
        public SecurityProtocolType SecProtoType { get; set; }
    }
}
