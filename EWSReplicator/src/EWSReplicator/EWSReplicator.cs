/*
 * Connects to Exchange Web Services and builds an XML tree of mailbox folders, where each folder
 * becomes a "folder" element with id, name, class and children attributes beneath a synthetic
 * "root" element. ConnectToService must run first: besides returning the service, it stores the
 * resolved user address and the hidden-folder option in static fields that IsHiddenFolder,
 * FindMainFolders and GetSharedFolders read later. GetContactFolders fills an empty document with
 * the user's own top folders, folders of other mailboxes found through shortcut items or alternate
 * mailboxes, and public folders. FindSubFolders later rebuilds the path to one folder and adds its
 * direct children. TraceListener keeps the last autodiscover trace so connection errors can
 * include its text.
 */
using System;
using System.Security;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Exchange.WebServices.Autodiscover;
using System.Xml;
using System.Net;
using System.Net.Security;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using Jallavik.Shared.Common.Crypto;


namespace EWSReplicator
{
    public static class Service
    {
        /// <summary>
        /// Holds the message of the latest ConnectToService failure; a later successful connection
        /// does not clear it, so read it only after a null return.
        /// </summary>
        public static string _LastError;
        /// <summary>
        /// Filled by ConnectToService through ResolveName with the directory address, or with the
        /// login address unchanged when nothing resolves; used as the owner of top folders and as
        /// the first entry of the shared-mailbox exclusion list.
        /// </summary>
        private static string _sUserEmail;
        private static string _sUserDisplayName;
        /// <summary>
        /// Copied from the user data on each connect; when true, IsHiddenFolder reports nothing as
        /// hidden.
        /// </summary>
        private static bool _bShowHiddenFolders;

		static Service()
		{
            //Sets CallBack Method.
            CertificateCallback.Initialize();
            // Starting empty lets callers read the field before any connection has failed.
            _LastError = string.Empty;
        }

		static bool RedirectionUrlValidationCallback(string redirectionUrl)
		{
			// The default for the validation callback is to reject the URL.
			bool result = false;

			Uri redirectionUri = new Uri(redirectionUrl);

			// Validate the contents of the redirection URL. In this simple validation
			// callback, the redirection URL is considered valid if it is using HTTPS
			// to encrypt the authentication credentials.
			if (redirectionUri.Scheme == "https")
			{
				result = true;
			}
			return result;
		}

		public static ExchangeService ConnectToService(IUserData userData, TraceListener listener)
		{
			ExchangeService service = null;
			ExVersion version = new ExVersion();

			// Both ServicePointManager settings are process-wide, so they apply to every later
			// HTTP connection in the process, not only to this service.
			ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CertificateCallback.CertificateValidationCallBack);
			//
			// Set the Security type
			ServicePointManager.SecurityProtocol = userData.SecProtoType;
			//
			try
			{
   				// The requested version is what InsertRootNode later writes into the root
   				// element's version attribute.
   				service = new ExchangeService(ExchangeVersion.Exchange2013_SP1);
                // A fresh GUID per service tags its requests, and the server is asked to return
                // that id in its responses.
                service.ReturnClientRequestId = true;
   				service.ClientRequestId = System.Guid.NewGuid().ToString();
   				service.SendClientLatencies = true;
				service.EnableScpLookup = true;
				// Traffic over TLS/SSL is unencrypted if tracing is enabled, and could case the
				// timeout expiration, so it will throw SecurityNegotiationException.
				// To prevent it, disable tracing or set PreAuthenticate to false.
				service.PreAuthenticate = false;
				if (listener != null)
				{
					service.TraceListener = listener;
					service.TraceFlags = TraceFlags.EwsRequest | TraceFlags.EwsResponse | TraceFlags.AutodiscoverConfiguration;
					service.TraceEnabled = true;
				}

				service.Credentials = new NetworkCredential(userData.EmailAddress, userData.Password);
				//autodiscover uri
				if (userData.AutodiscoverUrl == null)
				{
					// Only AutodiscoverLocalException is handled here, returning null with the
					// trace text appended after a blank line when a listener exists; any other
					// autodiscover exception reaches the outer catch and also gives null.
					try
					{
						service.AutodiscoverUrl(userData.EmailAddress, RedirectionUrlValidationCallback);
					}
					catch (AutodiscoverLocalException exception)
					{
						_LastError = exception.Message;
						string sTraceMessage = listener != null ? listener.GetLastAutodiscoverError() : "";
						if (sTraceMessage.Length > 0)
						{
							_LastError += "\r\n\r\n";
							_LastError += sTraceMessage;
						}
						return null;
					}
					// Writing the discovered endpoint back to the caller's user data means the
					// next connect with the same object skips autodiscover and takes the else
					// branch.
					userData.AutodiscoverUrl = service.Url;
				}
				else
				{
					service.Url = userData.AutodiscoverUrl;
				}

				service.PreferredCulture = new CultureInfo("de-DE");

				// The bound folder is discarded; the call forces an authenticated round trip, so a
				// wrong URL or credentials fail here and return null instead of failing during
				// folder listing.
				Folder.Bind(service, WellKnownFolderName.MsgFolderRoot);
				// This must precede any folder listing, because the static user address it fills
				// is read by FindMainFolders and GetSharedFolders.
				ResolveName(service, userData.EmailAddress, out _sUserEmail, out _sUserDisplayName);
				_bShowHiddenFolders = userData.ShowHiddenFolders;
				return service;

            }
			catch (Exception ex)
            {
				System.Console.WriteLine(ex.Message);
				_LastError = ex.Message;
				service = null;
			}

