/*
 * Names the parts of a postal address, numbered 0 to 4 in declared order.
 */
namespace EWSReplicator;

internal enum eAddrressPart
{
    eStreet,
    eCity,
    eState,
    eCountryOrRegion,
    ePostalCode
}
