/*
 * Completes EWSContact's implementation of IECOMContact with members that all throw
 * NotImplementedException. This part therefore compiles against the interface but answers none of
 * these calls. The example host in this document reads each string property of a contact inside a
 * try and skips any that throw, so these properties print nothing there. A direct call from an
 * input line fails, and the host prints the innermost exception before reading the next line.
 */
using System;
using CyviTor;

namespace EWSReplicator
{
    /// <summary>
    /// The rest of IECOMContact: the host reads this contact through GetFieldValue and
    /// GetBinaryFieldValue, so the standard properties and the setters are not implemented.
    /// </summary>
    public partial class EWSContact : IECOMContact
    {
        /// <summary>
        /// Throws for any key or value. A host line naming SetFieldValue with two tokens binds, is
        /// invoked and ends in NotImplementedException, which the example host takes out of the
        /// reflection wrapper and prints as its type and message.
        /// </summary>
        public void SetFieldValue(string bstrKey, string bstrValue)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws whatever the arguments. When the example host binds this call, the object
        /// parameter takes any token as an unconverted string. The call therefore always gets past
        /// binding and fails here.
        /// </summary>
        public void SetBinaryFieldValue(string bstrKey, object varValue)
        {
            throw new NotImplementedException();
        }

        #region Standard Fields
        /// <summary>
        /// Each property keeps both accessors because IECOMContact declares get and set for all of
        /// them. Removing either accessor breaks the interface implementation at compile time. Both
        /// accessors throw, so no value can be read or stored through any of these properties.
        /// </summary>
        public string DatabaseName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string EntryIDDB { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string EntryIDStore { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string EntryID { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        /// <summary>
        /// The name and organisation fields throw like the rest. For this class, the example host's
        /// contact listing shows none of them, so whatever it does show comes from the keyed reads
        /// and the jpegPhoto lookup.
        /// </summary>
        public string DisplayName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string FirstName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string LastName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string JobTitle { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Company { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Department { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string OfficeRoomNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string CustomerID { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        /// <summary>
        /// The business, private and other addresses each split into street, postal code, city,
        /// state and country. All of them throw, so a caller cannot get any part of an address
        /// through these properties.
        /// </summary>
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
        /// <summary>
        /// The e-mail, SIP and web page properties throw on read as well as on write. In the host's
        /// listing they are left out silently, rather than shown as empty.
        /// </summary>
        public string EMail { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string EMail2 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string EMail3 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string SIPAddress { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string WebPageURL { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        /// <summary>
        /// The telephone and fax numbers follow the same rule: getting or setting any of them
        /// raises NotImplementedException.
        /// </summary>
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
        /// <summary>
        /// Body, DirectWebLink and CtiServerUserName close the list. Like every member of this
        /// region, they throw on get and on set, so an instance never reports a value through a
        /// standard property.
        /// </summary>
        public string Body { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string DirectWebLink { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string CtiServerUserName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        #endregion
    }
}
