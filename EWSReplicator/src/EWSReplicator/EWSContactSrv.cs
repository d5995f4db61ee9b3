/*
 * Exposes an Exchange mailbox's contacts to a COM client as a folder browser and a forward-only
 * contact reader. OpenSourceDatabase must come first: it parses the filter expression into
 * UserDataFromXml, connects, stores the ExchangeService in a static field and records its version.
 * The folder queries and the contact reads all depend on that connection. GetContactFirst starts a
 * new EWSContacts enumeration, and GetContactNext continues it until eFALSE. Exceptions are
 * caught, logged and kept in _LastError for GetLastError, and the calls report failure as -1 or
 * eFAILED.
 */
using CyviTor;
using Microsoft.Exchange.WebServices.Data;
using NLog;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Xml;

namespace EWSReplicator
{
    [Guid("D834D82C-EFEA-3716-9AB4-78F6F018CA7A")]
    [ProgId("EWSReplicator.EWSContactSrv")]

    public class EWSContactSrv : IContactSrv, IEWSMetaData
    {
        private static Logger m_Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the last exception message or connection error; it is not cleared on success, so
        /// GetLastError can return an earlier message.
        /// </summary>
        private string _LastError;

        private EWSContacts _Contacts;

        /// <summary>
        /// Static, so every instance shares one connection, and CloseSourceDatabase on any instance
        /// drops it for all of them.
        /// </summary>
        private static ExchangeService _ews = null;

        /// <summary>
        /// Handed to both the connection and each EWSContacts enumeration.
        /// </summary>
        private TraceListener _TraceListener;

        public EWSContactSrv()
        {
            _Contacts = null;
            _TraceListener = new TraceListener();
        }

        /// <summary>
        /// Always reports success; the XML comes from the cached property list.
        /// </summary>
        public int GetAttributes(out string sXml)
        {
            sXml = EWSContactPropertyHash.GetPropertyDefinitionsXml();
            return 0;
        }

        /// <summary>
        /// Returns -1 with empty content both on an exception and when no connection is open; the
        /// not-connected case leaves _LastError unchanged.
        /// </summary>
        public int GetContactFolder(bool bAlternateMailboxes, out string sXmlContent)
        {
            try
            {
                if (_ews != null)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    Service.GetContactFolders(_ews, xmlDoc, bAlternateMailboxes);
                    sXmlContent = xmlDoc.InnerXml;

                    return 0;
                }
            }
            catch (System.Exception ex)
            {
                _LastError = ex.Message;
                m_Log.Error(ex);
            }
            sXmlContent = "";
            return -1;
        }

        public int GetPublicFolder(out string sXmlContent)
        {
            sXmlContent = "";
            return 0;
        }

        public int GetSharedFolder(out string sXmlContent)
        {
            sXmlContent = "";
            return 0;
        }

        /// <summary>
        /// Reads UserData filled by OpenSourceDatabase; after a failed open that reached the catch
        /// block, UserData is null and this call throws.
        /// </summary>
        public string GetHostUrl()
        {
            return UserDataFromXml.UserData.AutodiscoverUrl.ToString();
        }

        /// <summary>
        /// The stored folder ID is read when GetContactFirst builds the next EWSContacts, where an
        /// empty value means the default Contacts folder.
        /// </summary>
        public void SetSelectedFolder(string sFolderID)
        {
            UserDataFromXml.UserData.FolderID = sFolderID;
        }

