using CyviTor;
using System.Runtime.InteropServices;

namespace EAranesReplicator
{
	/// <summary>
	/// Configuration interface of the host's settings page.
	/// </summary>
	[ComVisible(true)]
	public interface IAranesConfig
	{
		E_RESULT_CODES SetAccess(string sUrl, string sUser, string sPass);

		E_RESULT_CODES GetFields(int nMinMaxPhones, int nMinMaxFaxes, int nMinMaxEmails, bool bExtendPersons, out string sXmlFields);
	}
}
