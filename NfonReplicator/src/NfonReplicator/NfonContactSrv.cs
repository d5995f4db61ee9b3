/*
 * Exposes the NFON contact reader to COM as an IContactSrv. OpenSourceDatabase must run first: it
 * parses the element-name string as the JSON configuration, creates the NfonContacts pager and
 * makes a test request for the customer. GetContactFirst and GetContactNext then delegate to that
 * pager, and CloseSourceDatabase drops it. Open catches exceptions and turns them into eFALSE,
 * with the message available through GetLastError. The enumeration methods do not catch, so
 * request errors there propagate to the caller.
 */
using CyviTor;
using System;
using System.Runtime.InteropServices;

namespace NfonReplicator
{
    [ComVisible(true)]
    [Guid("F4CFBBE9-17C7-44DB-93F6-12372CD30179")]
    [ProgId("NfonReplicator.NfonContactSrv")]
    public class NfonContactSrv : IContactSrv
    {
        NfonContacts _contacts = null;

        /// <summary>
        /// bstrFilterExpression is ignored; the configuration arrives as JSON in bstrElementName.
        /// </summary>
        public E_RESULT_CODES OpenSourceDatabase(string bstrElementName, string bstrFilterExpression)
        {
            try
            {
                var cfg = NfonConfig.ParseConfig(bstrElementName);

                // ParseConfig throws rather than returning null, so invalid configuration is
                // reported through the catch below.
                if (cfg == null)
                {
                    NfonReplicatorLog.Error("Failed to parse config.");
                    return E_RESULT_CODES.eFALSE;
                }
                _contacts = new NfonContacts(cfg);

                string sUrl = $"/api/customers/{cfg.KNumber}";
                // A test call to the customer endpoint; an HTTP or network failure throws and ends
                // in eFALSE with its message stored.
                var sStatus = _contacts.SendRequest(cfg, sUrl);
                if (sStatus != null)
                    return E_RESULT_CODES.eOK;
            }
            catch (Exception e)
            {
                NfonReplicatorLog.Trace(e);
            }

            return E_RESULT_CODES.eFALSE;
        }

        /// <summary>
        /// Calling this before a successful open fails on the null pager instead of returning an
        /// error code.
        /// </summary>
        public E_RESULT_CODES GetContactFirst(out IECOMContact ppContact)
        {
            ppContact = _contacts.GetFirst();

            if (ppContact == null)
            {
                return E_RESULT_CODES.eFALSE;
            }
            return E_RESULT_CODES.eOK;
        }

        public E_RESULT_CODES GetContactNext(out IECOMContact ppContact)
        {
            ppContact = _contacts.GetNext();

            if (ppContact == null)
            {
                return E_RESULT_CODES.eFALSE;
            }
            return E_RESULT_CODES.eOK;
        }
        /// <summary>
        /// LogManager.Shutdown flushes and closes the NLog targets for the whole process, not just
        /// for this source.
        /// </summary>
        public E_RESULT_CODES CloseSourceDatabase()
        {
            _contacts = null;
            NLog.LogManager.Shutdown();
            return E_RESULT_CODES.eOK;
        }

        public void GetLastError(out string strError)
        {
            strError = NfonReplicatorLog.LastError;
        }

        /// <summary>
        /// The callback is accepted and ignored; no progress is reported.
        /// </summary>
        public void RegisterProgressCallback(object pCallBack)
        {
        }

        public E_RESULT_CODES GetContactAt(int nIndex, out IECOMContact ppContact)
        {
            throw new NotSupportedException();
        }
    }
}
