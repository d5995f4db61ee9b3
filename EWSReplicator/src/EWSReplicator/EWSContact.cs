/*
 * Wraps one EWS Contact item and answers string-keyed lookups on it, rendering each requested
 * field as text and the contact picture as raw attachment content. GetFieldValue tests the key
 * against "Id", "EntryID" and "StoreID", then against the names
 * EWSContactPropertyHash.GetAddPropName gives for schema properties, and hands each match to one
 * of five private readers: plain properties, phone numbers, address parts, e-mail addresses and IM
 * addresses. Each reader returns string.Empty when the entry or property is absent, so a missing
 * value reaches the caller as an empty string. GetBinaryFieldValue serves the photo keys from the
 * item's file attachments, chosen by IsContactPicture. Every accessor reads the single Contact
 * handed to the constructor.
 */
using System;
using System.Diagnostics;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using CyviTor;
using System.Linq;

namespace EWSReplicator
{
    public partial class EWSContact : IECOMContact
    {
        /// <summary>
        /// Set once by the constructor and read by every accessor below; nothing in this class
        /// reloads it, so the readers see only what the item already holds.
        /// </summary>
        private Contact _Contact;

        /// <summary>
        /// Encodes bytes as uppercase hexadecimal, two characters per byte with no separators, so
        /// the bytes 0x0A and 0xFF give "0AFF" and an empty array gives an empty string. The
        /// builder is sized to exactly twice the byte count up front. A null array throws at
        /// bytes.Length.
        /// </summary>
        public static string BinaryToString(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                builder.Append(b.ToString("X2"));
            return builder.ToString();
        }

        /// <summary>
        /// The contact picture is the attachment whose name contains "ContactPicture".
        /// </summary>
        internal static bool IsContactPicture(Attachment attachment)
        {
            // A null name counts as not a picture. Contains is ordinal and case-sensitive and
            // matches anywhere in the name, so "MyContactPicture.jpg" qualifies but
            // "contactpicture.jpg" does not.
            return attachment.Name != null && attachment.Name.Contains("ContactPicture");
        }

        /// <summary>
        /// Keeps the reference as given; a null cnt is not rejected here and fails only when a
        /// reader dereferences it.
        /// </summary>
        public EWSContact(Contact cnt)
        {
            _Contact = cnt;
        }