            return service;
        }

        /// <summary>
        /// The root element is appended directly to the document, so the document must not have a
        /// document element yet; XmlDocument allows only one and AppendChild throws otherwise.
        /// </summary>
        private static XmlNode InsertRootNode(ExchangeService service, XmlDocument doc)
        {
            XmlNode nodeRoot = doc.CreateElement("folder");
            nodeRoot.Attributes.Append(doc.CreateAttribute("id")).Value = "root";
            nodeRoot.Attributes.Append(doc.CreateAttribute("class")).Value = "root";
            nodeRoot.Attributes.Append(doc.CreateAttribute("name")).Value = "All Message Stores";
            nodeRoot.Attributes.Append(doc.CreateAttribute("version")).Value =
                    service.RequestedServerVersion.ToString();
            return doc.AppendChild(nodeRoot);
        }

		/// <summary>
		/// The three steps handle failure differently: an error on the user's own folders is
		/// rethrown, while failures on shared or public folders are only printed and the tree keeps
		/// whatever was added before them.
		/// </summary>
		public static void GetContactFolders(ExchangeService service, XmlDocument doc, bool bAlternateMailboxes)
		{
			// One page of at most 255 results is requested and no further pages are fetched;
			// PidAttrHidden must be in the property set for IsHiddenFolder to see it.
			FolderView view = new FolderView(255);
			view.PropertySet =
				new PropertySet(BasePropertySet.IdOnly,
					FolderSchema.DisplayName, EExtendedProperties.PidAttrHidden, FolderSchema.FolderClass, FolderSchema.ChildFolderCount, FolderSchema.ParentFolderId);
			view.Traversal = FolderTraversal.Shallow;

			XmlNode nodeRoot = InsertRootNode(service, doc);

			try
			{
				FindMainFolders(service, WellKnownFolderName.MsgFolderRoot, view, nodeRoot);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.Message);
				throw;
			}
			try
			{
				GetSharedFolders(service, nodeRoot, bAlternateMailboxes);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.Message);
			}
			try
			{
				//Public folders
				FindMainFolders(service, WellKnownFolderName.PublicFoldersRoot, view, nodeRoot);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// A folder counts as hidden only when PidAttrHidden was loaded and is true, so a folder
		/// fetched without that property is never treated as hidden.
		/// </summary>
		private static bool IsHiddenFolder(Folder folder)
		{
			if (_bShowHiddenFolders)
				return false;

			object isHidden = null;
			return folder.TryGetProperty(EExtendedProperties.PidAttrHidden, out isHidden) && ((bool)isHidden);
		}

		/// <summary>
		/// Adds the well-known folder with the user's address as owner, then its visible direct
		/// children, and returns how many children were added.
		/// </summary>
		private static int FindMainFolders(ExchangeService service, WellKnownFolderName wkfn, FolderView view, XmlNode xmlFolderRoot)
		{
			int iSize = 0;

			Folder folder = Folder.Bind(service, wkfn);
			if (folder == null)
				return 0;

			XmlNode nodeMain = AddFolder(xmlFolderRoot, folder, _sUserEmail);

			FindFoldersResults findResults = service.FindFolders(wkfn, null, view);

			foreach (Folder resultFolder in findResults)
			{
				if (IsHiddenFolder(resultFolder))
					continue;

				AddFolder(nodeMain, resultFolder);
				iSize++;

			}

			// XmlAttributeCollection.Append replaces an existing attribute of the same name, so
			// this visible count overrides the ChildFolderCount that AddFolder wrote; 12 server
			// children with 2 hidden leave children="10".
			XmlAttribute attr = nodeMain.OwnerDocument.CreateAttribute("children");
			attr.Value = iSize.ToString();
			nodeMain.Attributes.Append(attr);

			return iSize;
		}

		/// <summary>
		/// The outputs default to the input address and an empty name, so a failed lookup still
		/// yields a usable address. Only the first directory match is used, and it counts only when
		/// its address is non-empty.
		/// </summary>
		internal static bool ResolveName(ExchangeService service, string sIn, out string sMailbox, out string sDisplayname)
		{
			sMailbox = sIn;
			sDisplayname = "";
			NameResolutionCollection nameres = service.ResolveName(sIn, ResolveNameSearchLocation.DirectoryOnly, true);
			if (nameres.Count > 0 && nameres[0].Mailbox.Address.Length > 0)
			{
				sMailbox = nameres[0].Mailbox.Address;

				if (nameres[0].Contact != null)
					sDisplayname = nameres[0].Contact.DisplayName;
				return true;

			}
			return false;
		}

		/// <summary>
		/// Extracts the mailbox DN from the item's store entry ID and resolves it to an address; a
		/// parse or lookup exception is traced and returns false.
		/// </summary>
		private static bool GetMailboxAddress(ExchangeService service, Item itItem, out string sMailboxAddress, out string sDisplayName)
		{
			sMailboxAddress = "";
			sDisplayName = "";
			object oValue = null;
			if (itItem.TryGetProperty(EExtendedProperties.PidTagWlinkStoreEntryId, out oValue))
			{
				try
				{
					StoreObjectEntryID sob = new StoreObjectEntryID((byte[])oValue);
					string sMailbox = sob.GetMailboxDN();
					if (sMailbox.Length > 0)
						if (ResolveName(service, sMailbox, out sMailboxAddress, out sDisplayName))
							return true;
				}
                catch (Exception ex)
				{
					Trace.WriteLine(ex.Message);
				}
			}
			return false;
		}

		/// <summary>
		/// Adds one subtree per other mailbox referenced by shortcut items or alternate mailboxes
		/// through GetMailboxFolder; an error on one mailbox is printed and the rest continue.
		/// </summary>
		public static void GetSharedFolders(ExchangeService service, XmlNode xmlRoot, bool bUseAlternateMailboxes)
		{

			// Create a search filter.
			SearchFilter sfDisplayName = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, "Common Views");
			// Exactly one "Common Views" folder must be found; with none or several, no shared
			// folders are added.
			FindFoldersResults findResults = service.FindFolders(WellKnownFolderName.Root, 
                sfDisplayName, new FolderView(255));

            // Verify that the search is successful.
            if (findResults.Folders.Count == 1)
            {
                // Associated traversal reads the folder's associated items, and the Exists filter
                // keeps only those carrying a store entry ID, up to 10000.
                ItemView iview = new ItemView(10000);
                iview.PropertySet = new PropertySet(BasePropertySet.FirstClassProperties, FolderSchema.DisplayName, FolderSchema.FolderClass);
				iview.PropertySet.Add(EExtendedProperties.PidTagWlinkStoreEntryId);
				iview.Traversal = ItemTraversal.Associated;

				SearchFilter sf = new SearchFilter.Exists(EExtendedProperties.PidTagWlinkStoreEntryId);

				FindItemsResults<Item> findfolderitems =
                    findResults.Folders[0].FindItems(sf, iview);

				// Seeded with the user's own address so that mailbox is not added a second time;
				// Hashtable compares these keys case-sensitively by default.
				Hashtable exListMboxAddress = new Hashtable();
				exListMboxAddress.Add(_sUserEmail, 1);

				//Try autodiscover if user options set
				if (bUseAlternateMailboxes)
				{
					AutodiscoverService auto = new AutodiscoverService();
					if (auto != null)
					{
						auto.Credentials = service.Credentials;
						GetUserSettingsResponse uresponse;
						uresponse = auto.GetUserSettings(_sUserEmail, UserSettingName.AlternateMailboxes);
						if (uresponse != null)
						{
							AlternateMailboxCollection altMailboxes = (AlternateMailboxCollection)uresponse.Settings[UserSettingName.AlternateMailboxes];
							if (altMailboxes != null)
							{
								foreach (AlternateMailbox am in altMailboxes.Entries)
								{
									string sMailboxAddress;
									string sDisplayName;

									if (ResolveName(service, am.DisplayName, out sMailboxAddress, out sDisplayName))
									{
										try
										{
											GetMailboxFolder(service, xmlRoot, sMailboxAddress, sDisplayName);
										}
										catch (Exception ex)
										{
											System.Console.WriteLine(ex.Message);
										}
									}
								}
								return;
							}
						}
					}
				}

				foreach (Item itFolder in findfolderitems.Items)
				{
					string sMailboxAddress;
					string sDisplayName;
					if (!GetMailboxAddress(service, itFolder, out sMailboxAddress, out sDisplayName))
						continue;

					if (exListMboxAddress.ContainsKey(sMailboxAddress))
						continue;

					exListMboxAddress.Add(sMailboxAddress, 1);
					try
					{
						GetMailboxFolder(service, xmlRoot, sMailboxAddress, sDisplayName);
					}
					catch (Exception ex)
					{
						System.Console.WriteLine(ex.Message);
					}

				}
			}
		}

		/// <summary>
		/// Binds the mailbox's Contacts folder, then tries its parent. On success, the parent
		/// becomes the subtree node labelled with the display name (or the address when the name is
		/// empty) and its children are listed. If that bind throws, the Contacts folder itself
		/// becomes the node, owned by the address, and its children are listed instead.
		/// </summary>
		public static bool GetMailboxFolder(ExchangeService service, XmlNode xmlRoot, string sMailboxAddress, string sDisplayName)
		{
			//bind to folders
			FolderId fId = new FolderId(WellKnownFolderName.Contacts, new Mailbox(sMailboxAddress));
			if (fId == null)
				return false;

			PropertySet propSet = new PropertySet(BasePropertySet.IdOnly,
							FolderSchema.FolderClass,
							FolderSchema.DisplayName,
							FolderSchema.ChildFolderCount,
							FolderSchema.ParentFolderId);
			Folder f = Folder.Bind(service, fId, propSet);

			// Then you can get to the shared folder.
			FolderId fid = null;
			XmlNode xmlSub = null;
			try
			{
				Folder root = Folder.Bind(service, f.ParentFolderId, propSet);
				xmlSub = AddFolder(xmlRoot, root,
					sDisplayName.Length > 0 ? sDisplayName : sMailboxAddress);
				fid = f.ParentFolderId;

			}
			catch (Exception)
			{
				fid = f.Id;
				xmlSub = AddFolder(xmlRoot, f, sMailboxAddress);
			}

			FolderView view =
			new FolderView(255);
			view.PropertySet =
					new PropertySet(BasePropertySet.IdOnly,
						FolderSchema.DisplayName, EExtendedProperties.PidAttrHidden, FolderSchema.FolderClass, FolderSchema.ChildFolderCount, FolderSchema.ParentFolderId);
			// Specify that only subfolders should be returned.
			view.Traversal = FolderTraversal.Shallow;
			FindFoldersResults findResults = service.FindFolders(fid, null, view);
			foreach (Folder folder in findResults)
			{
				if (IsHiddenFolder(folder))
					continue;
				AddFolder(xmlSub, folder);
			}
			return true;
		}

		/// <summary>
		/// Returns the ids of the visible direct children as strings; an empty parent id gives an
		/// empty list without any request.
		/// </summary>
		internal static List<string> FindSubFoldersIDs(ExchangeService service, string sParentFolderId)
		{
			List<string> ids = new List<string>();
			if (sParentFolderId.Length == 0)
				return ids;

			FolderView view =
					new FolderView(255);
			view.PropertySet =
					new PropertySet(BasePropertySet.IdOnly, EExtendedProperties.PidAttrHidden,
							 FolderSchema.ChildFolderCount, FolderSchema.DisplayName);
			// Specify that only subfolders should be returned.
			view.Traversal = FolderTraversal.Shallow;
			FindFoldersResults findResults = service.FindFolders(sParentFolderId, view);

			foreach (Folder folder in findResults)
			{
				if (IsHiddenFolder(folder))
					continue;
				Trace.WriteLine("FindSubFoldersIDs->" + folder.DisplayName + "ID:"
					+ folder.Id.ToString());
				ids.Add(folder.Id.ToString());
			}

			return ids;
		}

		/**
		 * walks up the domain to the msgroot
		 */
		static bool GetFolderPath(ExchangeService service, FolderId folderId, XmlDocument xmlDoc)
		{
			if (folderId == null)
				return false;
			// "root" is the id of the synthetic element InsertRootNode creates, not of a server
			// folder, so there is nothing to walk.
			if (folderId.ToString() == "root")
				return false;

			FolderView view =
				new FolderView(1);

			PropertySet propSet = new PropertySet(BasePropertySet.IdOnly,
				FolderSchema.FolderClass,
				FolderSchema.DisplayName,
				FolderSchema.ChildFolderCount,
				FolderSchema.ParentFolderId);
			// Specify that only subfolders should be returned.
			view.Traversal = FolderTraversal.Shallow;
			// Collects the chain from the start folder upward, stopping when a folder names itself
			// as its parent or has no parent id.
			List<Folder> pathFolders = new List<Folder>();
			Folder fold = Folder.Bind(service, folderId, propSet);
			pathFolders.Add(fold);

			while (fold != null)
			{
				if (fold.Id != null && (fold.ParentFolderId != null))
				{
					if (fold.Id.ToString() == fold.ParentFolderId.ToString())
						break;

					fold = Folder.Bind(service, fold.ParentFolderId, propSet);
					pathFolders.Add(fold);
				}
				else
					break;
			}

			// Fewer than three folders gives false, which makes FindSubFolders return 0.
			if (pathFolders.Count < 3)
				return false;

			// The topmost folder is replaced by a new root element and the rest are nested in
			// reverse. For [A, B, C] with A as the start: i=0 inserts root, i=1 adds B (iRev 1),
			// i=2 adds A under B, giving root/B/A.
			XmlNode currentNode = xmlDoc;

			for (int i = 0; i < pathFolders.Count; i++)
			{
				int iRev = pathFolders.Count - (i + 1);
				XmlNode nd = null;
				if (i == 0)
				{
					nd = InsertRootNode(service, xmlDoc);
				}
				else
				{
					nd = AddFolder(currentNode, pathFolders[iRev]);
				}
				currentNode = nd;
			}
			return true;
		}


		/**
		 * fills in unloaded subfolders
		 */
		public static int FindSubFolders(ExchangeService service, string sParentId, XmlDocument doc)
		{
			// GetFolderPath first rebuilds the ancestor chain so the parent element exists for the
			// XPath lookup; the document must therefore have no document element yet.
			if (!GetFolderPath(service, sParentId, doc))
				return 0;

			// This matches the id attribute AddFolder wrote from Folder.Id, so the caller must
			// pass the same string form.
			string sNodeLookUp = String.Format("//folder[@id='{0}']", sParentId);
			XmlNode nodeParent = doc.SelectSingleNode(sNodeLookUp);
			// -1 means a path was built but the node is missing; 0 comes both from an unbuilt path
			// and from a parent with no visible children.
			if (nodeParent == null)
				return -1;


			FolderView view =
				new FolderView(255);
			view.PropertySet =
					new PropertySet(BasePropertySet.IdOnly,
						FolderSchema.DisplayName, EExtendedProperties.PidAttrHidden, FolderSchema.FolderClass, FolderSchema.ChildFolderCount);
			// Specify that only subfolders should be returned.
			view.Traversal = FolderTraversal.Shallow;

			FindFoldersResults findResults = service.FindFolders(sParentId, view);
			int iSubs = 0;
			foreach (Folder folder in findResults)
			{
				if (IsHiddenFolder(folder))
					continue;
				iSubs++;
				AddFolder(nodeParent, folder);

			}

			XmlAttribute childrenAttr = doc.CreateAttribute("children");
			childrenAttr.Value = iSubs.ToString();
			nodeParent.Attributes.Append(childrenAttr);
			return iSubs;
		}

		/// <summary>
		/// Performs the same listing as the public overload on an already bound folder, without
		/// building a path or updating the children attribute.
		/// </summary>
		private static int FindSubFolders(ExchangeService service, FolderView view, Folder parentFolder, XmlNode nodeParent)
		{
			int iSubs = 0;
			foreach (Folder folder in service.FindFolders(parentFolder.Id, view))
			{
				if (IsHiddenFolder(folder))
					continue;
				AddFolder(nodeParent, folder);
				iSubs++;
			}
			return iSubs;
		}

		/// <summary>
		/// Any exception is traced and yields null, which callers such as FindMainFolders then use
		/// as a parent node.
		/// </summary>
		private static XmlNode AddFolder(XmlNode xmlParent, Folder folder, string mboxName = "")
		{
			try
			{
				XmlDocument doc = null;
				// A document's OwnerDocument is null, so the document itself is used when it is
				// the parent.
				if (xmlParent.NodeType == XmlNodeType.Document)
				{
					doc = (XmlDocument)xmlParent;
				}
				else
				{
					doc = xmlParent.OwnerDocument;
				}

				XmlNode node = doc.CreateElement("folder");

				XmlAttribute att_id = doc.CreateAttribute("id");
				XmlAttribute att_name = doc.CreateAttribute("name");
				XmlAttribute att_class = doc.CreateAttribute("class");
				XmlAttribute att_children = doc.CreateAttribute("children");
				att_name.Value = folder.DisplayName;
				att_id.Value = folder.Id.ToString();
				att_children.Value = folder.ChildFolderCount.ToString();

				if (mboxName.Length > 0)
				{
					XmlAttribute att_owner = doc.CreateAttribute("owner");
					att_owner.Value = mboxName;
					node.Attributes.Append(att_owner);
				}


				// Folders without a class get "IPM_SUBTREE" only when their display name is
				// exactly that; otherwise they get "main".
				if (folder.FolderClass == null)
				{
					if (att_name.Value != "IPM_SUBTREE")
					{
						att_class.Value = "main";
					}
					else
					{
						att_class.Value = "IPM_SUBTREE";
					}

				}
				else
				{
					att_class.Value = folder.FolderClass;
				}

				node.Attributes.Append(att_id);
				node.Attributes.Append(att_name);
				node.Attributes.Append(att_class);
				node.Attributes.Append(att_children);

				return xmlParent.AppendChild(node);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message);
			}
			return null;
		}
	}

	/// <summary>
	/// Receives EWS trace output from the service set up in ConnectToService, and keeps the latest
	/// autodiscover configuration message for GetLastAutodiscoverError.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class TraceListener : ITraceListener
	{
        static NLog.Logger m_Log = NLog.LogManager.GetCurrentClassLogger();
		string _lastTraceMessageAutodiscover;

		public TraceListener()
		{
			_lastTraceMessageAutodiscover = "";
		}
		public void Trace(string traceType, string traceMessage)
		{
			try
			{
				// Each autodiscover trace overwrites the previous one, so only the most recent
				// survives.
				if (traceType == "AutodiscoverConfiguration")
				{
					_lastTraceMessageAutodiscover = traceMessage;
				}

				// The check is on the Trace level but the write uses Debug, so messages are logged
				// only when Trace is enabled.
				if (m_Log.IsTraceEnabled)
				{
					m_Log.Debug(traceType + ": " + traceMessage);
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Returns the trimmed text of the stored message's top-level Trace element. The result is
		/// empty when nothing was stored or the top element has another name, and is an
		/// "autodiscover parser error" text when the message is not well-formed XML.
		/// </summary>
		public string GetLastAutodiscoverError()
		{

			string sReturn = "";
			try
			{
				if (_lastTraceMessageAutodiscover.Length == 0)
					return "";
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(_lastTraceMessageAutodiscover);
				XmlNode node = xml.SelectSingleNode("/Trace");
				if (node == null)
					return "";

				sReturn = node.InnerText;
				sReturn = sReturn.Trim();
			}
			catch (Exception ex)
			{
				sReturn = "autodiscover parser error: " + ex.Message;
			}
			return sReturn;
		}
	}
}
