/*
 * Wraps one directory search result (a Json.NET token) as a read-only contact. The constructor
 * keeps the entry's EntryId and its first EntryAdds element, and every getter reads from that
 * element when it is called. GetValue is the single lookup for plain fields and turns a missing
 * key into an empty string, so the name, address and service helpers can test Length instead of
 * checking for null. Service getters pick the n-th Services item with a given TypeGrpCode and
 * convert phone-type values to international form through GetNumberFormatted. Fields the data has
 * no source for return empty strings, and every setter and field-access method throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyviTor;
using Newtonsoft.Json.Linq;

namespace ESwissCom
{
    internal class EContact : IECOMContact
    {
        private JToken jContact;
        private string entryID;
        /// <summary>
        /// Type group codes whose values are phone numbers; only these go through
        /// GetNumberFormatted, so EMAIL and URL values come back exactly as stored.
        /// </summary>
        private readonly List<string> TYPECODES = new List<string> { "TEL", "FAX", "NATEL", "TELFAX", "VOIP", "COMBOX", "PAGER" };

        public EContact(JToken jEntry)
        {
            entryID = jEntry["EntryId"].ToString();
            // Only the first element of EntryAdds is kept; the getters never read any later
            // elements of the entry.
            jContact = jEntry["EntryAdds"][0];
        }

        /// <summary>
        /// A missing key yields an empty string rather than null, which lets callers concatenate
        /// and test Length without null checks.
        /// </summary>
        private string GetValue(string sKey)
        {
            var jValue = jContact[sKey];
            if (jValue != null)
                return jValue.ToString();
            else
                return string.Empty;
        }

        /// <summary>
        /// Appends each non-empty part after a space in a fixed order: street, suffix, house
        /// number, house description, apartment, floor, PO box. Street itself is added without a
        /// check, so an empty Street leaves a leading space that the final TrimStart removes; for
        /// example, an empty Street with HouseNo 12 gives " 12" and then "12".
        /// </summary>
        private string GetAddressStreet()
        {
            var sStreet = GetValue("Street");
            var sStreetSuffix = GetValue("StreetSuffix");
            if (sStreetSuffix.Length > 0) sStreet += " " + sStreetSuffix;

            var sHouseNo = GetValue("HouseNo");
            if (sHouseNo.Length > 0) sStreet += " " + sHouseNo;

            var sHouseDesc = GetValue("HouseDesc");
            if (sHouseDesc.Length > 0) sStreet += " " + sHouseDesc;

            var sApartment = GetValue("Apartment");
            if (sApartment.Length > 0) sStreet += " " + sApartment;

            var sFloor = GetValue("Floor");
            if (sFloor.Length > 0) sStreet += " " + sFloor;

            var sPoBox = GetValue("PoBox");
            if (sPoBox.Length > 0) sStreet += " " + sPoBox;

            return sStreet.TrimStart(' ');
        }

        private string GetService(string sTypeCode, int idx)
        {
            var sRet = string.Empty;
            // JSONPath filter over the Services array that matches TypeGrpCode exactly; matches
            // keep document order, so idx 1 is the second service of that type.
            var arrTyps = jContact.SelectTokens("Services[?(@.TypeGrpCode=='" + sTypeCode + "')]");
            if (arrTyps != null)
            {
                var arrValues = arrTyps.Select(x => x["Value"]).ToArray();
                // An index past the number of matches falls through to the empty string, so
                // properties for absent numbers stay blank.
                if (idx < arrValues.Length)
                {
                    if (TYPECODES.Contains(sTypeCode))
                        return GetNumberFormatted(arrValues[idx].ToString());
                    else
                        sRet = arrValues[idx].ToString();
                }
            }
            return sRet;
        }

        /// <summary>
        /// Strips spaces, then turns a national number with one leading zero into +41 form and a 00
        /// international prefix into a plus sign. For example, "044 123 45 67" becomes "0441234567"
        /// and then "+41441234567"; "0049 30 1234" skips the first rule because its second digit is
        /// zero and becomes "+49301234". Strings of two characters or fewer are returned with only
        /// the spaces removed.
        /// </summary>
        private string GetNumberFormatted(string sNumber)
        {
            sNumber = sNumber.Replace(" ", "");

            if (sNumber.Length > 2)
            {
                if ((sNumber[0] == '0') && (sNumber[1] != '0'))
                    sNumber = "+41" + sNumber.Substring(1);

                // Runs after the +41 rule; a number rewritten there starts with "+4", so this
                // check cannot also apply to it.
                if ((sNumber.Substring(0, 2) == "00"))
                {
                    sNumber = sNumber.Remove(0, 2);
                    sNumber = sNumber.Insert(0, "+");
                }
            }

           
            return sNumber;
        }

        /// <summary>
        /// Fixed identifiers for the source database and store; EntryID is the only identifier
        /// taken from the data.
        /// </summary>
        public string DatabaseName { get => "Swisscom directories Data"; set => throw new System.Exception("not implemented"); }
        public string EntryIDDB { get => "DB16"; set => throw new System.Exception("not implemented"); }
        public string EntryIDStore { get => "00000007"; set => throw new System.Exception("not implemented"); }
        public string EntryID { get => entryID; set => throw new System.Exception("not implemented"); }
        public string DisplayName { get => string.Empty; set => throw new System.Exception("not implemented"); }

        public string FirstName 
        { 
            get
            {
                var sFirst = GetValue("Firstname");
                var sSuffix = GetValue("FirstnameSuffix");
                // A separating space is added only when both parts are non-empty: "Anna" and
                // "Maria" give "Anna Maria", while an empty first part gives just "Maria".
                // LastName and JobTitle follow the same rule.
                return sFirst + (sFirst.Length > 0 && sSuffix.Length > 0 ? " " : "") + sSuffix;
            }
            set => throw new System.Exception("not implemented"); 
        }
        public string LastName 
        { 
            get 
            {
                var sLast = GetValue("Lastname");
                var sSuffix = GetValue("LastnameSuffix");
                return sLast + (sLast.Length > 0 && sSuffix.Length > 0 ? " " : "") + sSuffix;
            } 
            set => throw new System.Exception("not implemented"); 
        }
        public string JobTitle
        {
            get
            {
                var sProf = GetValue("Profession");
                var sSuffix = GetValue("ProfessionSuffix");
                return sProf + (sProf.Length > 0 && sSuffix.Length > 0 ? " " : "") + sSuffix;
            }
            set => throw new System.Exception("not implemented");
        }
        
        public string Company { get => string.Empty; set => throw new System.Exception("not implemented"); }
        public string Department { get => string.Empty; set => throw new System.Exception("not implemented"); }
        public string OfficeRoomNumber { get => string.Empty; set => throw new System.Exception("not implemented"); }
        public string CustomerID { get => string.Empty; set => throw new System.Exception("not implemented"); }
        /// <summary>
        /// Only the business address is filled, from the entry's Street, Zip, Location and Country
        /// keys; the private and other addresses stay empty.
        /// </summary>
        public string BusinessAddressStreet { get => GetAddressStreet(); set => throw new System.Exception("not implemented"); }
        public string BusinessAddressPostalCode { get => GetValue("Zip"); set => throw new System.Exception("not implemented"); }
        public string BusinessAddressCity { get => GetValue("Location"); set => throw new System.Exception("not implemented"); }
        public string BusinessAddressState { get => string.Empty; set => throw new System.Exception("not implemented"); }
        public string BusinessAddressCountry { get => GetValue("Country"); set => throw new System.Exception("not implemented"); }
        public string PrivateAddressStreet { get => string.Empty; set => throw new System.Exception("not implemented"); }
        public string PrivateAddressPostalCode { get => string.Empty; set => throw new System.Exception("not implemented"); }
        public string PrivateAddressCity { get => string.Empty; set => throw new System.Exception("not implemented"); }
        public string PrivateAddressState { get => string.Empty; set => throw new System.Exception("not implemented"); }
        public string PrivateAddressCountry { get => string.Empty; set => throw new System.Exception("not implemented"); }
        public string OtherAddressStreet { get => string.Empty; set => throw new System.Exception("not implemented"); }
        public string OtherAddressPostalCode { get => string.Empty; set => throw new System.Exception("not implemented"); }
        public string OtherAddressCity { get => string.Empty; set => throw new System.Exception("not implemented"); }
        public string OtherAddressState { get => string.Empty; set => throw new System.Exception("not implemented"); }
        public string OtherAddressCountry { get => string.Empty; set => throw new System.Exception("not implemented"); }
        public string EMail { get => GetService("EMAIL", 0); set => throw new System.Exception("not implemented"); }
        public string EMail2 { get => GetService("EMAIL", 1); set => throw new System.Exception("not implemented"); }
        public string EMail3 { get => GetService("EMAIL", 2); set => throw new System.Exception("not implemented"); }
        public string SIPAddress { get => string.Empty; set => throw new System.Exception("not implemented"); }
        public string WebPageURL { get => GetService("URL", 0); set => throw new System.Exception("not implemented"); }
        /// <summary>
        /// TEL numbers are spread by position over twelve properties, index 0 through 11; a
        /// thirteenth or later TEL service is not exposed by any property.
        /// </summary>
        public string PhoneBusiness { get => GetService("TEL", 0); set => throw new System.Exception("not implemented"); }
        public string PhoneBusiness2 { get => GetService("TEL", 1); set => throw new System.Exception("not implemented"); }
        public string AssistantTelephoneNumber { get => GetService("TEL", 2); set => throw new System.Exception("not implemented"); }
        public string CompanyMainTelephoneNumber { get => GetService("TEL", 3); set => throw new System.Exception("not implemented"); }
        public string PhoneHome { get => GetService("TEL", 4); set => throw new System.Exception("not implemented"); }
        public string PhoneHome2 { get => GetService("TEL", 5); set => throw new System.Exception("not implemented"); }

        public string PrimaryTelephoneNumber { get => GetService("TEL", 6); set => throw new System.Exception("not implemented"); }
        public string CarTelephoneNumber { get => GetService("TEL", 7); set => throw new System.Exception("not implemented"); }
        public string RadioTelephoneNumber { get => GetService("TEL", 8); set => throw new System.Exception("not implemented"); }
        public string OtherTelephoneNumber { get => GetService("TEL", 9); set => throw new System.Exception("not implemented"); }
        public string CallbackTelephoneNumber { get => GetService("TEL", 10); set => throw new System.Exception("not implemented"); }
        public string ISDNTelephoneNumber { get => GetService("TEL", 11); set => throw new System.Exception("not implemented"); }

        public string PhoneMobile { get => GetService("NATEL", 0); set => throw new System.Exception("not implemented"); }

        public string PagerTelephoneNumber { get => GetService("PAGER", 0); set => throw new System.Exception("not implemented"); }
        public string TTYTTDTelephoneNumber { get => GetService("COMBOX", 0); set => throw new System.Exception("not implemented"); }
        public string FaxBusiness
        {
            get
            {
                var sFax = GetService("FAX", 0);
                // Falls back to the TELFAX service at the same position when there is no FAX
                // service there; FaxHome does the same with the second of each.
                if (sFax.Length == 0)
                    sFax = GetService("TELFAX", 0);
                return sFax;
            }
            set => throw new System.Exception("not implemented"); 
        }
        public string FaxHome 
        { 
            get 
            {
                var sFax = GetService("FAX", 1);
                if (sFax.Length == 0)
                    sFax = GetService("TELFAX", 1);
                return sFax;
            }
            set => throw new System.Exception("not implemented"); 
        }

        public string Body { get => string.Empty; set => throw new System.Exception("not implemented"); }
        public string DirectWebLink { get => string.Empty; set => throw new System.Exception("not implemented"); }
        public string CtiServerUserName { get => string.Empty; set => throw new System.Exception("not implemented"); }

        /// <summary>
        /// Field access by key is not supported, so callers must use the typed properties.
        /// </summary>
        public string GetFieldValue(string bstrKey)
        {
            throw new System.Exception("not implemented");
        }

        public void SetFieldValue(string bstrKey, string bstrValue)
        {
            throw new System.Exception("not implemented");
        }

        public object GetBinaryFieldValue(string bstrKey)
        {
            throw new System.Exception("not implemented");
        }

        public void SetBinaryFieldValue(string bstrKey, object varValue)
        {
            throw new System.Exception("not implemented");
        }
    }
}
