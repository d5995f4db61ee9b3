/*
 * Reads contacts for replication from an HTTP service that returns pages of XML customer records,
 * and exposes each record through a key-to-value lookup. EAranesConfig holds process-wide state:
 * connection data, paging and timeout settings, and a map from field keys to XPath expressions.
 * SetAccess must run first, because it fills that map and the URL and credentials that the
 * EAranesContacts constructor reads. EAranesContacts then pages through the service and moves one
 * shared navigator from customer to customer. Each EAranesContact it hands out resolves keys
 * through GetXPath against that navigator.
 */
using Jallavik.Shared.Common.Crypto;
using CyviTor;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Policy;
using System.Xml;
using System.Xml.XPath;

namespace EAranesReplicator
{
	/// <summary>
	/// Every member is static, so each call to SetAccess or GetFields changes the settings for all
	/// later contacts and requests in the process.
	/// </summary>
	static class EAranesConfig
	{
		/// <summary>
		/// EAranesContact.GetFieldValue returns DB_ID for the "DatabaseID" key and ENTRYIDSTORE for
		/// "StoreID", without any XML lookup.
		/// </summary>
		internal const string DB_ID = "DB32";
		internal const string DATABASENAME = "ARANES AkquiseManager";
		internal const string ENTRYIDSTORE = "AAM";
		static string _sUrl;
		static string _sUser;
		/// <summary>
		/// Filled one character at a time in SetAccess and handed to NetworkCredential when
		/// EAranesContacts sets up its credentials.
		/// </summary>
		static SecureString _sPass;
		/// <summary>
		/// Records requested per page (the perpage query value), unless the config's pagesize
		/// element replaces it.
		/// </summary>
		static int _iPageSize = 5000;
		/// <summary>
		/// Any nonzero value makes each customer yield one contact per person element; 0 yields one
		/// contact per customer.
		/// </summary>
		static int _iExtendPerson = 1;
		/// <summary>
		/// These three counts decide how many numbered keys InitFields generates, e.g. 5 gives
		/// phone-1 to phone-5.
		/// </summary>
		static int _iNumPhones = 5;
		static int _iNumFaxes = 1;
		static int _iNumEmails = 2;
		/// <summary>
		/// In seconds; 0 leaves the WebRequest default timeout in place.
		/// </summary>
		static int _iTimeout = 0;
		/// <summary>
		/// Placed between customer id and person id when EAranesContact builds a combined id.
		/// </summary>
		static string _sSeparator = "-";

		/// <summary>
		/// Field key to XPath relative to a customer node; values that begin with "{person}" are
		/// completed per person by GetXPath.
		/// </summary>
		static Dictionary<string, string> _mapFields;
		/// <summary>
		/// Used both to count a customer's persons and as the replacement for the {person}
		/// placeholder.
		/// </summary>
		public const string pthPerson = @"persons/person";

