/*
 * Defines shared EWS extended property definitions, each built from a MAPI property tag and a
 * value type, so callers can add them to property sets when loading items or folders.
 */
using Microsoft.Exchange.WebServices.Data;

namespace EWSReplicator
{
    public static class EExtendedProperties
    {
        /// <summary>
        /// The type passed with each tag is part of the property's identity, so it must match how
        /// the store keeps the property or the definition names a different property.
        /// </summary>
        public static ExtendedPropertyDefinition PidAttrHidden = new ExtendedPropertyDefinition(0x10f4, MapiPropertyType.Boolean);
        public static ExtendedPropertyDefinition PidTagWlinkGroupName = new ExtendedPropertyDefinition(0x6851, MapiPropertyType.String);
        public static ExtendedPropertyDefinition PidTagWlinkEntryId = new ExtendedPropertyDefinition(0x684c, MapiPropertyType.Binary);
        public static ExtendedPropertyDefinition PidTagWlinkStoreEntryId = new ExtendedPropertyDefinition(0x684e, MapiPropertyType.Binary);
        public static ExtendedPropertyDefinition PidTagWlinkType = new ExtendedPropertyDefinition(0x6849, MapiPropertyType.Long);
        public static ExtendedPropertyDefinition PidTagWlinkAddressBookStoreEID = new ExtendedPropertyDefinition(0x6891, MapiPropertyType.Binary);
        /// <summary>
        /// These fields are public and not readonly, so any caller can replace a definition and
        /// every later reader sees the new one.
        /// </summary>
        public static ExtendedPropertyDefinition PidTagEntryId = new ExtendedPropertyDefinition(0x0FFF, MapiPropertyType.Binary);
        public static ExtendedPropertyDefinition PidTagStoreEntryId = new ExtendedPropertyDefinition(0x0FFB, MapiPropertyType.Binary);
        public static ExtendedPropertyDefinition PidTagSearchKey = new ExtendedPropertyDefinition(0x300b, MapiPropertyType.Binary);

    }
}
