/*
 * Presents one JSON item from the NFON API as a read-only IECOMContact. Every value comes from
 * GetFieldValue, which reads the item's "href", an href nested under a "links…" key, or the value
 * of a named entry in the item's "data" array. Only EntryID, DisplayName, PrimaryTelephoneNumber
 * and DirectWebLink read data. The first three choose their field name by import type, so the same
 * class serves both phonebook entries and extensions. Every other property getter returns null,
 * and every setter and binary-field method throws NotSupportedException.
 */
using CyviTor;
using Newtonsoft.Json.Linq;
using System;

namespace NfonReplicator
{
    class NfonContact : CyviTor.IECOMContact
    {
        /// <summary>
        /// The API item this contact reads from; it is never modified.
        /// </summary>
        private JToken jContact;
        /// <summary>
        /// Selects the field names for EXTENSIONS items versus all other import types.
        /// </summary>
        private NfonConfig.ImportType iType;

        public NfonContact(JToken jEntry, NfonConfig.ImportType itype)
        {
            jContact = jEntry;
            iType = itype;
        }
        /// <summary>
        /// True only for EXTENSIONS; PHONEBOOK and any unlisted integer value take the phonebook
        /// field names.
        /// </summary>
        private bool IsExt()
        {
            return (iType == NfonConfig.ImportType.EXTENSIONS);
        }
        /// <summary>
        /// Returns an empty string instead of null when nothing matches, so callers never see null
        /// from here. A null key fails at the Length check in the second branch.
        /// </summary>
        public string GetFieldValue(string bstrKey)
        {
            JToken jField = null;
            
            if (bstrKey == "href")
                jField = jContact.SelectToken("href");
            else if (bstrKey.Substring(0, Math.Min(bstrKey.Length, 5)) == "links")
            {
                jField = jContact.SelectToken($"{bstrKey}.href");
            }
            else
            {
                // The key is inserted into the filter as written; for "displayName" the path
                // selects the value of the data entry whose name is displayName. SelectToken
                // throws if several entries share that name.
                jField = jContact.SelectToken("data[?(@.name == '" + bstrKey + "')].value");
            }

            return jField?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// The contact cannot be written: this setter, the binary-field methods and every property
        /// setter throw NotSupportedException.
        /// </summary>
        public void SetFieldValue(string bstrKey, string bstrValue)
        {
            throw new NotSupportedException();
        }

        public object GetBinaryFieldValue(string bstrKey)
        {
            throw new NotSupportedException();
        }

        public void SetBinaryFieldValue(string bstrKey, object varValue)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Properties with no API field return null; this differs from GetFieldValue, which returns
        /// an empty string.
        /// </summary>
        public string DatabaseName { get { return null; } set { throw new NotSupportedException(); } }
        public string EntryIDDB { get { return null; } set { throw new NotSupportedException(); } }
        public string EntryIDStore { get { return null; } set { throw new NotSupportedException(); } }
        /// <summary>
        /// Extensions are identified by their href, because only phonebook items have the
        /// phonebookEntryId field read here.
        /// </summary>
        public string EntryID { get { return IsExt() ? GetFieldValue("href") : GetFieldValue("phonebookEntryId"); } set { throw new NotSupportedException(); } }
        /// <summary>
        /// Extensions are read from "name" and phonebook entries from "displayName".
        /// </summary>
        public string DisplayName { get { return IsExt() ? GetFieldValue("name") : GetFieldValue("displayName"); } set { throw new NotSupportedException(); } }
        public string FirstName { get { return null; } set { throw new NotSupportedException(); } }
        public string LastName { get { return null; } set { throw new NotSupportedException(); } }
        public string JobTitle { get { return null; } set { throw new NotSupportedException(); } }
        public string Company { get { return null; } set { throw new NotSupportedException(); } }
        public string Department { get { return null; } set { throw new NotSupportedException(); } }
        public string OfficeRoomNumber { get { return null; } set { throw new NotSupportedException(); } }
        public string CustomerID { get { return null; } set { throw new NotSupportedException(); } }
        public string BusinessAddressStreet { get { return null; } set { throw new NotSupportedException(); } }
        public string BusinessAddressPostalCode { get { return null; } set { throw new NotSupportedException(); } }
        public string BusinessAddressCity { get { return null; } set { throw new NotSupportedException(); } }
        public string BusinessAddressState { get { return null; } set { throw new NotSupportedException(); } }
        public string BusinessAddressCountry { get { return null; } set { throw new NotSupportedException(); } }
        public string PrivateAddressStreet { get { return null; } set { throw new NotSupportedException(); } }
        public string PrivateAddressPostalCode { get { return null; } set { throw new NotSupportedException(); } }
        public string PrivateAddressCity { get { return null; } set { throw new NotSupportedException(); } }
        public string PrivateAddressState { get { return null; } set { throw new NotSupportedException(); } }
        public string PrivateAddressCountry { get { return null; } set { throw new NotSupportedException(); } }
        public string OtherAddressStreet { get { return null; } set { throw new NotSupportedException(); } }
        public string OtherAddressPostalCode { get { return null; } set { throw new NotSupportedException(); } }
        public string OtherAddressCity { get { return null; } set { throw new NotSupportedException(); } }
        public string OtherAddressState { get { return null; } set { throw new NotSupportedException(); } }
        public string OtherAddressCountry { get { return null; } set { throw new NotSupportedException(); } }
        public string EMail { get { return null; } set { throw new NotSupportedException(); } }
        public string EMail2 { get { return null; } set { throw new NotSupportedException(); } }
        public string EMail3 { get { return null; } set { throw new NotSupportedException(); } }
        public string SIPAddress { get { return null; } set { throw new NotSupportedException(); } }
        public string WebPageURL { get { return null; } set { throw new NotSupportedException(); } }
        public string PhoneBusiness { get { return null; } set { throw new NotSupportedException(); } }
        public string PhoneBusiness2 { get { return null; } set { throw new NotSupportedException(); } }
        public string CompanyMainTelephoneNumber { get { return null; } set { throw new NotSupportedException(); } }
        public string AssistantTelephoneNumber { get { return null; } set { throw new NotSupportedException(); } }
        public string PhoneHome { get { return null; } set { throw new NotSupportedException(); } }
        public string PhoneHome2 { get { return null; } set { throw new NotSupportedException(); } }
        /// <summary>
        /// Extensions supply their extension number and phonebook entries their display number;
        /// this is the only phone property that is filled.
        /// </summary>
        public string PrimaryTelephoneNumber { get { return  IsExt() ? GetFieldValue("extensionNumber") : GetFieldValue("displayNumber"); } set { throw new NotSupportedException(); } }
        public string PhoneMobile { get { return null; } set { throw new NotSupportedException(); } }
        public string CarTelephoneNumber { get { return null; } set { throw new NotSupportedException(); } }
        public string RadioTelephoneNumber { get { return null; } set { throw new NotSupportedException(); } }
        public string PagerTelephoneNumber { get { return null; } set { throw new NotSupportedException(); } }
        public string OtherTelephoneNumber { get { return null; } set { throw new NotSupportedException(); } }
        public string CallbackTelephoneNumber { get { return null; } set { throw new NotSupportedException(); } }
        public string ISDNTelephoneNumber { get { return null; } set { throw new NotSupportedException(); } }
        public string TTYTTDTelephoneNumber { get { return null; } set { throw new NotSupportedException(); } }
        public string FaxBusiness { get { return null; } set { throw new NotSupportedException(); } }
        public string FaxHome { get { return null; } set { throw new NotSupportedException(); } }
        public string Body { get { return null; } set { throw new NotSupportedException(); } }
        /// <summary>
        /// Uses the item's href for both import types, so for extensions it equals EntryID.
        /// </summary>
        public string DirectWebLink { get { return GetFieldValue("href"); } set { throw new NotSupportedException(); } }
        public string CtiServerUserName { get { return null; } set { throw new NotSupportedException(); } }
    }
}