        /// <summary>
        /// Looks up one entry in the contact's PhoneNumbers dictionary by key; when the key is
        /// absent the out value is ignored and string.Empty is returned.
        /// </summary>
        private string TryGetContactPhonenumberProperty(PhoneNumberKey key)
        {
            string sValue = string.Empty;
            if (_Contact.PhoneNumbers.TryGetValue(key, out sValue))
            {
                return sValue;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns one part of one postal address: key chooses the business, home or other entry
        /// and ePart chooses the field within it. An absent entry, or an ePart outside the five
        /// handled cases, falls through to string.Empty; a present entry returns the chosen part
        /// exactly as stored.
        /// </summary>
        private string TryGetContactPhysicalAddressesProperty(PhysicalAddressKey key, eAddrressPart ePart)
        {
            PhysicalAddressEntry addrEntry;
            if (_Contact.PhysicalAddresses.TryGetValue(key, out addrEntry))
            {
                switch (ePart)
                {
                    case eAddrressPart.eCity:
                        return addrEntry.City;
                    case eAddrressPart.eCountryOrRegion:
                        return addrEntry.CountryOrRegion;
                    case eAddrressPart.ePostalCode:
                        return addrEntry.PostalCode;
                    case eAddrressPart.eState:
                        return addrEntry.State;
                    case eAddrressPart.eStreet:
                        return addrEntry.Street;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads one non-indexed property and renders it as text according to the runtime type of
        /// its value. Each branch compares exact types, so a value whose type derives from one of
        /// these is not matched and ends at the trace line. An absent property, a null value and an
        /// unmatched type all yield string.Empty.
        /// </summary>
        private string TryGetContactProperty(PropertyDefinitionBase pdb)
        {
            // Indexed definitions get string.Empty without being looked up. The check uses the
            // exact type. GetFieldValue reaches phone, address, e-mail and IM entries through the
            // dictionary readers instead.
            if (pdb.GetType() == typeof(IndexedPropertyDefinition))
                return string.Empty;
            object value = null;
            // Both a false result from TryGetProperty and a stored null skip the type checks and
            // reach the final string.Empty.
            if (_Contact.TryGetProperty(pdb, out value) && value != null)
            {
                if (value.GetType() == typeof(string))
                {
                    // Strings are returned unchanged; ints and bools below go through
                    // Convert.ToString, so a bool reads "True" or "False".
                    return Convert.ToString(value);
                }
                else if (value.GetType() == typeof(int))
                {
                    return Convert.ToString(value);
                }
                else if (value.GetType() == typeof(DateTime))
                {
                    // ToShortDateString follows the current thread culture and drops the time of
                    // day, so the same date renders differently on machines with different culture
                    // settings.
                    return Convert.ToDateTime(value).ToShortDateString();
                }
                else if (value.GetType() == typeof(MessageBody))
                {
                    // A MessageBody yields its Text as stored, with no conversion between body
                    // formats.
                    return (value as MessageBody).Text;
                }
                else if (value.GetType() == typeof(bool))
                {
                    return Convert.ToString(value);
                }
                else if (value.GetType() == typeof(CompleteName))
                {
                    // Joins ten name parts with single spaces in a fixed order, and string.Format
                    // renders null parts as empty. If only GivenName "G" and Surname "S" are set,
                    // the result is one space, "G", two spaces, "S", then six trailing spaces.
                    return string.Format("{0} {1} {2} {3} {4} {5} {6} {7} {8} {9}",
                        (value as CompleteName).Title, (value as CompleteName).GivenName,
                        (value as CompleteName).MiddleName, (value as CompleteName).Surname,
                        (value as CompleteName).Suffix, (value as CompleteName).Initials,
                        (value as CompleteName).FullName, (value as CompleteName).NickName,
                        (value as CompleteName).YomiGivenName, (value as CompleteName).YomiSurname);
                }
                else if (value.GetType() == typeof(FileAsMapping))
                {
                    // FileAsMapping and PhysicalAddressIndex are enums, cast to int so the numeric
                    // value is returned as text rather than the member name.
                    return Convert.ToString((int)value);
                }
                else if (value.GetType() == typeof(PhysicalAddressIndex))
                {
                    return Convert.ToString((int)value);
                }
                else if (value.GetType() == typeof(StringList))
                {
                    // Each entry is followed by one space, so the entries "a" and "b" give "a b "
                    // with a trailing space, and an empty list gives string.Empty.
                    string sValue = string.Empty;
                    foreach (string sEntry in (value as StringList))
                    {
                        sValue += sEntry;
                        sValue += " ";
                    }
                    return sValue;
                }
                // A value of any other type only produces a trace line; the method then falls
                // through to string.Empty.
                Trace.WriteLine("unknown type: " + pdb.GetType().ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns only the Address of the stored entry and drops its display name; an absent key
        /// gives string.Empty.
        /// </summary>
        private string TryGetContactEMailProperty(EmailAddressKey key)
        {
            EmailAddress sValue = null;
            if (_Contact.EmailAddresses.TryGetValue(key, out sValue))
            {
                return sValue.Address;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same pattern as the phone reader, applied to the ImAddresses dictionary.
        /// </summary>
        private string TryGetContactIMAddressProperty(ImAddressKey key)
        {
            string sValue = string.Empty;
            if (_Contact.ImAddresses.TryGetValue(key, out sValue))
            {
                return sValue;
            }
            else
            {
                return string.Empty;
            }
        }

        #region IECOM+CardLib imp
        /// <summary>
        /// Tests the key against each known key in turn and returns at the first match, so if two
        /// properties ever mapped to the same name the earlier branch would win. String == is
        /// ordinal and case-sensitive, so a key matches only if it equals the produced name
        /// exactly. Any key that matches nothing falls through to string.Empty.
        /// </summary>
        public string GetFieldValue(string sKey)
        {
            // "Id" and "EntryID" are answered by the same branch.
            if ((sKey == "Id")||(sKey == "EntryID"))
            {
                // Must be created manually, otherwise UniqueId is not the PidTagEntryId
                try
                {
                    object value = null;
                    // The extended entry-id property is hex-encoded when present. If reading or
                    // casting it throws, the exception is swallowed and control drops to the
                    // UniqueId fallback, as it does when the property is absent.
                    if (_Contact.TryGetProperty(EExtendedProperties.PidTagEntryId, out value))
                    {
                        return BinaryToString((byte[])(value));
                    }
                }
                catch (Exception)
                {
                }
                // The fallback returns UniqueId without hex encoding, so the same key can yield
                // either a hex string or a UniqueId depending on what the item holds.
                return _Contact.Id.UniqueId;
            }
            if (sKey == "StoreID")
            {
                object value = null;
                // StoreID prefers the extended store-entry-id property and otherwise uses the
                // item's StoreEntryId; either way the bytes are hex-encoded. This branch has no
                // try/catch, so a failed cast or a null array propagates to the caller.
                if (_Contact.TryGetProperty(EExtendedProperties.PidTagStoreEntryId, out value))
                {
                    return BinaryToString((byte[])(value));
                }
                else
                {
                    return BinaryToString(_Contact.StoreEntryId);
                }
            }

            // Each remaining branch pairs one schema property with the reader that can extract it,
            // using the schema property only to build the key name that is compared.
            if (sKey == EWSContactPropertyHash.GetAddPropName(ItemSchema.Body)) 
            {
                return TryGetContactProperty(ItemSchema.Body);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.DisplayName))
            {
                return TryGetContactProperty(ContactSchema.DisplayName);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.Alias))
            {
                return TryGetContactProperty(ContactSchema.Alias);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.AssistantName))
            {
                return TryGetContactProperty(ContactSchema.AssistantName);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.AssistantPhone))
            {
                // AssistantPhone is read from the PhoneNumbers dictionary by PhoneNumberKey, not
                // through the schema property used to build its key name; all phone keys below
                // follow this pattern.
                return TryGetContactPhonenumberProperty(PhoneNumberKey.AssistantPhone);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.Birthday))
            {
                return TryGetContactProperty(ContactSchema.Birthday);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.BusinessAddressCity))
            {
                // Address parts take two selectors: PhysicalAddressKey picks the business, home or
                // other entry, and eAddrressPart picks the field within it.
                return TryGetContactPhysicalAddressesProperty(PhysicalAddressKey.Business, eAddrressPart.eCity);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.BusinessAddressCountryOrRegion))
            {
                return TryGetContactPhysicalAddressesProperty(PhysicalAddressKey.Business, eAddrressPart.eCountryOrRegion);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.BusinessAddressPostalCode))
            {
                return TryGetContactPhysicalAddressesProperty(PhysicalAddressKey.Business, eAddrressPart.ePostalCode);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.BusinessAddressState))
            {
                return TryGetContactPhysicalAddressesProperty(PhysicalAddressKey.Business, eAddrressPart.eState);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.BusinessAddressStreet))
            {
                return TryGetContactPhysicalAddressesProperty(PhysicalAddressKey.Business, eAddrressPart.eStreet);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.BusinessFax))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.BusinessFax);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.BusinessHomePage))
            {
                return TryGetContactProperty(ContactSchema.BusinessHomePage);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.BusinessPhone))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.BusinessPhone);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.BusinessPhone2))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.BusinessPhone2);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.Callback))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.Callback);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.CarPhone))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.CarPhone);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.Children))
            {
                return TryGetContactProperty(ContactSchema.Children);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.Companies))
            {
                return TryGetContactProperty(ContactSchema.Companies);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.CompanyMainPhone))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.CompanyMainPhone);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.CompanyName))
            {
                return TryGetContactProperty(ContactSchema.CompanyName);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.CompleteName))
            {
                // CompleteName is rendered through the ten-part formatting in
                // TryGetContactProperty.
                return TryGetContactProperty(ContactSchema.CompleteName);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.ContactSource))
            {
                return TryGetContactProperty(ContactSchema.ContactSource);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.Department))
            {
                return TryGetContactProperty(ContactSchema.Department);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.DirectoryId))
            {
                return TryGetContactProperty(ContactSchema.DirectoryId);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.DirectReports))
            {
                return TryGetContactProperty(ContactSchema.DirectReports);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.EmailAddress1))
            {
                // The numbered e-mail keys return only the address string of their entry.
                return TryGetContactEMailProperty(EmailAddressKey.EmailAddress1);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.EmailAddress2))
            {
                return TryGetContactEMailProperty(EmailAddressKey.EmailAddress2);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.EmailAddress3))
            {
                return TryGetContactEMailProperty(EmailAddressKey.EmailAddress3);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.EmailAddresses))
            {
                // Whole collections are not rendered and give string.Empty; their entries are
                // reached through the numbered or per-part keys. ImAddresses, PhoneNumbers and
                // PhysicalAddresses below behave the same way.
                return string.Empty;
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.FileAs))
            {
                return TryGetContactProperty(ContactSchema.FileAs);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.FileAsMapping))
            {
                // Enum-valued, so it comes back as the integer value in text form.
                return TryGetContactProperty(ContactSchema.FileAsMapping);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.Generation))
            {
                return TryGetContactProperty(ContactSchema.Generation);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.GivenName))
            {
                return TryGetContactProperty(ContactSchema.GivenName);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.HasPicture))
            {
                // A bool, rendered as "True" or "False".
                return TryGetContactProperty(ContactSchema.HasPicture);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.HomeAddressCity))
            {
                return TryGetContactPhysicalAddressesProperty(PhysicalAddressKey.Home, eAddrressPart.eCity);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.HomeAddressCountryOrRegion))
            {
                return TryGetContactPhysicalAddressesProperty(PhysicalAddressKey.Home, eAddrressPart.eCountryOrRegion);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.HomeAddressPostalCode))
            {
                return TryGetContactPhysicalAddressesProperty(PhysicalAddressKey.Home, eAddrressPart.ePostalCode);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.HomeAddressState))
            {
                return TryGetContactPhysicalAddressesProperty(PhysicalAddressKey.Home, eAddrressPart.eState);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.HomeAddressStreet))
            {
                return TryGetContactPhysicalAddressesProperty(PhysicalAddressKey.Home, eAddrressPart.eStreet);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.HomeFax))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.HomeFax);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.HomePhone))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.HomePhone);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.HomePhone2))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.HomePhone2);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.ImAddress1))
            {
                return TryGetContactIMAddressProperty(ImAddressKey.ImAddress1);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.ImAddress2))
            {
                return TryGetContactIMAddressProperty(ImAddressKey.ImAddress2);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.ImAddress3))
            {
                return TryGetContactIMAddressProperty(ImAddressKey.ImAddress3);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.ImAddresses))
            {
                return string.Empty;
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.Initials))
            {
                return TryGetContactProperty(ContactSchema.Initials);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.Isdn))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.Isdn);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.JobTitle))
            {
                return TryGetContactProperty(ContactSchema.JobTitle);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.Manager))
            {
                return TryGetContactProperty(ContactSchema.Manager);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.ManagerMailbox))
            {
                return TryGetContactProperty(ContactSchema.ManagerMailbox);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.MiddleName))
            {
                return TryGetContactProperty(ContactSchema.MiddleName);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.Mileage))
            {
                return TryGetContactProperty(ContactSchema.Mileage);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.MobilePhone))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.MobilePhone);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.MSExchangeCertificate))
            {
                return TryGetContactProperty(ContactSchema.MSExchangeCertificate);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.NickName))
            {
                return TryGetContactProperty(ContactSchema.NickName);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.Notes))
            {
                return TryGetContactProperty(ContactSchema.Notes);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.OfficeLocation))
            {
                return TryGetContactProperty(ContactSchema.OfficeLocation);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.OtherAddressCity))
            {
                return TryGetContactPhysicalAddressesProperty(PhysicalAddressKey.Other, eAddrressPart.eCity);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.OtherAddressCountryOrRegion))
            {
                return TryGetContactPhysicalAddressesProperty(PhysicalAddressKey.Other, eAddrressPart.eCountryOrRegion);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.OtherAddressPostalCode))
            {
                return TryGetContactPhysicalAddressesProperty(PhysicalAddressKey.Other, eAddrressPart.ePostalCode);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.OtherAddressState))
            {
                return TryGetContactPhysicalAddressesProperty(PhysicalAddressKey.Other, eAddrressPart.eState);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.OtherAddressStreet))
            {
                return TryGetContactPhysicalAddressesProperty(PhysicalAddressKey.Other, eAddrressPart.eStreet);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.OtherFax))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.OtherFax);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.OtherTelephone))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.OtherTelephone);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.Pager))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.Pager);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.PhoneNumbers))
            {
                return string.Empty;
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.PhoneticFirstName))
            {
                return TryGetContactProperty(ContactSchema.PhoneticFirstName);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.PhoneticFullName))
            {
                return TryGetContactProperty(ContactSchema.PhoneticFullName);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.PhoneticLastName))
            {
                return TryGetContactProperty(ContactSchema.PhoneticLastName);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.Photo))
            {
                // see: https://blogs.msdn.microsoft.com/exchangedev/2013/06/28/getting-contact-photos-with-ews-in-exchange-2013/
                if (_Contact.DirectoryPhoto != null)
                {
                    // The object's ToString result is returned directly, with no hex encoding as
                    // in the id branches; photo bytes are served by GetBinaryFieldValue instead.
                    return _Contact.DirectoryPhoto.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.PhysicalAddresses))
            {
                return string.Empty;
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.PostalAddressIndex))
            {
                // Also enum-valued, returned as its integer value in text form.
                return TryGetContactProperty(ContactSchema.PostalAddressIndex);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.PrimaryPhone))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.PrimaryPhone);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.Profession))
            {
                return TryGetContactProperty(ContactSchema.Profession);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.RadioPhone))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.RadioPhone);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.SpouseName))
            {
                return TryGetContactProperty(ContactSchema.SpouseName);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.Surname))
            {
                return TryGetContactProperty(ContactSchema.Surname);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.Telex))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.Telex);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.TtyTddPhone))
            {
                return TryGetContactPhonenumberProperty(PhoneNumberKey.TtyTddPhone);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.UserSMIMECertificate))
            {
                return TryGetContactProperty(ContactSchema.UserSMIMECertificate);
            }
            if (sKey == EWSContactPropertyHash.GetAddPropName(ContactSchema.WeddingAnniversary))
            {
                return TryGetContactProperty(ContactSchema.WeddingAnniversary);
            }

            // Any key not matched above ends here, so a misspelled key reads the same as an empty
            // field.
            return string.Empty;
        }

        /// <summary>
        /// Returns the content of the first file attachment that is the contact picture (the
        /// attachments EWSContacts.FindItems loads) for the photo keys, and null for any other key
        /// or when there is none. Content may be null unless the attachment was
        /// loaded beforehand.
        /// </summary>
        public object GetBinaryFieldValue(string sKey)
        {
            if ((sKey == "jpegPhoto") || (sKey == "Photo"))
            {
                // A null Attachments collection skips straight to the final null.
                if (null != _Contact.Attachments)
                {
                    // OfType skips item attachments, so only file attachments are considered, and
                    // of those only the contact picture.
                    var itemAttachments = _Contact.Attachments.OfType<FileAttachment>().Where(IsContactPicture);
                    // Count() enumerates the filtered sequence and First() enumerates it again;
                    // when several attachments qualify, the first in collection order is returned.
                    if (itemAttachments.Count() > 0)
                    {
                        var att = itemAttachments.First();
                        // Returned boxed as object, so callers must cast it back to a byte array.
                        return att.Content;
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
