/*
 * Holds the search criteria passed as IDatabaseFindOptions to ESwissCom.SearchContact and
 * SearchNumber, exposed to COM under a fixed GUID and ProgID. Each property stores and returns its
 * backing field with no validation; strings start as null and CountryCode as zero. The search
 * methods read these values and write the asterisk-trimmed ones back into the same object, so
 * after a search the caller sees the trimmed criteria.
 */
using CyviTor;
using System.Runtime.InteropServices;

namespace ESwissCom
{
    [Guid("2140E256-C1E1-42E9-AE9E-72BD3CB0131C")]
    [ProgId("ESwissCom.EFindOptions")]
    public class EFindOptions : IDatabaseFindOptions
    {
        private string sFirstName;
        private string sLastName;
        private string sStreetAddress;
        private string sAreaCode;
        private string sLocation;
        /// <summary>
        /// Asterisks at either end are stripped before use; a non-empty value makes SearchContact
        /// run a number lookup instead of the name and address search.
        /// </summary>
        private string sPhoneNo;
        private string sEMail;
        private string sUrl;
        private int iCountryCode;

        public string FirstName
        {
            get
            {
                return sFirstName;
            }

            set
            {
                sFirstName = value;
            }
        }

        public string LastName
        {
            get
            {
                return sLastName;
            }

            set
            {
                sLastName = value;
            }
        }

        public string StreetAddress
        {
            get
            {
                return sStreetAddress;
            }

            set
            {
                sStreetAddress = value;
            }
        }

        public string AreaCode
        {
            get
            {
                return sAreaCode;
            }

            set
            {
                sAreaCode = value;
            }
        }

        public string Location
        {
            get
            {
                return sLocation;
            }

            set
            {
                sLocation = value;
            }
        }

        public string PhoneNo
        {
            get
            {
                return sPhoneNo;
            }

            set
            {
                sPhoneNo = value;
            }
        }

        public string EMail
        {
            get
            {
                return sEMail;
            }

            set
            {
                sEMail = value;
            }
        }

        public int CountryCode
        {
            get
            {
                return iCountryCode;
            }

            set
            {
                iCountryCode = value;
            }
        }

        public string Url
        {
            get
            {
                return sUrl;
            }

            set
            {
                sUrl = value;
            }
        }
    }
}
