using System.Runtime.InteropServices;

namespace CyviTor
{
	/// <summary>
	/// Progress callback handed in by the host through IContactSrv.RegisterProgressCallback.
	/// </summary>
	[ComVisible(true)]
	public interface IProgressCallback
	{
		void ProgressInfo(int iStep, int iMax, string sMsg);
	}
}
