/*
 * Reads contacts from one Exchange folder, page by page, and hands them out one at a time as
 * EWSContact objects. The constructor fixes the page size from the registry or a caller limit,
 * binds the folder, chooses the property list and, in subtree mode, collects every nested contacts
 * folder. GetNext calls FindItems lazily; each call fetches one page of item IDs, bulk-loads the
 * chosen properties and the contact picture attachments, and installs a fresh item enumerator.
 * GetNext drains that enumerator, fetches further pages while more are available, then switches to
 * the next collected folder, and returns null when everything is exhausted.
 */
using CyviTor; 
using Microsoft.Exchange.WebServices.Data;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EWSReplicator
{
    class SubFolderList : List<EWSContacts>
    {
    }

    /// <summary>
    /// Pages through contacts of one folder and, when Subtree is set, through every contacts
    /// subfolder in turn; the contact enumerator and folder list are static, so two instances
    /// share and overwrite them.
    /// </summary>
    public class EWSContacts : ContactsFolder, IECOMContacts, IEnumerable
    {
        private static Logger m_Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null means the current page is empty or used up, which is GetNext's cue to fetch the
        /// next page or move to the next folder.
        /// </summary>
        private static IEnumerator _ContactItemsEnumerator;

        /// <summary>
        /// Set only in subtree mode; null otherwise, so a single-folder read ends with the first
        /// folder.
        /// </summary>
        private IEnumerator _FolderEnumerator;

        /// <summary>
        /// The latest page result; its MoreAvailable flag drives paging in both FindItems and
        /// GetNext.
        /// </summary>
        private FindItemsResults<Item> _ContactItems;

        /// <summary>
        /// Replaced each time a subtree instance is constructed.
        /// </summary>
        private static List<Folder> _CompleteListOfFolders = null;

        private EWSContactProprties _ecp;

        private IUserData _Userdata;

        /// <summary>
        /// False until the first FindItems call, so the first GetNext triggers the initial fetch.
        /// </summary>
        private bool bUserFilled;

        private int _iPageSize;

        /// <summary>
        /// Item offset for the next FindItems call; FindItems resets it to 0 after the last page so
        /// the next folder starts from the beginning.
        /// </summary>
        private int _iOffset;

        /// <summary>
        /// An empty value means the mailbox's well-known Contacts folder; in subtree mode it is
        /// replaced by each subfolder's ID in turn.
        /// </summary>
        private string _sFolderID;

        private ExchangeService _Service;

        private TraceListener _TraceListener;

        /// <summary>
        /// Static, so a registry value read by one instance stays as the default for later ones.
        /// </summary>
        private static int _defaultPagesize = 75;

        public EWSContacts(ExchangeService service, IUserData userdata, EWSContactProprties addedProperties, TraceListener TraceListener, int iLimitResult = 0)
            : base(service)
        {
            _Service = service;
            _Userdata = userdata;
            _iOffset = 0;

            _TraceListener =TraceListener;

            // Get pagesize for finditems
           object oReg = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALLAVIK\MetaDirectory\Diagnostic", "Pagesize", _defaultPagesize);
            // Registry.GetValue returns null when the key is missing and the supplied default when
            // only the value is missing; the cast expects a DWORD value.
            if (oReg != null)
            {
                _defaultPagesize = (int)oReg;
            }

            
            // A stored 0 falls back to 75. A positive iLimitResult overrides the default, e.g. a
            // limit of 10 gives pages of 10 items whatever the registry holds.
            _defaultPagesize = _defaultPagesize == 0 ? 75 : _defaultPagesize;
            if (iLimitResult > 0)
            {
                _iPageSize = iLimitResult;
            }
            else
            {
                _iPageSize = _defaultPagesize;
            }
            m_Log.Trace("Using pagesize:{0} LimitResult: {1}\r\n", _defaultPagesize, iLimitResult);
           
            
            // With no folder ID, the object binds to the default Contacts folder; otherwise it
            // rebinds only when the folder's exact type is ContactsFolder, and FindItems still
            // reads from the stored ID either way.
            if (_Userdata.FolderID.Length == 0)
            {
                Bind(service, WellKnownFolderName.Contacts);
            }
            else
            {
                Folder fo = Folder.Bind(service, _Userdata.FolderID);
                if (fo != null && typeof(ContactsFolder) == fo.GetType())
                {
                    Bind(service, _Userdata.FolderID);
                }
            }

            // set _sFolderID
            _sFolderID = _Userdata.FolderID;

            // use attribute list, if not set
            if (addedProperties == null)
            {
                _ecp = EWSContactPropertyHash.GetPropertyDefinitions();
            }
            else
            {
                _ecp = addedProperties;
            }

            // Fill list of subfolders
            if (_Userdata.Subtree)
            {
                _CompleteListOfFolders = new List<Folder>();
                // The subtree root is searched for descendants but is not added to the list
                // itself; its own items are read by the first FindItems call, and its subfolders
                // come after.
                FolderId fid = _sFolderID.Length == 0 ? WellKnownFolderName.Contacts : new FolderId(_sFolderID);
                FindAllSubFolders(_Service, fid, _CompleteListOfFolders);
                _FolderEnumerator = _CompleteListOfFolders.GetEnumerator();
                foreach (Folder fld in _CompleteListOfFolders)
                {
                    m_Log.Trace("Found folder: \r\n" + fld.DisplayName);
                }
            }
        }

        /// <summary>
        /// Recursive function to get all subfolders
        /// </summary>
        /// <param name="service">valid service</param>
        /// <param name="parentFolderId">parent folderId</param>
        /// <param name="completeListOfFolderIds">complete list of folderIds</param>
        private void FindAllSubFolders(ExchangeService service, FolderId parentFolderId, List<Folder> completeListOfFolderIds)
        {
            // A view of int.MaxValue asks for every direct child in one call per level, and the
            // recursion below then walks every descendant.
            FolderView folderView = new FolderView(int.MaxValue);

            foreach (Folder folder in service.FindFolders(parentFolderId, folderView))
            {
                // Exact type comparison: only plain contacts folders are collected, but the
                // recursion still descends into every folder, so contacts folders nested under
                // other folder types are found too.
                if (typeof(ContactsFolder) == folder.GetType())
                {
                    completeListOfFolderIds.Add(folder);
                }
                FindAllSubFolders(service, folder.Id, completeListOfFolderIds);
            }
        }

        /// <summary>
        /// Find ContactItems
        /// </summary>
        /// <remarks>
        /// called from GetNext() </br>
        /// This function is also called more than once. If there are
        /// more contacts than the page size, the result is paged. Therefore, we
        /// need a previous offset to continue retriving with the offsets = last offset + pagesize. 
        /// </remarks>
        private void FindItems()
        {
            // Marks the initial fetch as done so that GetNext does not fetch the first page again.
            bUserFilled = true;

            // Fetches only item IDs here; the full property set is loaded for the whole page in
            // one LoadPropertiesForItems call.
            ItemView view = new ItemView(_iPageSize, _iOffset, OffsetBasePoint.Beginning);
            view.PropertySet = new PropertySet(BasePropertySet.IdOnly);
           
            // Check, if we want to explicitly use the contacts folder or just the folder we specified
            if (_sFolderID.Length == 0)
            {
                _ContactItems = _Service.FindItems(WellKnownFolderName.Contacts, view);
            }
            else
            {
                _ContactItems = _Service.FindItems(_sFolderID, view);
            }
            
            PropertySet contactProperties = new PropertySet();
            // Asks for the body as plain text.
            contactProperties.RequestedBodyType = BodyType.Text;
            
            
            foreach (PropertyDefinitionBase ecp in _ecp)
            {
                contactProperties.Add(ecp);
            }

            // An empty page skips all loading and leaves the enumerator null, which makes GetNext
            // move on.
            if (_ContactItems.Items.Count > 0)
            {
                _Service.LoadPropertiesForItems(_ContactItems, contactProperties);

                // A second batch call binds the same items with just their attachment collections
                // so that the contact pictures can be picked out.
                var srvResp = _Service.BindToItems(_ContactItems.Select(x => x.Id), new PropertySet(BasePropertySet.IdOnly, new[]
                {
                    ItemSchema.Attachments
                }));

                var fileAttachments = from x in srvResp
                                      from y in x.Item.Attachments
                                      where EWSContact.IsContactPicture(y)
                                      select y;

                if (fileAttachments.Count() > 0)
                {
                    // Downloads the content of every picture attachment in one request.
                    var responseCollection = _Service.GetAttachments(fileAttachments.ToArray(), null, null);
                    if (responseCollection != null)
                    {
                        m_Log.Trace("Received {0} contact pictures\r\n", responseCollection.Count);
                        if (responseCollection.OverallResult == ServiceResult.Success)
                        {
                            // Pairs each page item with its bound copy by ID and adds every file
                            // attachment of the bound copy, not only the pictures, to the page
                            // item that EWSContact will wrap.
                            foreach (var result in _ContactItems.Join(srvResp, c1 => c1.Id, c2 => c2.Item.Id, (c1, c2) => new { c1, c2.Item.Attachments }))
                            {
                                foreach (FileAttachment itemAttachment in result.Attachments.OfType<FileAttachment>())
                                {
                                    result.c1.Attachments.AddFileAttachment(itemAttachment.Name, itemAttachment.Content);
                                }
                            }
                        }
                        else
                        {
                            m_Log.Error("Failed to load attachments.");
                        }
                    }
                    else
                    {
                        m_Log.Error("Failed to load attachments: GetAttachments result is null.");
                    }
                }

                _ContactItemsEnumerator = _ContactItems.Items.GetEnumerator();
                // Places the enumerator before the first item, so the first MoveNext yields item
                // one.
                _ContactItemsEnumerator.Reset();
            }
            else
            {
                _ContactItemsEnumerator = null;
            }

            // Increase Offset for next call, reset offset, if ready
            if (_ContactItems.MoreAvailable)
            {
                _iOffset += _iPageSize;
                return;

            }

            _iOffset = 0;
        }

        /// <summary>
        /// Works recursively: it returns a Contact, skips any other item type by calling itself,
        /// fetches the next page when the current one runs out, and moves to the next subtree
        /// folder when the enumerator is null. It returns null only when no folder remains.
        /// </summary>
        public IECOMContact GetNext()
        {
            if (!bUserFilled)
            {
                FindItems();
            }
            if (_ContactItemsEnumerator == null)
            {
                if (_FolderEnumerator == null)
                {
                    return null;
                }
                if (_FolderEnumerator.MoveNext())
                {
                    Folder fld = (Folder)_FolderEnumerator.Current;
                    m_Log.Debug("Process folder " + fld.DisplayName);

                    _sFolderID = fld.Id.ToString();
                    FindItems();
                    // An empty folder leaves the enumerator null, so the recursive call goes on to
                    // the following folder.
                    if (_ContactItemsEnumerator == null)
                    {
                        return GetNext();
                    }
                }
                else
                {
                    return null;
                }
            }

            if (_ContactItemsEnumerator.MoveNext())
            {
                // Exact type check, so only items whose runtime type is Contact itself are
                // wrapped.
                if (_ContactItemsEnumerator.Current.GetType() == typeof(Contact))
                {
                    return new EWSContact((Contact)_ContactItemsEnumerator.Current);
                }
                else
                {
                    //
                    // Unexpected item type e.g. SyncLogItem
                    //
                    return GetNext();
                }
            }
            else
            {
                // Current page used up: either fetch the next one, or clear the enumerator so that
                // the next pass moves to another folder or ends.
                if (_ContactItems.MoreAvailable)
                {
                    FindItems();
                }
                else
                {
                    _ContactItemsEnumerator = null;
                }
            }
            return GetNext();
        }

        /// <summary>
        /// Counts only the items in the current page, not the folder total, and it needs at least
        /// one FindItems call to have run.
        /// </summary>
        public Int32 Count
        {
            get
            {
                return _ContactItems.Items.Count;
            }
        }

        /// <summary>
        /// Hands out the shared enumerator as it stands, which may be null or already partly
        /// advanced by GetNext.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _ContactItemsEnumerator;
        }

        public object this[Int32 Index]
        {
            get
            {
                throw new NotImplementedException();
            }
        }


    }
}