		/// <summary>
		/// Whatever bClear is, the map ends up as a fresh dictionary built from the current counts.
		/// Every generated key carries a distinct numeric suffix, so Add never meets a duplicate.
		/// </summary>
		static void InitFields(bool bClear = true)
		{
			if (_mapFields == null)
				_mapFields = new Dictionary<string, string>();
			if (bClear)
				_mapFields.Clear();

			_mapFields = new Dictionary<string, string>();

			_mapFields.Add("id", @"id");
			_mapFields.Add("salutation", @"salutation");
			_mapFields.Add("title", @"title");
			_mapFields.Add("firstname", @"firstname");
			_mapFields.Add("name1", @"name1");
			_mapFields.Add("name2", @"name2");
			_mapFields.Add("street", @"street");
			_mapFields.Add("zipcode", @"zipcode");
			_mapFields.Add("city", @"city");
			_mapFields.Add("country", @"country");
			_mapFields.Add("change_dt", @"change_dt");

			// XPath positions are 1-based, so the loops start at 1; with _iNumPhones = 2 this adds
			// phone-1 → phone/entry[1] and phone-2 → phone/entry[2].
			for (int i = 1; i <= _iNumPhones; i++)
				_mapFields.Add(string.Format("phone-{0}", i), string.Format(@"phone/entry[{0}]", i));
			for (int i = 1; i <= _iNumFaxes; i++)
				_mapFields.Add(string.Format("fax-{0}", i), string.Format(@"fax/entry[{0}]", i));
			for (int i = 1; i <= _iNumEmails; i++)
				_mapFields.Add(string.Format("email-{0}", i), string.Format(@"emails/email[{0}]", i));
			// Always exactly three action slots, each mapped both to the element text and to its
			// label attribute.
			for (int i = 1; i <= 3; i++)
			{
				_mapFields.Add(string.Format("action-{0}", i), string.Format(@"actions/action[{0}]", i));
				_mapFields.Add(string.Format("action-label-{0}", i), string.Format(@"actions/action[{0}]/@label", i));
			}

			_mapFields.Add("person-id", @"{person}/id");
			_mapFields.Add("person-salutation", @"{person}/salutation");
			_mapFields.Add("person-title", @"{person}/title");
			_mapFields.Add("person-firstname", @"{person}/firstname");
			_mapFields.Add("person-lastname", @"{person}/lastname");
			_mapFields.Add("person-position", @"{person}/position");
			_mapFields.Add("person-change_dt", @"{person}/change_dt");

			for (int i = 1; i <= _iNumPhones; i++)
				_mapFields.Add(string.Format("person-phone-{0}", i), string.Format(@"{{person}}/phone/entry[{0}]", i));
			for (int i = 1; i <= _iNumFaxes; i++)
				_mapFields.Add(string.Format("person-fax-{0}", i), string.Format(@"{{person}}/fax/entry[{0}]", i));
                for (int i = 1; i <= _iNumEmails; i++)
				_mapFields.Add(string.Format("person-email-{0}", i), string.Format(@"{{person}}/emails/email[{0}]", i));
			for (int i = 1; i <= 3; i++)
			{
				_mapFields.Add(string.Format("person-action-{0}", i), string.Format(@"{{person}}/actions/action[{0}]", i));
				_mapFields.Add(string.Format("person-action-label-{0}", i), string.Format(@"{{person}}/actions/action[{0}]/@label", i));
			}
		}

		/// <summary>
		/// The access XML must have url, user and pass children under its root. The config XML must
		/// have every listed element under /EAranesReplicate. A missing element makes
		/// SelectSingleNode return null, and reading InnerText then throws. A numeric value that
		/// fails to parse keeps the previous setting.
		/// </summary>
		public static E_RESULT_CODES SetAccess(string sXmlAccess, string sXmlConfig)
		{
			XmlDocument docAccess = new XmlDocument();
			docAccess.LoadXml(sXmlAccess);
			XmlNode nodeUrl = docAccess.DocumentElement.SelectSingleNode(@"url");
			XmlNode nodeUser = docAccess.DocumentElement.SelectSingleNode(@"user");
			XmlNode nodePass = docAccess.DocumentElement.SelectSingleNode(@"pass");

			XmlDocument docConfig = new XmlDocument();
			docConfig.LoadXml(sXmlConfig);
			if (int.TryParse(docConfig.DocumentElement.SelectSingleNode("/EAranesReplicate/maxphones").InnerText, out int iNumPhones)) _iNumPhones = iNumPhones;
			if (int.TryParse(docConfig.DocumentElement.SelectSingleNode("/EAranesReplicate/maxfaxes").InnerText, out int iNumFaxes)) _iNumFaxes = iNumFaxes;
			if (int.TryParse(docConfig.DocumentElement.SelectSingleNode("/EAranesReplicate/maxemails").InnerText, out int iNumEmails)) _iNumEmails = iNumEmails;
			// The separator is copied verbatim and not checked, so an empty element gives an empty
			// separator.
			_sSeparator = docConfig.DocumentElement.SelectSingleNode("/EAranesReplicate/separator").InnerText;
			if (int.TryParse(docConfig.DocumentElement.SelectSingleNode("/EAranesReplicate/pagesize").InnerText, out int iPageSize)) _iPageSize = iPageSize;
			if (int.TryParse(docConfig.DocumentElement.SelectSingleNode("/EAranesReplicate/extendpersontocontact").InnerText, out int iExtendPerson)) _iExtendPerson = iExtendPerson;
			if (int.TryParse(docConfig.DocumentElement.SelectSingleNode("/EAranesReplicate/timeout").InnerText, out int iTimeout)) _iTimeout = iTimeout;

			// Runs after the counts are read, so the field keys match the configured phone, fax
			// and email numbers.
			InitFields(false);

			return SetAccess(nodeUrl.InnerText, nodeUser.InnerText, nodePass.InnerText);
		}