        /// <summary>
        /// The argument is first tried as a name to resolve; if that succeeds, the resolved SMTP
        /// mailbox's folders are listed, otherwise the argument is treated as a folder ID and its
        /// subfolders are listed.
        /// </summary>
        public int GetFolderByID(string sFolderID, out string sXmlContent)
        {
            try
            {
                if (_ews != null)
                {
                    XmlDocument xmlDoc = new XmlDocument();

                    string smtp, domain;
                    if (Service.ResolveName(_ews, sFolderID, out smtp, out domain))
                    {
                        Service.GetMailboxFolder(_ews, xmlDoc, smtp, String.Empty);
                    }
                    else
                    {
                        Service.FindSubFolders(_ews, sFolderID, xmlDoc);
                    }
                    sXmlContent = xmlDoc.InnerXml;

                    return 0;
                }
            }
            catch (System.Exception ex)
            {
                _LastError = ex.Message;
                m_Log.Error(ex);
            }
            sXmlContent = "";
            return -1;
        }

        public void RegisterProgressCallback(object pCallBack)
        {
        }

        /// <summary>
        /// The order matters: GetUserData must fill UserData before ConnectToService reads it.
        /// SetExVersion records the requested version that the property list filters on, but only
        /// for the first list built in the process.
        /// </summary>
        public E_RESULT_CODES OpenSourceDatabase(string bstrElementName, string bstrFilterExpression)
        {
            try
            {
                // Drops any earlier enumeration so that it is not read against the new connection.
                _Contacts = null;

                UserDataFromXml.GetUserData(bstrFilterExpression);
                _ews = Service.ConnectToService(UserDataFromXml.UserData,_TraceListener);

                if (_ews != null)
                {
                    UserDataFromXml.SetExVersion(_ews.RequestedServerVersion);
                    return E_RESULT_CODES.eOK;
                }

                // A null service without an exception carries its reason in Service._LastError.
                _LastError = Service._LastError;
                m_Log.Error(Service._LastError);
                return E_RESULT_CODES.eFAILED;
            }
            catch (System.Exception ex)
            {
                _LastError = ex.Message;
                m_Log.Error("Error:", ex);
            }
            // Only the exception path clears UserData; a null connection leaves the parsed user
            // data in place.
            UserDataFromXml.UserData = null;
            return E_RESULT_CODES.eFAILED;

        }


        /// <summary>
        /// Clears the static connection, so enumerations started from any instance have no service
        /// afterwards.
        /// </summary>
        public E_RESULT_CODES CloseSourceDatabase()
        {
            _Contacts = null;
            _ews = null;
            return E_RESULT_CODES.eOK;
        }

        public E_RESULT_CODES GetContactAt(Int32 nIndex, out IECOMContact ppContact)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Every call restarts from the beginning with a fresh EWSContacts, which passes null for
        /// the added properties so the default property list is used.
        /// </summary>
        public E_RESULT_CODES GetContactFirst(out IECOMContact ppContact)
        {
            ppContact = null;
            try
            {
                _Contacts = null;

                _Contacts = new EWSContacts(_ews, UserDataFromXml.UserData, null, _TraceListener);

                E_RESULT_CODES eRes = E_RESULT_CODES.eOK;

                if (_Contacts != null)
                {
                    eRes = GetContactNext(out ppContact);
                }
                return eRes;

            }
            catch (System.Exception ex)
            {
                _LastError = ex.Message;
                m_Log.Error(ex);
            }
            return E_RESULT_CODES.eFAILED;
        }

        /// <summary>
        /// Returns eOK with a contact, eFALSE with null at the end, or eFAILED after an exception;
        /// calling it before GetContactFirst hits a null _Contacts, which is caught and reported as
        /// eFAILED.
        /// </summary>
        public E_RESULT_CODES GetContactNext(out IECOMContact ppContact)
        {
            try
            {
                ppContact = _Contacts.GetNext();
                if (ppContact == null)
                {
                    return E_RESULT_CODES.eFALSE;
                }

                return E_RESULT_CODES.eOK;
            }
            catch (System.Exception ex)
            {
                _LastError = ex.Message;
                m_Log.Error(ex);
            }
            ppContact = null;
            return E_RESULT_CODES.eFAILED;
        }

        public void GetLastError(out string strError)
        {
            strError = _LastError;
        }

    }
}
