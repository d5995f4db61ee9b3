/*
 * Exposes the contact reader to COM hosts: a host opens the source with an access XML and a config
 * XML, walks contacts with GetContactFirst and GetContactNext, then closes it. Each exception is
 * caught, logged and kept as text for GetLastError, and the call returns eFAILED. Calling
 * GetContactFirst or GetContactNext before opening or after closing likewise ends in eFAILED,
 * since _contacts is null. The progress callback is static, so the most recently registered one
 * receives reports from EAranesContacts.
 */
using CyviTor;
using NLog;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;

namespace EAranesReplicator
{
	[ComVisible(true)]
	[Guid("BA9700F9-3BF6-42FA-923E-AAAE942F8576")]
	[ProgId("EAranesImport.EContactSrv")]
	public class EAranesContactSrv : IContactSrv, IAranesConfig
	{
		public static Logger m_Log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Static and shared, so the Contains check keeps a second instance from adding console
		/// output twice.
		/// </summary>
		static readonly TraceListener _consoleListener = new TextWriterTraceListener(Console.Out);
		public EAranesContactSrv()
		{
			_sLastError = "";
			if (Trace.Listeners.Contains(_consoleListener))
				return;
			Trace.Listeners.Add(_consoleListener);
			Trace.AutoFlush = true;
			Trace.Indent();
		}
		#region IContactSrv
		/// <summary>
		/// bstrElementName is passed on as the access XML and bstrFilterExpression as the config
		/// XML. The EAranesContacts constructor already contacts the server, so a bad login fails
		/// here.
		/// </summary>
		public E_RESULT_CODES OpenSourceDatabase(string bstrElementName, string bstrFilterExpression)
		{
			try
			{
				m_Log.Trace("");
				EAranesConfig.SetAccess(bstrElementName, bstrFilterExpression);
				_contacts = new EAranesContacts();
				return E_RESULT_CODES.eOK;
			}
			catch (Exception ex)
			{
				TraceLastException(ex);
			}
			return E_RESULT_CODES.eFAILED;
		}

		public E_RESULT_CODES CloseSourceDatabase()
		{
			m_Log.Trace("");
			_contacts = null;
			return E_RESULT_CODES.eOK;
		}

		public E_RESULT_CODES GetContactFirst(out IECOMContact ppContact)
		{
			m_Log.Trace("");
			try
			{
				return _contacts.GetContactFirst(out ppContact);
			}
			catch (Exception ex)
			{
				TraceLastException(ex);
			}
			ppContact = null;
			return E_RESULT_CODES.eFAILED;
		}

		public E_RESULT_CODES GetContactNext(out IECOMContact ppContact)
		{
			m_Log.Trace("");
			try
			{
				return _contacts.GetContactNext(out ppContact);
			}
			catch (Exception ex)
			{
				TraceLastException(ex);
			}
			ppContact = null;
			return E_RESULT_CODES.eFAILED;
		}

		public E_RESULT_CODES GetContactAt(int nIndex, out IECOMContact ppContact)
		{
			throw new NotImplementedException();
		}

		public void GetLastError(out string strError)
		{
			m_Log.Trace("");
			strError = _sLastError;
		}

		/// <summary>
		/// An object that does not implement IProgressCallback leaves this null, and SendProgress
		/// then does nothing.
		/// </summary>
		static IProgressCallback _pCallBack = null;
		public void RegisterProgressCallback(object pCallBack)
		{
			m_Log.Trace("");
			_pCallBack = pCallBack as IProgressCallback;
		}

		public static void SendProgress(int iStep, int iMax, string sMsg)
		{
			if (_pCallBack != null)
				_pCallBack.ProgressInfo(iStep, iMax, sMsg);
		}
		#endregion

		#region IAranesConfig
		public E_RESULT_CODES SetAccess(string sUrl, string sUser, string sPass)
		{
			m_Log.Trace("");
			return EAranesConfig.SetAccess(sUrl, sUser, sPass);
		}

		public E_RESULT_CODES GetFields(int nMinMaxPhones, int nMinMaxFaxes, int nMinMaxEmails, bool bExtendPersons, out string sXmlFields)
		{
			m_Log.Trace("");
			return EAranesConfig.GetFields(nMinMaxPhones, nMinMaxFaxes, nMinMaxEmails, bExtendPersons, out sXmlFields);
		}
		#endregion

		EAranesContacts _contacts;
		string _sLastError;

		/// <summary>
		/// Keeps the outer message plus any inner message after a blank line, e.g. "Login
		/// failed\r\n\r\nUnauthorized".
		/// </summary>
		void TraceLastException(Exception ex)
		{
			m_Log.Error(ex);
			_sLastError = ex.Message;
			if ((ex.InnerException != null) && (ex.InnerException.Message != null))
				_sLastError += "\r\n\r\n" + ex.InnerException.Message;
			Trace.WriteLine(_sLastError);
		}
	}
}