		/// <summary>
		/// Replaces the previous credentials. sPass is expected in encrypted form and is decrypted
		/// before its characters go into a new SecureString.
		/// </summary>
		public static E_RESULT_CODES SetAccess(string sUrl, string sUser, string sPass)
		{
			_sUrl = sUrl;
			_sUser = sUser;
			_sPass = new SecureString();
			string sPtPlain = Jallavik.Shared.Common.Crypto.ECryptoManager.DecryptString(sPass, "<decryption-key>");
			for (int i = 0; i < sPtPlain.Length; i++)
				_sPass.AppendChar(sPtPlain[i]);
			return E_RESULT_CODES.eOK;
		}

		/// <summary>
		/// Overrides the configured counts with the caller's, rebuilds the map, and returns every
		/// key as a &lt;field&gt; element inside &lt;fields&gt;. With 1 phone, 0 faxes and 0
		/// emails, the list contains phone-1 and person-phone-1 but no fax or email keys.
		/// </summary>
		public static E_RESULT_CODES GetFields
		(int nMinMaxPhones, int nMinMaxFaxes, int nMinMaxEmails, bool bExtendPersons, out string sXmlFields)
		{
			// override with current customer numbers
			_iNumPhones = nMinMaxPhones;
			_iNumFaxes = nMinMaxFaxes;
			_iNumEmails = nMinMaxEmails;
			_iExtendPerson = bExtendPersons ? 1 : 0;

			InitFields();

			sXmlFields = @"<fields>";
			foreach (KeyValuePair<string, string> pair in _mapFields)
				sXmlFields += @"<field>" + pair.Key + @"</field>";
			sXmlFields += @"</fields>";
			return E_RESULT_CODES.eOK;
		}

		public static int GetPageSize()
		{
			return _iPageSize;
		}

		public static bool GetExtendPerson()
		{
			return _iExtendPerson != 0;
		}

		public static string GetSeparator()
		{
			return _sSeparator;
		}

		public static string GetUrl()
		{
			return _sUrl;
		}

		public static string GetUser()
		{
			return _sUser;
		}

		public static SecureString GetPass()
		{
			return _sPass;
		}

		public static int GetTimeout()
		{
			return _iTimeout;
		}

		/// <summary>
		/// For a known key, a leading '{' triggers substitution: "person-phone-2" with idxPerson 3
		/// becomes "persons/person[3]/phone/entry[2]". Other paths are returned unchanged. For an
		/// unknown key it writes a trace line and returns null, because TryGetValue leaves the out
		/// value at its default.
		/// </summary>
		public static string GetXPath(string sKey, int idxPerson = 0)
		{
			string sXPath = string.Empty;
			if (_mapFields.TryGetValue(sKey, out sXPath))
			{
				if (sXPath[0] == '{')
					return sXPath.Replace("{person}", string.Format("{0}[{1}]", pthPerson, idxPerson));
			}
			else
				Trace.WriteLine(string.Format("Key {0} for person {1} not found.", sKey, idxPerson));
			return sXPath;
		}
	}

	/// <summary>
	/// One contact view over a customer node. The constructor turns the 0-based person index into
	/// the 1-based XPath position.
	/// </summary>
	class EAranesContact : IECOMContact
	{
		/// <summary>
		/// The same navigator object that EAranesContacts moves to the next customer, so values
		/// should be read before the enumerator advances.
		/// </summary>
		XPathNavigator _nav;
		int _idxPerson;
		public EAranesContact(XPathNavigator nav, int idxPerson)
		{
			_nav = nav;
			_idxPerson = idxPerson + 1;
		}

