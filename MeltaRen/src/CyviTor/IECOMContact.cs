/*
 * Defines what a plug-in's contact must offer: string properties that can be read and assigned,
 * plus a keyed string lookup and a keyed object lookup, each with a matching setter. The example
 * host recognises a contact by this interface's full name, CyviTor.IECOMContact, not by type
 * identity. Renaming the namespace or the interface therefore makes the host print such an object
 * as a plain value. For each contact it lists the non-empty string properties, the values of its
 * configured keys and the byte length of a jpegPhoto field.
 */
namespace CyviTor
{
    /// <summary>
    /// A contact as the host reads it: the standard properties, and the fields by key.
    /// Written once here and linked into every part.
    /// </summary>
    public interface IECOMContact
    {
        /// <summary>
        /// Every property is a string. The host's listing includes only string properties, so a
        /// property added with another type would not be printed.
        /// </summary>
        string DatabaseName { get; set; }
        string EntryIDDB { get; set; }
        string EntryIDStore { get; set; }
        string EntryID { get; set; }
        string DisplayName { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string JobTitle { get; set; }
        string Company { get; set; }
        string Department { get; set; }
        string OfficeRoomNumber { get; set; }
        string CustomerID { get; set; }
        string BusinessAddressStreet { get; set; }
        string BusinessAddressPostalCode { get; set; }
        string BusinessAddressCity { get; set; }
        string BusinessAddressState { get; set; }
        string BusinessAddressCountry { get; set; }
        string PrivateAddressStreet { get; set; }
        string PrivateAddressPostalCode { get; set; }
        string PrivateAddressCity { get; set; }
        string PrivateAddressState { get; set; }
        string PrivateAddressCountry { get; set; }
        string OtherAddressStreet { get; set; }
        string OtherAddressPostalCode { get; set; }
        string OtherAddressCity { get; set; }
        string OtherAddressState { get; set; }
        string OtherAddressCountry { get; set; }
        string EMail { get; set; }
        string EMail2 { get; set; }
        string EMail3 { get; set; }
        string SIPAddress { get; set; }
        string WebPageURL { get; set; }
        string PhoneBusiness { get; set; }
        string PhoneBusiness2 { get; set; }
        string CompanyMainTelephoneNumber { get; set; }
        string AssistantTelephoneNumber { get; set; }
        string PhoneHome { get; set; }
        string PhoneHome2 { get; set; }
        string PrimaryTelephoneNumber { get; set; }
        string PhoneMobile { get; set; }
        string CarTelephoneNumber { get; set; }
        string RadioTelephoneNumber { get; set; }
        string PagerTelephoneNumber { get; set; }
        string OtherTelephoneNumber { get; set; }
        string CallbackTelephoneNumber { get; set; }
        string ISDNTelephoneNumber { get; set; }
        string TTYTTDTelephoneNumber { get; set; }
        string FaxBusiness { get; set; }
        string FaxHome { get; set; }
        string Body { get; set; }
        string DirectWebLink { get; set; }
        string CtiServerUserName { get; set; }

        /// <summary>
        /// The example host calls this by reflection for each key from its keys command. It prints
        /// the result, or the inner exception's message if the call throws.
        /// </summary>
        string GetFieldValue(string bstrKey);
        void SetFieldValue(string bstrKey, string bstrValue);
        /// <summary>
        /// Returns object so that a field can carry data other than text. The example host asks
        /// only for jpegPhoto and prints the length when the result is a byte array; it ignores any
        /// other result and any exception.
        /// </summary>
        object GetBinaryFieldValue(string bstrKey);
        void SetBinaryFieldValue(string bstrKey, object varValue);
    }
}
