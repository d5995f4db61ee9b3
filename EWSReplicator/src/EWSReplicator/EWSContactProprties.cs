/*
 * A named list of EWS property definitions that is passed around as the set of contact fields to
 * load.
 */
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;


namespace EWSReplicator
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class EWSContactProprties : List<PropertyDefinitionBase>
    {
      

    }
}