		/// <summary>
		/// Never returns null; an unknown key or a missing node yields an empty string.
		/// </summary>
		public string GetFieldValue(string bstrKey)
		{
			if (bstrKey == @"DatabaseID")
				return EAranesConfig.DB_ID;
			if (bstrKey == @"StoreID")
				return EAranesConfig.ENTRYIDSTORE;

			string sXPath = EAranesConfig.GetXPath(bstrKey, _idxPerson);
			if (sXPath != null)
			{
				XPathNavigator nav = _nav.SelectSingleNode(sXPath);

				// Position 1 keeps the plain customer id. Higher positions join customer id and
				// person id: customer 100, person 7 and separator "-" give "100-7".
				if (_idxPerson > 1)
					if (bstrKey == @"id")
					{
						// add the ARANES person# to the ARANES customer# to make it a unique G/A id
						sXPath = EAranesConfig.GetXPath(@"person-id", _idxPerson);
						if (sXPath != null)
						{
							XPathNavigator nav1 = _nav.SelectSingleNode(sXPath);
							if (nav != null && nav1 != null)
								return nav.Value + EAranesConfig.GetSeparator() + nav1.Value;
						}
					}

				// For an element this is its text content; for the @label paths it is the
				// attribute value.
				if (nav != null)
					return nav.Value;
			}

			return string.Empty;
		}

		public void SetFieldValue(string bstrKey, string bstrValue)
		{
			throw new NotImplementedException();
		}

		public object GetBinaryFieldValue(string bstrKey)
		{
			throw new NotImplementedException();
		}

		public void SetBinaryFieldValue(string bstrKey, object varValue)
		{
			throw new NotImplementedException();
		}

