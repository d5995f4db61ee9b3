/*
 * An ordered list of Exchange versions, newest first, running from Exchange 2013 SP1 down to
 * Exchange 2007 SP1 and filled by the constructor.
 */
using System.Collections.Generic;

using Microsoft.Exchange.WebServices.Data;

namespace EWSReplicator
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ExVersion: List<ExchangeVersion>
	{

		public ExVersion()
		{
			this.Add(ExchangeVersion.Exchange2013_SP1);
			this.Add(ExchangeVersion.Exchange2013);
			this.Add(ExchangeVersion.Exchange2010_SP2);
			this.Add(ExchangeVersion.Exchange2010_SP1);
			this.Add(ExchangeVersion.Exchange2010);
			this.Add(ExchangeVersion.Exchange2007_SP1);
		}
	}
}
