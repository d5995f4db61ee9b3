/*
 * Reads delimited text files into contact objects. WelroRiaContacts is a TextFieldParser
 * configured from WelroRiaSettings. GetFirst optionally reads the header row into a name-to-column
 * map and then returns the first data row; GetNext returns each following row. Each row becomes a
 * WelroRiaContact, a list of field strings that shares the parser's header map and answers
 * GetFieldValue by column name. Rows whose field count differs from the header are logged, then
 * either skipped or rethrown depending on ContinueOnError. Null from either method means the file
 * has no more rows.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CyviTor;
using Microsoft.VisualBasic.FileIO;

namespace MeltaRen
{
    /// <summary>
    /// Holds one row's field values in column order; GetFieldValue reads them by header name.
    /// </summary>
    class WelroRiaContact : List<string>, IECOMContact
    {
        /// <summary>
        /// Shared with every other contact from the same file, so all rows resolve names through
        /// one map.
        /// </summary>
        private readonly Dictionary<string, int> refHeader;

        /// <summary>
        /// The List&lt;string&gt; constructor copies the array into the list.
        /// </summary>
        public WelroRiaContact(ref Dictionary<string, int> mapHeader, string[] arr) : base(arr)
        {
            refHeader = mapHeader;
        }

        public string GetFieldValue(string bstrKey)
        {
            // Unknown column names give an empty string rather than an exception. Example: header
            // Name;Phone maps Name to 0 and Phone to 1, so for the row a;b, Phone returns b and
            // Fax returns empty.
            if (refHeader.ContainsKey(bstrKey))
            {
                int fmtIndex = refHeader[bstrKey];
                return this[fmtIndex];
            }
            else return string.Empty;
        }

        #region IECOMContact interface members

        public string DatabaseName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string EntryIDDB { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string EntryIDStore { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string EntryID { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string DisplayName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string FirstName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string LastName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string JobTitle { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Company { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Department { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string OfficeRoomNumber { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string CustomerID { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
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
        public string EMail { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string EMail2 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string EMail3 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string SIPAddress { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string WebPageURL { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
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
        public string Body { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string DirectWebLink { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string CtiServerUserName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public void SetFieldValue(string bstrKey, string bstrValue)
        {
            throw new NotImplementedException();
        }

        public object GetBinaryFieldValue(string bstrKey)
        {
            throw new NotImplementedException();
        }

        public void SetBinaryFieldValue(string bstrKey, object varValue)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// One instance per file. The base constructor opens the file with the given encoding, and
    /// Close and Dispose release it.
    /// </summary>
    class WelroRiaContacts : TextFieldParser
    {

        private Dictionary<string, int> _mapHeader;

        public WelroRiaContacts(string pthInput, Encoding enc) : base(pthInput, enc)
        {
            // Parser options come from the settings singleton, so Init must have run before any
            // file is opened.
            TrimWhiteSpace = WelroRiaSettings.Instance.TrimWhiteSpace;
            // The parser skips lines that start with a comment token.
            CommentTokens = WelroRiaSettings.Instance.CommentTokens.ToArray();
            SetDelimiters(WelroRiaSettings.Instance.Delimiters.ToArray());
            HasFieldsEnclosedInQuotes = WelroRiaSettings.Instance.HasFieldsEnclosedInQuotes;

            // Filled only by ReadHeader, and stays empty when SkipHeader is false.
            _mapHeader = new Dictionary<string, int>();

        }


        public IECOMContact GetFirst()
        {
            // The header row is consumed only when SkipHeader is set; otherwise the first line is
            // read as data.
            if (WelroRiaSettings.Instance.SkipHeader) ReadHeader(_mapHeader);
            // EndOfData right after the header means an empty or header-only file. It is reported
            // as null so the server moves on to the next file.
            if (EndOfData) return null;
            else return GetNext();
        }

        public IECOMContact GetNext()
        {
            // assume /order of 'fields' matches header, vs accessing each (header could have spaces)
            while (true)
            {
                try
                {
                    // ReadFields returns null at end of data, and the parser does not return blank
                    // lines as rows.
                    string[] fields = ReadFields();
                    if (fields != null && fields.Length != 0)
                    {
                        // The column count must match the header exactly. Example: with a
                        // two-column header, a row with one or three fields is malformed.
                        if (fields.Length != _mapHeader.Count) throw new MalformedLineException("Not enough fields in line", LineNumber);
                        // Passes the shared map, so each contact refers to the same dictionary
                        // object.
                        return new WelroRiaContact(ref _mapHeader,fields);
                    }
                }
                catch (MalformedLineException malE)
                {
                    // Logged without changing WelroRiaLog.LastError.
                    WelroRiaLog.MalformattedLine(malE);
                    // continue reads the next line. With ContinueOnError off, the exception leaves
                    // GetNext, and _GetContactNext turns it into eFAILED.
                    if (WelroRiaSettings.Instance.ContinueOnError) continue;
                    else throw malE;
                }

                // Reached at end of data or for an empty field array; null tells the caller the
                // file is finished.
                return null;
            }
        }

        private void ReadHeader(Dictionary<string, int> mapHeader)
        {
            // Read the header. 
            string[] header = ReadFields();
            // A null header means the file is empty, and the map stays empty.
            if (header == null) return;     // empty file: nothing found
            // Maps each column name to its position, and a repeated name keeps its last position.
            // Example: Phone;Name;Phone gives Phone 2 and Name 1.
            for (int i=0; i<header.Length; i++) mapHeader[header[i]] = i;
        }


    }
}