		#region Standard Fields
		public string DatabaseName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string EntryIDDB { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string EntryIDStore { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string EntryID { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string DisplayName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string FirstName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string LastName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string JobTitle { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string Company { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string Department { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string OfficeRoomNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string CustomerID { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string BusinessAddressStreet { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string BusinessAddressPostalCode { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string BusinessAddressCity { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string BusinessAddressState { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string BusinessAddressCountry { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string PrivateAddressStreet { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string PrivateAddressPostalCode { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string PrivateAddressCity { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string PrivateAddressState { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string PrivateAddressCountry { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string OtherAddressStreet { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string OtherAddressPostalCode { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string OtherAddressCity { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string OtherAddressState { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string OtherAddressCountry { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string EMail { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string EMail2 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string EMail3 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string SIPAddress { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string WebPageURL { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string PhoneBusiness { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string PhoneBusiness2 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string CompanyMainTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string AssistantTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string PhoneHome { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string PhoneHome2 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string PrimaryTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string PhoneMobile { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string CarTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string RadioTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string PagerTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string OtherTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string CallbackTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string ISDNTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string TTYTTDTelephoneNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string FaxBusiness { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string FaxHome { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string Body { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string DirectWebLink { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string CtiServerUserName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		#endregion
	}

	/// <summary>
	/// Applies the configured timeout to every request the client creates: 30 seconds becomes
	/// w.Timeout = 30000.
	/// </summary>
	public class ExtendedWebClient : WebClient
	{
		protected override WebRequest GetWebRequest(Uri address)
		{
			WebRequest w = base.GetWebRequest(address);
			if (EAranesConfig.GetTimeout() > 0)
				w.Timeout = EAranesConfig.GetTimeout() * 1000; // in ms
			return w;
		}
	}

	/// <summary>
	/// A forward-only cursor over all customers and, optionally, their persons, fetched page by
	/// page. _iIdxPage is the current 1-based page. _iCntPages comes from page 1's maxpages
	/// attribute. _iIdxPersons and _iCntPersons track progress through the current customer.
	/// _iCustomers and _iCustomersDone feed progress reports.
	/// </summary>
	class EAranesContacts : IECOMContacts
	{
		int _iIdxPage = 1;
		int _iCntPages = 1;
		XPathNavigator _navNodes;
		int _iIdxPersons;
		int _iCntPersons;
		int _iCustomers;
		int _iCustomersDone;
		ExtendedWebClient _webClient;

		/// <summary>
		/// Registers the same user and password for Basic and Digest on the configured URL. The
		/// perpage=0 request makes a login failure surface here, as an exception from OpenRead,
		/// instead of on the first page.
		/// </summary>
		public EAranesContacts()
		{
			_webClient = new ExtendedWebClient();
			_webClient.Credentials = new CredentialCache() {
			{ new Uri(EAranesConfig.GetUrl()), "Basic", new NetworkCredential(EAranesConfig.GetUser(), EAranesConfig.GetPass()) },
				{ new Uri(EAranesConfig.GetUrl()), "Digest", new NetworkCredential(EAranesConfig.GetUser(), EAranesConfig.GetPass()) }
			};
			// send a request with an invalid page to verify login immediately
			Uri url = new Uri(string.Format("{0}?perpage={1}&page={2}", EAranesConfig.GetUrl(), 0, 1));
			// Only the success of the request matters; the response body is discarded.
			_webClient.OpenRead(url).Close();
		}

		/// <summary>
		/// Returns false without any request once iPage exceeds _iCntPages. With maxpages = 3,
		/// GetPage(4) returns false at once. Otherwise it leaves _navNodes on the first
		/// /AM/customer of the page and returns true.
		/// </summary>
		private bool GetPage(int iPage)
		{
			if (iPage > _iCntPages)
				return false;

			string sUrl = string.Format("{0}?perpage={1}&page={2}", EAranesConfig.GetUrl(), EAranesConfig.GetPageSize(), iPage);
			EAranesContactSrv.m_Log.Debug(sUrl);

			Stream stream = _webClient.OpenRead(sUrl);
			StreamReader reader = new StreamReader(stream);
			if (reader != null)
			{
				XPathDocument doc;
				try
				{
					// The whole page is parsed into memory; the finally block closes the reader
					// even when parsing throws.
					doc = new XPathDocument(reader);
				}
				finally
				{
					reader.Close();
				}

				XPathNodeIterator nav = doc.CreateNavigator().Select(@"/AM/customer");
				nav.MoveNext();
				_navNodes = nav.Current;
				if (_navNodes != null)
				{
					if (iPage == 1)
					{
						XPathNavigator navRoot = doc.CreateNavigator();
						navRoot.MoveToChild(XPathNodeType.Element);
						// A missing or non-numeric attribute makes TryParse store 0. A 0 in
						// _iCntPages stops paging after page 1.
						int.TryParse(navRoot.GetAttribute(@"customer", string.Empty), out _iCustomers);
						int.TryParse(navRoot.GetAttribute(@"maxpages", string.Empty), out _iCntPages);
					}
					else
						EAranesContactSrv.SendProgress(_iCustomersDone, _iCustomers, @"AAM customers");

					stream.Flush();
					stream.Close();
					return true;
				}
				stream.Flush();
				stream.Close();
			}
			else
				throw new Exception("Failed to get stream from WebResponse.");
			return false;
		}

		/// <summary>
		/// Always restarts at page 1 and resets the counters, so this can rewind a run. Exceptions
		/// propagate to EAranesContactSrv, which turns them into eFAILED.
		/// </summary>
		internal E_RESULT_CODES GetContactFirst(out IECOMContact ppContact)
		{
			_iIdxPage = 1;
			GetPage(_iIdxPage);

			if (_navNodes.MoveToFirst())
			{
				// Each customer yields max(N, 1) contacts, where N is its person count. With 3
				// persons it yields positions 1, 2 and 3. With extension off, N is 0 and only
				// position 1 is yielded.
				_iCntPersons = EAranesConfig.GetExtendPerson() ? _navNodes.Select(EAranesConfig.pthPerson).Count : 0;
				_iIdxPersons = 0;
			}
			else
			{
				ppContact = null;
				return E_RESULT_CODES.eFALSE;
			}

			ppContact = new EAranesContact(_navNodes, _iIdxPersons++);
			_iCustomersDone = 1;
			return E_RESULT_CODES.eOK;
		}

		/// <summary>
		/// Advances to the next customer only when the current one's persons are used up. At the
		/// end of a page it fetches the next page, whose first customer is already selected by
		/// GetPage. It returns eFALSE when no page is left.
		/// </summary>
		internal E_RESULT_CODES GetContactNext(out IECOMContact ppContact)
		{
			if (_iIdxPersons >= _iCntPersons)
			{
				if (!_navNodes.MoveToNext())
					if (!GetPage(++_iIdxPage))
					{
						ppContact = null;
						return E_RESULT_CODES.eFALSE;
					}

				_iCntPersons = EAranesConfig.GetExtendPerson() ? _navNodes.Select(EAranesConfig.pthPerson).Count : 0;
				_iIdxPersons = 0;
				// Counts customers started; GetPage reports this number with the next page.
				_iCustomersDone++;
			}

			ppContact = new EAranesContact(_navNodes, _iIdxPersons++);
			return E_RESULT_CODES.eOK;
		}

		#region IECOMContacts
		public int Count => throw new NotImplementedException();
		public object this[int Index] => throw new NotImplementedException();
		public System.Collections.IEnumerator GetEnumerator() => throw new NotImplementedException();
		#endregion
	}
}
