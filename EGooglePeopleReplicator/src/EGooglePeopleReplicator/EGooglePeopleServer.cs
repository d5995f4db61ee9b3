using System;
using System.Runtime.InteropServices;
using System.IO;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using System.Collections.Generic;
using Google.Apis.Util.Store;
using CyviTor;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.PeopleService.v1;
using System.Text;
using System.Xml;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

/*
 * GooglePeopleConnector.DLL in C++ uses this wrapper dotnet component to access GoogleAPI for reading contacts data
**/

namespace EGooglePeopleReplicator
{
	//
	// https://developers.google.com/google-apps/contacts/v3/
	//
	[ProgId("EGooglePeopleReplicator.EGooglePeopleServer"),
	 ComVisible(true),
	 Guid("07BFB06F-A561-41AF-9522-590D89CA51D3")]
	public class EGooglePeopleServer : IContactSrv, IEGooglePeopleConfig
	{
		public enum EGoogleReplicatorResult
        {
			eSuccess = 0,
			eFailed = -1,
			eWaitTimeout = -2,
			eFileNotExists = -3,
			/// <summary>
			/// Shares the value -3 with eFileNotExists, so the two results cannot be told apart.
			/// </summary>
			eIndexOutOfRange = eFileNotExists,
		};

		//
		// Member data and init
		//	
		private string _ValidatedPathClientId = String.Empty;
		/// <summary>
		/// Static: all server instances share one contact list and one cursor.
		/// </summary>
		static private EGooglePeopleContacts _contacts = null;
		static private int _idxContact;
		CancellationTokenSource _tokCancel = new CancellationTokenSource();

		internal static EGoogleConnectorState eConnectorState { get; private set; }

		//
		// Public function members
		//

		//
		//	ICOMContactSrv
		//	
		public E_RESULT_CODES OpenSourceDatabase(string bstrElementName, string bstrFilterExpression)
		{
			try
			{
				if (!EGooglePeopleSettings.InitSettings(bstrElementName, bstrFilterExpression))
				{
					EGooglePeopleLog.LastError = "Failed to read xml settings!";
					return E_RESULT_CODES.eFAILED;
				}
				// Restores the stored sign-in data before authorizing, so an existing token avoids
				// a new browser prompt.
				EGoogleAuthstore.AuthstoreFolderFromBase64(true, EGooglePeopleSettings.authstore_archive, EGooglePeopleSettings.client_id);

				// Removes the decline marker so a user who refused earlier is prompted again.
				ClearAuthStore(EGooglePeopleSettings.client_id);
				// Because the AuthorizeAsync Task (creating browser in defaultcredentials) might just come to fluke and returns
				// still the the user has not confirmed granting access for our app.
				if (Task.Factory.StartNew(() => { InitAsync(EGooglePeopleSettings.client_id, EGooglePeopleSettings.client_secret, EGooglePeopleSettings.client_user); }).Wait(EStatics.iTimeoutSecondsOpenSourceDatabase * 1000, _tokCancel.Token))
					return E_RESULT_CODES.eOK;

				return E_RESULT_CODES.eWAITTIMEOUT;
			}
			catch (Exception ex)
			{
				EGooglePeopleLog.Trace(ex);
			}

			return E_RESULT_CODES.eFAILED;
		}

		public E_RESULT_CODES CloseSourceDatabase()
		{
			return E_RESULT_CODES.eOK;
		}

		// This method can be called after full search has been executed !
		public E_RESULT_CODES GetContactFirst(out IECOMContact ppContact)
		{
			// Resets the shared cursor that GetContactNext advances.
			_idxContact = 0;
			return GetContactAt(0, out ppContact);
		}

		// This method can be called after full search has been executed !
		public E_RESULT_CODES GetContactNext(out IECOMContact ppContact)
		{
			return GetContactAt(++_idxContact, out ppContact);
		}

		// This method can be called after full search has been executed !
		public E_RESULT_CODES GetContactAt(int nIndex, out IECOMContact ppContact)
		{
			// Throws when sign-in produced no contact list, since _contacts stays null.
			try
			{
				ppContact = (IECOMContact)_contacts[nIndex];
			}
			catch (ArgumentOutOfRangeException)
			{
				// Past the last page, e.g. on an account without connections.
				ppContact = null;
				return E_RESULT_CODES.eINDEXOUTOFRANGE;
			}
			// Null means the page holds fewer items than the index implies.
			if (ppContact != null)
				return E_RESULT_CODES.eOK;
			else
				return E_RESULT_CODES.eFALSE;
		}

		//IContactDispatcher
		public void GetLastError(out string strError)
		{
			if (EGooglePeopleLog.LastError == null)
				strError = String.Empty;
			else
				strError = EGooglePeopleLog.LastError;
		}

		public void RegisterProgressCallback(Object pCallBack)
		{
		}

		//
		//	Private function members
		//
		static private void ClearAuthStore(string client_id)
		{
			try
			{
				/*
				 * Remove UserConfirmation TempFile, if exists this will prevent us from signing in again
				 * This file is created if the user prohibits the access to sign in the connector
				 * once we come back here we remove the file to start a new attempt!
				 * */
				string tempFile = Path.Combine(EStatics.GoogleAuthStorePath(client_id), EStatics.UserDeclinedFilename);
				if (File.Exists(tempFile))
					File.Delete(tempFile);

			}
			catch (IOException ex)
			{
				EGooglePeopleLog.Trace(ex);
			}
		}
		
