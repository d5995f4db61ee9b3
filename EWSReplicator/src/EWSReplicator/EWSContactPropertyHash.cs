/*
 * Builds the list of contact property definitions to request from Exchange, keeping only those the
 * configured Exchange version supports, and renders their names as an XML attribute list.
 * GetPropertyDefinitions fills a static list on its first call and returns that same list
 * afterwards, so the version that UserDataFromXml reports at that first call decides the contents
 * for the rest of the process. GetAddPropName maps a property's string form through a static
 * Hashtable instance of this class, storing each new name as both key and value.
 * GetPropertyDefinitionsXml combines the two: it walks the cached list and emits one Attribute
 * element per name.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections;
using System.Diagnostics;

namespace EWSReplicator
{
    /// <summary>
    /// Derives from Hashtable only so that _PropertyNameHash can be an instance of it; every member
    /// here is static.
    /// </summary>
    class EWSContactPropertyHash : Hashtable
    {
        /// <summary>
        /// Created lazily by GetAddPropName(string); each entry maps a property string to the same
        /// string.
        /// </summary>
        private static EWSContactPropertyHash _PropertyNameHash;
        /// <summary>
        /// Null until the first GetPropertyDefinitions call; nothing here resets it, so later
        /// version changes do not rebuild the list.
        /// </summary>
        private static EWSContactProprties _PropertyDefinitionList;


        public static EWSContactProprties GetPropertyDefinitions()
        {
            
            // Cached path: every later call returns the same list object, which callers such as
            // EWSContacts enumerate directly.
            if (_PropertyDefinitionList != null)
            {
                return _PropertyDefinitionList;
            }

            // Must exist before the Add calls below, because Add writes straight into this field.
            _PropertyDefinitionList = new EWSContactProprties();

            
            Add(ItemSchema.Id);
            Add(EExtendedProperties.PidTagEntryId);
            Add(EExtendedProperties.PidTagStoreEntryId);
            
            Add(ContactSchema.AssistantName);
            Add(ContactSchema.AssistantPhone);
            Add(ContactSchema.Birthday);
            Add(ItemSchema.Body);
            Add(ContactSchema.DisplayName);
            Add(ContactSchema.BusinessAddressCity);
            Add(ContactSchema.BusinessAddressCountryOrRegion);
            Add(ContactSchema.BusinessAddressPostalCode);
            Add(ContactSchema.BusinessAddressState);
            Add(ContactSchema.BusinessAddressStreet);
            Add(ContactSchema.BusinessFax);
            Add(ContactSchema.BusinessHomePage);
            Add(ContactSchema.BusinessPhone);
            Add(ContactSchema.BusinessPhone2);
            Add(ContactSchema.Callback);
            Add(ContactSchema.CarPhone);
            Add(ContactSchema.Children);
            Add(ContactSchema.Companies);
            Add(ContactSchema.CompanyMainPhone);
            Add(ContactSchema.CompanyName);
            Add(ContactSchema.CompleteName);
            Add(ContactSchema.ContactSource);
            Add(ContactSchema.Department);
            Add(ContactSchema.EmailAddress1);
            Add(ContactSchema.EmailAddress2);
            Add(ContactSchema.EmailAddress3);
            Add(ContactSchema.FileAs);
            Add(ContactSchema.FileAsMapping);
            Add(ContactSchema.Generation);
            Add(ContactSchema.GivenName);
            Add(ContactSchema.HasPicture);

            Add(ContactSchema.HomeAddressCity);
            Add(ContactSchema.HomeAddressCountryOrRegion);
            Add(ContactSchema.HomeAddressPostalCode);
            Add(ContactSchema.HomeAddressState);
            Add(ContactSchema.HomeAddressStreet);
            Add(ContactSchema.HomeFax);
            Add(ContactSchema.HomePhone);
            Add(ContactSchema.HomePhone2);
            Add(ContactSchema.ImAddress1);
            Add(ContactSchema.ImAddress2);
            Add(ContactSchema.ImAddress3);
            Add(ContactSchema.Initials);
            Add(ContactSchema.Isdn);
            Add(ContactSchema.JobTitle);
            Add(ContactSchema.Manager);
            Add(ContactSchema.MiddleName);
            Add(ContactSchema.Mileage);
            Add(ContactSchema.MobilePhone);
            Add(ContactSchema.NickName);
            Add(ContactSchema.OfficeLocation);
            Add(ContactSchema.OtherAddressCity);
            Add(ContactSchema.OtherAddressCountryOrRegion);
            Add(ContactSchema.OtherAddressPostalCode);
            Add(ContactSchema.OtherAddressState);
            Add(ContactSchema.OtherAddressStreet);
            Add(ContactSchema.OtherFax);
            Add(ContactSchema.OtherTelephone);
            Add(ContactSchema.Pager);
            Add(ContactSchema.PostalAddressIndex);
            Add(ContactSchema.PrimaryPhone);
            Add(ContactSchema.Profession);
            Add(ContactSchema.RadioPhone);
            Add(ContactSchema.SpouseName);
            Add(ContactSchema.Surname);
            Add(ContactSchema.Telex);
            Add(ContactSchema.TtyTddPhone);
            Add(ContactSchema.WeddingAnniversary);

            // Gates the newer contact fields as a group; Add also checks each definition's own
            // Version, so a field is added only when both checks pass.
            if (ExchangeVersion.Exchange2010_SP2 <= UserDataFromXml.GetExVersion())
            {
                Add(ContactSchema.Alias);
                Add(ContactSchema.DirectoryId);
                Add(ContactSchema.DirectReports);
                Add(ContactSchema.ManagerMailbox);
                Add(ContactSchema.MSExchangeCertificate);
                Add(ContactSchema.Notes);
                Add(ContactSchema.PhoneticFirstName);
                Add(ContactSchema.PhoneticFullName);
                Add(ContactSchema.PhoneticLastName);
                Add(ContactSchema.Photo);
                Add(ContactSchema.UserSMIMECertificate);
            }


            return _PropertyDefinitionList;
        }

        public static string GetPropertyDefinitionsXml()
        {
            
            // The declaration names utf-16, which matches the in-memory encoding of a .NET string.
            string sRes = @"<?xml version=""1.0"" encoding=""utf-16""?>";
            
            sRes += @"<Attributes>";
           
            // Yields one element per definition in list order, e.g. a list holding only
            // DisplayName gives
            // <Attributes><Attribute><Key>DisplayName</Key></Attribute></Attributes> when that is
            // the definition's string form.
            foreach (PropertyDefinitionBase pdb in GetPropertyDefinitions())
            {
                // The static type here is PropertyDefinitionBase, so the ToString-based overload
                // is chosen, not the Name-based one.
                string sKey = GetAddPropName(pdb);

               
                sRes += String.Format("<Attribute><Key>{0}</Key></Attribute>", sKey);
            }

            sRes += @"</Attributes>";
           return sRes;
        }

        /// <summary>
        /// Returns true both when the definition is added and when it is skipped as too new for the
        /// configured version; it returns false only after an exception, tracing the message and
        /// the definition's type name. The callers in this class ignore the result.
        /// </summary>
        private static bool Add(PropertyDefinitionBase pdb)
        {
            try
            {
                if (pdb.Version <= UserDataFromXml.GetExVersion())
                {
                    _PropertyDefinitionList.Add(pdb);
                }
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }
            Trace.WriteLine(pdb.GetType().ToString());
            return false;
        }

        /// <summary>
        /// Keys by ToString(); a caller whose argument is statically a PropertyDefinition gets the
        /// more specific overload below, which keys by Name instead.
        /// </summary>
        public static string GetAddPropName(PropertyDefinitionBase pdb)
        {
            return GetAddPropName(pdb.ToString());
        
        }
        
        static private string GetAddPropName(string sPropertyString)
        {
            // Lazily creates the shared map on first use.
            if (_PropertyNameHash == null)
            {
                _PropertyNameHash = new EWSContactPropertyHash();
            }

            // Because the stored value always equals its key, the returned text always equals the
            // input; the first lookup only records the name.
            if (_PropertyNameHash.ContainsKey(sPropertyString))
            {
                return _PropertyNameHash[sPropertyString].ToString();
            }
            _PropertyNameHash[sPropertyString] = sPropertyString;
            return sPropertyString;

        }


        /// <summary>
        /// Preferred by overload resolution for PropertyDefinition arguments, so those are keyed by
        /// Name rather than by ToString().
        /// </summary>
        public static string GetAddPropName(PropertyDefinition pd)
        {
            return GetAddPropName(pd.Name);
        
        }



    }
}
