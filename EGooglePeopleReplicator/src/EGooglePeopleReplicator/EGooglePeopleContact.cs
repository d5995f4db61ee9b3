/*
 * Presents one Google People API Person as a read-only contact through the IECOMContact interface.
 * Each getter maps a contact field onto part of the Person: names, the first organization,
 * addresses and phone numbers chosen by their type string, e-mails by position, and the photo from
 * the shared EGooglePeopleImages cache that EGooglePeopleContacts fills while paging through
 * connections. Every setter, SetFieldValue and SetBinaryFieldValue throws NotSupportedException,
 * and several fields always return null. Values are computed from the wrapped Person on each read
 * and nothing is stored here.
 */
using CyviTor;
using Google.Apis.PeopleService.v1.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace EGooglePeopleReplicator
{
    /// <summary>
    /// Instances are created by the EGooglePeopleContacts indexer, one per requested index, each
    /// wrapping a single connection of the page loaded at that moment.
    /// </summary>
    internal class EGooglePeopleContact : IECOMContact
    {
        /// <summary>
        /// The wrapped Person, read by every getter; it is set only in the constructor.
        /// </summary>
        private Person person;

        public EGooglePeopleContact(Person p)
        {
            person = p;
        }

        /// <summary>
        /// Reads a property, named by sProperty and resolved through reflection, from the first
        /// address whose Type equals sType exactly. The search ends at that first match: if the
        /// property does not exist or its value is null, null is returned without looking at later
        /// addresses of the same type. Example: for addresses [home, work(City A), work(City B)]
        /// with sType "work" and sProperty "City" the result is City A. A null list also gives
        /// null.
        /// </summary>
        private string GetAddressItem(IList<Address> addresses, string sType, string sProperty)
        {
            if (addresses != null)
            {
                foreach (Address a in addresses)
                {
                    if (a.Type == sType)
                    {
                        // The name must match a public property of Address exactly, as with
                        // "StreetAddress", "PostalCode", "City", "Region" and "Country" used by
                        // the getters below.
                        PropertyInfo propertyInfo = a.GetType().GetProperty(sProperty);
                        if (propertyInfo == null)
                            break;
                        object val = propertyInfo.GetValue(a, null);
                        if (val == null)
                            break;
                        return val.ToString();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the canonical form of the iIndex-th phone number, counted from zero, among those
        /// whose Type equals sType; numbers of other types are skipped without counting. Example:
        /// for [work A, home B, work C] and sType "work", iIndex 1 counts A as index 0 and returns
        /// C, while iIndex 2 finds no third work number and returns null.
        /// </summary>
        private string GetPhonenumberItem(IList<PhoneNumber> phones, string sType, int iIndex = 0)
        {
            if (phones != null)
            {
                foreach(PhoneNumber p in phones)
                {
                    if (p.Type == sType)
                    {
                        // A negative iIndex behaves like zero and returns the first match.
                        if (iIndex <= 0)
                            return p.CanonicalForm;
                        --iIndex;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the e-mail at position iIndex whatever its type, or null when the list is null or
        /// has no more than iIndex entries.
        /// </summary>
        private string GetEmail(IList<EmailAddress> emails, int iIndex)
        {
            if (emails != null && emails.Count > iIndex)
                return emails[iIndex].Value;
            return null;
        }

        /// <summary>
        /// Returns the named property of the first Name entry; iIndex does not choose an entry but
        /// only requires the list to have more than iIndex entries, so with the callers' iIndex of
        /// 0 any non-empty list qualifies.
        /// </summary>
        private string GetName(IList<Name> names, string sProperty, int iIndex = 0)
        {
            if (names != null && iIndex < names.Count)
            {
                // The loop body returns or breaks on its first pass, so only names[0] is read.
                foreach(Name n in names)
                {
                    PropertyInfo propertyInfo = n.GetType().GetProperty(sProperty);
                    if (propertyInfo == null)
                        break;
                    object val = propertyInfo.GetValue(n, null);
                    if (val == null)
                        break;
                    return val.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Generic field lookup is not mapped: every key is written to the trace output and null is
        /// returned, leaving values available through the typed properties and GetBinaryFieldValue.
        /// </summary>
        string IECOMContact.GetFieldValue(string bstrKey)
        {
            Trace.WriteLine(bstrKey);
            return null;
        }

        void IECOMContact.SetFieldValue(string bstrKey, string bstrValue)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only the key "jpegPhoto" is served, with the bytes cached under the person's first
        /// metadata source Id; other keys, or an Id with no cached photo, give null.
        /// </summary>
        object IECOMContact.GetBinaryFieldValue(string bstrKey)
        {
            if (bstrKey == "jpegPhoto")
            {
                // This Id is the key EGooglePeopleContacts uses when it stores photos in the
                // cache, and also the value of EntryID when sources exist.
                string strId = person.Metadata.Sources[0].Id;
                if (!string.IsNullOrEmpty(strId) && EGooglePeopleImages.Cache.ContainsKey(strId))
                    return EGooglePeopleImages.Cache[strId];
            }
            return null;
        }

        void IECOMContact.SetBinaryFieldValue(string bstrKey, object varValue)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Database, database entry and store identifiers are constants from EStatics, the same for
        /// every contact.
        /// </summary>
        string IECOMContact.DatabaseName
        {
            get => EStatics.DATABASENAME;

            set => throw new NotSupportedException();
        }

        string IECOMContact.EntryIDDB
        {
            get => EStatics.DB_ID;
            set => throw new NotSupportedException();
        }

        string IECOMContact.EntryIDStore
        {
            get => EStatics.ENTRYIDSTORE;
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Prefers the first metadata source Id and falls back to the resource name only when the
        /// source list is empty.
        /// </summary>
        string IECOMContact.EntryID
        {
            get => (person.Metadata.Sources.Count > 0) ? person.Metadata.Sources[0].Id : person.ResourceName;
            set => throw new NotSupportedException();
        }

        string IECOMContact.DisplayName
        {
            get => GetName(person.Names, "DisplayName", 0);
            set => throw new NotSupportedException();
        }

        string IECOMContact.FirstName
        {
            get => GetName(person.Names, "GivenName", 0);
            set => throw new NotSupportedException();
        }

        string IECOMContact.LastName
        {
            get => GetName(person.Names, "FamilyName", 0);
            set => throw new NotSupportedException();
        }

        string IECOMContact.JobTitle
        {
            // JobTitle, Company and Department read the first organization when the list is
            // present, and return null when Organizations is null.
            get => (person.Organizations == null) ? null : person.Organizations[0].Title;
            set => throw new NotSupportedException();
        }

        string IECOMContact.Company
        {
            get => (person.Organizations == null) ? null: person.Organizations[0].Name; 
            set => throw new NotSupportedException();
        }

        string IECOMContact.Department
        {
            get => (person.Organizations == null) ? null: person.Organizations[0].Department; 
            set => throw new NotSupportedException();
        }

        string IECOMContact.OfficeRoomNumber
        {
            get => null;
            set => throw new NotSupportedException();
        }

        string IECOMContact.CustomerID
        {
            get => null;
            set => throw new NotSupportedException();
        }

        string IECOMContact.BusinessAddressStreet
        {
            // Business, private and other address fields use the address types "work", "home" and
            // "other", each with the matching Address property name.
            get => GetAddressItem(person.Addresses, "work", "StreetAddress");
            set => throw new NotSupportedException();
        }

        string IECOMContact.BusinessAddressPostalCode
        {
            get => GetAddressItem(person.Addresses, "work", "PostalCode");
            set => throw new NotSupportedException();
        }

        string IECOMContact.BusinessAddressCity
        {
            get => GetAddressItem(person.Addresses, "work", "City");
            set => throw new NotSupportedException();
        }

        string IECOMContact.BusinessAddressState
        {
            get => GetAddressItem(person.Addresses, "work", "Region");
            set => throw new NotSupportedException();
        }

        string IECOMContact.BusinessAddressCountry
        {
            get => GetAddressItem(person.Addresses, "work", "Country");
            set => throw new NotSupportedException();
        }

        string IECOMContact.PrivateAddressStreet
        {
            get => GetAddressItem(person.Addresses, "home", "StreetAddress");
            set => throw new NotSupportedException();
        }

        string IECOMContact.PrivateAddressPostalCode
        {
            get => GetAddressItem(person.Addresses, "home", "PostalCode");
            set => throw new NotSupportedException();
        }

        string IECOMContact.PrivateAddressCity
        {
            get => GetAddressItem(person.Addresses, "home" ,"City");
            set => throw new NotSupportedException();
        }

        string IECOMContact.PrivateAddressState
        {
            get => GetAddressItem(person.Addresses, "home", "Region");
            set => throw new NotSupportedException();
        }

        string IECOMContact.PrivateAddressCountry
        {
            get => GetAddressItem(person.Addresses, "home", "Country");
            set => throw new NotSupportedException();
        }

        string IECOMContact.OtherAddressStreet
        {
            get => GetAddressItem(person.Addresses, "other", "StreetAddress");
            set => throw new NotSupportedException();
        }
        string IECOMContact.OtherAddressPostalCode
        {
            get => GetAddressItem(person.Addresses, "other", "PostalCode");
            set => throw new NotSupportedException();
        }

        string IECOMContact.OtherAddressCity
        {
            get => GetAddressItem(person.Addresses, "other", "City");
            set => throw new NotSupportedException();
        }

        string IECOMContact.OtherAddressState
        {
            get => GetAddressItem(person.Addresses, "other", "Region");
            set => throw new NotSupportedException();
        }

        string IECOMContact.OtherAddressCountry
        {
            get => GetAddressItem(person.Addresses, "other", "Country");
            set => throw new NotSupportedException();
        }

        string IECOMContact.EMail
        {
            // EMail, EMail2 and EMail3 are positions 0, 1 and 2 of the e-mail list, so they follow
            // the order the API returned.
            get => GetEmail(person.EmailAddresses, 0);
            set => throw new NotSupportedException();
        }

        string IECOMContact.EMail2
        {
            get => GetEmail(person.EmailAddresses, 1);
            set => throw new NotSupportedException();
        }

        string IECOMContact.EMail3
        {
            get => GetEmail(person.EmailAddresses, 2);
            set => throw new NotSupportedException();
        }

        string IECOMContact.SIPAddress
        {
            // SIPAddress and WebPageURL take the first entry of their lists when the list is
            // present.
            get => (person.SipAddresses == null) ? null : person.SipAddresses[0].Value;
            set => throw new NotSupportedException();
        }

        string IECOMContact.WebPageURL
        {
            get => (person.Urls == null) ? null : person.Urls[0].Value;
            set => throw new NotSupportedException();
        }

        string IECOMContact.PhoneBusiness
        {
            // PhoneBusiness, PhoneBusiness2, CompanyMainTelephoneNumber and
            // AssistantTelephoneNumber are the first to fourth "work" numbers in list order.
            get => GetPhonenumberItem(person.PhoneNumbers, "work", 0);
            set => throw new NotSupportedException();
        }

        string IECOMContact.PhoneBusiness2
        {
            get => GetPhonenumberItem(person.PhoneNumbers, "work", 1);
            set => throw new NotSupportedException();
        }

        string IECOMContact.CompanyMainTelephoneNumber
        {
            get => GetPhonenumberItem(person.PhoneNumbers, "work", 2);
            set => throw new NotSupportedException();
        }

        string IECOMContact.AssistantTelephoneNumber
        {
            get => GetPhonenumberItem(person.PhoneNumbers, "work", 3);
            set => throw new NotSupportedException();
        }

        string IECOMContact.PhoneHome
        {
            get => GetPhonenumberItem(person.PhoneNumbers, "home", 0);
            set => throw new NotSupportedException();
        }

        string IECOMContact.PhoneHome2
        {
            get => GetPhonenumberItem(person.PhoneNumbers, "home", 1);
            set => throw new NotSupportedException();
        }

        string IECOMContact.PrimaryTelephoneNumber
        {
            // An empty type string matches only numbers whose Type is exactly "", and index 5
            // skips the first five of them; CarTelephoneNumber and RadioTelephoneNumber use
            // indexes 6 and 7 of the same group.
            get => GetPhonenumberItem(person.PhoneNumbers, "", 5);
            set => throw new NotSupportedException();
        }

        string IECOMContact.PhoneMobile
        {
            get => GetPhonenumberItem(person.PhoneNumbers, "mobile", 0);
            set => throw new NotSupportedException();
        }

        string IECOMContact.CarTelephoneNumber
        {
            get => GetPhonenumberItem(person.PhoneNumbers, "", 6);
            set => throw new NotSupportedException();
        }

        string IECOMContact.RadioTelephoneNumber
        {
            get => GetPhonenumberItem(person.PhoneNumbers, "", 7);
            set => throw new NotSupportedException();
        }

        string IECOMContact.PagerTelephoneNumber
        {
            get => GetPhonenumberItem(person.PhoneNumbers, "pager", 0);
            set => throw new NotSupportedException();
        }

        string IECOMContact.OtherTelephoneNumber
        {
            get => GetPhonenumberItem(person.PhoneNumbers, "other", 0);
            set => throw new NotSupportedException();
        }

        string IECOMContact.CallbackTelephoneNumber
        {
            get => null;
            set => throw new NotSupportedException();
        }

        string IECOMContact.ISDNTelephoneNumber
        {
            get => null;
            set => throw new NotSupportedException();
        }

        string IECOMContact.TTYTTDTelephoneNumber
        {
            get => null;
            set => throw new NotSupportedException();
        }

        string IECOMContact.FaxBusiness
        {
            // Fax numbers use the types "workFax" and "homeFax", counted apart from the "work" and
            // "home" voice numbers.
            get => GetPhonenumberItem(person.PhoneNumbers, "workFax", 0);
            set => throw new NotSupportedException();
        }

        string IECOMContact.FaxHome
        {
            get => GetPhonenumberItem(person.PhoneNumbers, "homeFax", 0);
            set => throw new NotSupportedException();
        }

        string IECOMContact.Body
        {
            // Body carries the value of the first user-defined field when that list exists.
            get => (person.UserDefined == null) ? null : person.UserDefined[0].Value;
            set => throw new NotSupportedException();
        }

        string IECOMContact.DirectWebLink
        {
            get => null;
            set => throw new NotSupportedException();
        }

        string IECOMContact.CtiServerUserName
        {
            get => null;
            set => throw new NotSupportedException();
        }

    }
}