		internal void InitAsync(string client_id, string client_secret, string client_user)
		{

			//    https://developers.google.com/google-apps/contacts/v3/#using_oauth_20_for_web_server_applications
			var scopes = new List<string>(2)
			{
				"https://www.googleapis.com/auth/contacts.readonly",
			};

			UserCredential credential = null;
			try
			{
				var webTask = GoogleWebAuthorizationBroker.AuthorizeAsync(
					new ClientSecrets { ClientId = client_id, ClientSecret = client_secret },
					scopes,
					client_user,
					CancellationToken.None,
					new FileDataStore(EStatics.GoogleAuthStorePath(client_id), true),
					null
					);

				if (webTask.Wait(EStatics.iTimeoutSecondsOpenSourceDatabase * 1000, _tokCancel.Token))
					credential = webTask.Result;
			}
			catch (TokenResponseException trex)
			{
				// The user denied access to the application, we have to make sure we won´t enter the console again.
				File.WriteAllText(Path.Combine(EStatics.GoogleAuthStorePath(client_id), EStatics.UserDeclinedFilename), "User refused to authorize GoogleConnector, delete this file to prompt for authorization again.");
				EGooglePeopleLog.Trace(trex);

			}
			catch (Exception ex)
			{
				EGooglePeopleLog.Trace(ex);

			}
			// On a wait timeout credential stays null and no contact list is created.
			if (credential == null)
				return;

			_contacts = new EGooglePeopleContacts(credential);
		}

		//
		// Member function for GoogleConnector.DLL
		//
		Tuple<string, string> LoadClientID(string sPathClientId)
		{
			EGooglePeopleLog.NLogger.Trace("Path to clientID: '{0}'", sPathClientId);
			if (!File.Exists(sPathClientId))
				throw new Exception("File not found: " + sPathClientId);

			String ClientIdJson = File.ReadAllText(sPathClientId);
			if (String.IsNullOrEmpty(ClientIdJson))
				throw new Exception("File empty: " + sPathClientId);

			GoogleClientSecrets gcs = null;
			try
			{
				// Secrets are parsed from memory; the text was read as a whole so empty files are
				// caught above.
				gcs = GoogleClientSecrets.FromStream(new MemoryStream(Encoding.UTF8.GetBytes(ClientIdJson)));

				if (String.IsNullOrEmpty(gcs.Secrets.ClientId))
					throw new Exception("client_id is null");
				if (String.IsNullOrEmpty(gcs.Secrets.ClientSecret))
					throw new Exception("client_secret is null");
			}
			catch (Exception ex)
			{
				EGooglePeopleLog.Trace("Can´t decrypt the password.", ex);
			}

			// Reached only when parsing succeeded, since Trace rethrows on failure.
			return new Tuple<string, string>(gcs.Secrets.ClientId, gcs.Secrets.ClientSecret);
		}

		public int ResetAuthStore()
		{
			return (int)EGoogleReplicatorResult.eSuccess;
		}

		//
		// Public function members for IConfigConnector
		// 
		public int ReadConfigurationData(string sPathClientId, out String sClientId, out String sClientPass)
		{
			sClientId = string.Empty;
			sClientPass = string.Empty;
			// Empty path fails without an error; a null path goes on to LoadClientID and fails
			// there.
			if (sPathClientId != string.Empty)
			{
				try
				{
					Tuple<string, string> ident = LoadClientID(sPathClientId);
					sClientId = ident.Item1;
					sClientPass = ident.Item2;
					return (int)EGoogleReplicatorResult.eSuccess;
				}
				catch(Exception ex)
				{
					EGooglePeopleLog.Trace(ex);
				}
			}

			return (int)EGoogleReplicatorResult.eFailed;
		}

		public int SetConfigurationData(string sPathClientId)
		{
			_ValidatedPathClientId = string.Empty;
			try
			{
				LoadClientID(sPathClientId);
				// Set only after LoadClientID succeeded, so the field is empty for any invalid
				// file.
				_ValidatedPathClientId = sPathClientId;
				return (int)EGoogleReplicatorResult.eSuccess;
			}
			catch (Exception ex)
			{
				EGooglePeopleLog.Trace(ex);
			}

			return (int)EGoogleReplicatorResult.eFailed;
		}

		public int GetConfigurationData(out string sXmlAttributes)
		{
			StringBuilder stringBuilder = new StringBuilder();
			using (XmlWriter xmlWriter = XmlWriter.Create(stringBuilder))
			{
				xmlWriter.WriteStartDocument();
				xmlWriter.WriteStartElement("Attributes");
				xmlWriter.WriteStartElement("Attribute");
				Type type = typeof(IECOMContact);
				// EGooglePeopleContact implements IECOMContact explicitly and declares no public
				// properties, so the list of keys is built from the interface's properties.
				foreach (PropertyInfo propertyInfo in type.GetProperties())
					xmlWriter.WriteElementString("Key", propertyInfo.Name);
				xmlWriter.WriteEndElement(); // Attribute
				xmlWriter.WriteEndElement(); // Attributes
				xmlWriter.WriteEndDocument();
			}
			sXmlAttributes = stringBuilder.ToString();
			return (int)EGoogleReplicatorResult.eSuccess;
		}
		
		public int EncodeConfigurationData(string sPathClientId)
		{
			throw new NotSupportedException();
		}

		//
		// Accessor for zip Authstore base64
		//
		public bool GetAuthStoreBase64(out string sAuthstoreBas64)
		{
			return EGoogleAuthstore.AuthstoreFolderToBase64(out sAuthstoreBas64);
        }
    }
}
