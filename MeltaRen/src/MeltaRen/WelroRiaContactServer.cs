/*
 * Exposes a COM contact server that reads contacts from CSV files in a configured folder and hands
 * them out one at a time. OpenSourceDatabase parses the XML settings and takes the ordered file
 * list. GetContactFirst opens the first file, and GetContactNext walks its rows, moving on to the
 * next file when one runs out. Every public call records its result in _History, and
 * CloseSourceDatabase uses that record to decide whether the init file is renamed as done.
 * Exceptions are caught, logged through WelroRiaLog and turned into eFAILED, and GetLastError
 * returns the last logged message.
 */
using CyviTor;
using Microsoft.VisualBasic.FileIO;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace MeltaRen
{
    /// <summary>
    /// Implements jallavik IContactSrv: DataView and Directory Client 3.0
    /// </summary>
    [ComVisible(true)]
    [Guid("136E18B1-34A1-4955-9AF7-E78527863FC5")]
    [ProgId("Jallavik.Directory.WelroRiaServer")]
    public class WelroRiaContactServer : IContactSrv, WelroRiaContactConfig
    {
        /// <summary>
        /// Records the results of the public calls since the last OpenSourceDatabase, plus every
        /// file opened. The Config variants bypass it, so they never trigger the rename in
        /// CloseSourceDatabase.
        /// </summary>
        private WelroRiaHistory _History = new WelroRiaHistory();
        /// <summary>
        /// Parser for the file currently being read; null before the first file and after the
        /// current file has been finished or closed.
        /// </summary>
        private WelroRiaContacts _csvContacts = null;
        /// <summary>
        /// Same list object as WelroRiaSettings.Instance.FileList, not a copy. Index 0 is the file
        /// being read, and it is removed once it is exhausted.
        /// </summary>
        private FILELIST _fileList;

        /// <summary>
        /// Emulate standard contact server behavior; exceptions are logged in a copy to NLog, but also logged natively
        /// </summary>
        /// <param name="bstrElementName"></param>
        /// <param name="bstrFilterExpression"></param>
        /// <returns></returns>
        public bool OpenSourceDatabaseConfig(string bstrElementName, string bstrFilterExpression)
        {
            return _OpenSourceDatabase(bstrElementName, bstrFilterExpression) == CyviTor.E_RESULT_CODES.eOK;
        }

        public bool CloseSourceDatabaseConfig()
        {
            return _CloseSourceDatabase(false) == CyviTor.E_RESULT_CODES.eOK;
        }

        public E_RESULT_CODES OpenSourceDatabase(string bstrElementName, string bstrFilterExpression)
        {
            E_RESULT_CODES eRetVal = _OpenSourceDatabase(bstrElementName, bstrFilterExpression);
            _History.AddResult(eOperation.eOpen, eRetVal);
            return eRetVal;
        }

        public E_RESULT_CODES CloseSourceDatabase()
        {
            E_RESULT_CODES eRetVal = _CloseSourceDatabase(true);
            _History.AddResult(eOperation.eClose, eRetVal);
            // Renames only when open and close returned eOK and every first/next call returned eOK
            // or eFALSE. The file renamed is the first opened file that matched the init pattern.
            if (_History.GetSucceededOverall()) _MoveFileDone(_History.GetInitFile());
            return eRetVal;
        }

        public E_RESULT_CODES GetContactFirst(out IECOMContact ppContact)
        {
            E_RESULT_CODES eRetVal = _GetContactFirst(out ppContact);
            _History.AddResult(eOperation.eFirst, eRetVal);
            return eRetVal;

        }

        public E_RESULT_CODES GetContactNext(out IECOMContact ppContact)
        {
            E_RESULT_CODES eRetVal = _GetContactNext(out ppContact);
            _History.AddResult(eOperation.eNext, eRetVal);
            return eRetVal;
        }

        public E_RESULT_CODES GetContactAt(int nIndex, out IECOMContact ppContact)
        {
            throw new NotImplementedException();
        }

        public void GetLastError(out string strError)
        {
            // LastError is set by caught exceptions and missing paths, not by malformed lines;
            // null is returned as an empty string.
            if (WelroRiaLog.LastError == null) strError = string.Empty;
            else strError = WelroRiaLog.LastError;
        }

        public void RegisterProgressCallback([In] [MarshalAs(UnmanagedType.IUnknown)] object pCallBack)
        {
            // no tracking
        }

        public bool GetDefaultMapping(int idxFieldMeta, out string nameFieldVWC)
        {
            throw new NotImplementedException();
        }

        public bool GetDefaultMapping(string nameFieldMeta, out string nameFieldVWC)
        {
            throw new NotImplementedException();
        }

        private E_RESULT_CODES _OpenSourceDatabase(string bstrElementName, string bstrFilterExpression)
        {
            try
            {
                // Init throws on malformed XML or a missing required element; the catch below
                // turns that into eFAILED.
                if (!WelroRiaSettings.Instance.Init(bstrElementName)) return E_RESULT_CODES.eFAILED;   // parse

                // An existing folder with no matching files gives eFALSE, which
                // GetSucceededOverall counts as failure, so nothing is renamed at close.
                if (WelroRiaSettings.Instance.FileList.Count == 0) return E_RESULT_CODES.eFALSE;         // NO ERROR but nothing to do

                _fileList = WelroRiaSettings.Instance.FileList;

                return E_RESULT_CODES.eOK;
            }
            catch (Exception e) { WelroRiaLog.Trace(e); }
            return E_RESULT_CODES.eFAILED;
        }

        private E_RESULT_CODES _GetContactFirst(out IECOMContact ppContact)
        {
            try
            {

                // If open never succeeded, _fileList is still null and this throws, ending in
                // eFAILED through the catch.
                if (_fileList.Count > 0)
                {
                    _History.FileUsed(_fileList[0]);
                    _csvContacts = new WelroRiaContacts(_fileList[0].Item1, WelroRiaSettings.Instance.Encoding);
                    if (_csvContacts != null)
                    {
                        ppContact = _csvContacts.GetFirst();
                        if (ppContact != null) return E_RESULT_CODES.eOK;
                        // A file with no data rows, for example header only, falls through to
                        // _GetContactNext, which drops it and opens the next file.
                        return _GetContactNext(out ppContact);     // nothing in this file: go on with the next one
                    }
                }

                ppContact = null;
                return E_RESULT_CODES.eFALSE;   // no error but nothing found
            }
            catch (Exception e) { WelroRiaLog.Trace(e); }
            ppContact = null;
            return E_RESULT_CODES.eFAILED;
        }
        private E_RESULT_CODES _GetContactNext(out IECOMContact ppContact)
        {
            try
            {

                if (_csvContacts != null)
                {
                    ppContact = _csvContacts.GetNext();
                    // No support for CSV non TextFieldType.delimited
                    // No interest for CSV TextFieldType.fixedWidth
                    if (ppContact != null) return E_RESULT_CODES.eOK;
                    else
                    {
                        // Goto next file
                        if (_fileList.Count > 0)
                        {
                            // The current file is still at index 0 here, so the count check holds
                            // while a file is loaded. Example: with list [init, delta], when init
                            // runs dry it is closed and removed, and GetContactFirst opens delta;
                            // when delta runs dry the list becomes empty and GetContactFirst
                            // returns eFALSE.
                            _csvContacts.Close();
                            _csvContacts = null;
                            _fileList.RemoveAt(0);
                            // Goes through the public method, so each following file also adds an
                            // eFirst entry to the history.
                            return GetContactFirst(out ppContact);
                        }
                        else
                        {
                            _csvContacts.Close();
                        }
                    }
                }

                ppContact = null;
                return E_RESULT_CODES.eFALSE;   // no error but nothing found
            }
            catch (Exception e) { WelroRiaLog.Trace(e); }
            ppContact = null;
            return E_RESULT_CODES.eFAILED;

        }

        private E_RESULT_CODES _CloseSourceDatabase(bool bMoveOnSuccess)
        {
            // Close and Dispose both run, so the file handle is released before the rename that
            // may follow.
            if (_csvContacts != null)
            {
                _csvContacts.Close();
                _csvContacts.Dispose();
            }
            _csvContacts = null;

            return E_RESULT_CODES.eOK;
        }
        private void _MoveFileDone(string fileDone)
        {
            // An empty path means no init-pattern file was opened, so there is nothing to rename.
            if (string.IsNullOrEmpty(fileDone)) return;
            if (!File.Exists(fileDone))
            {
                WelroRiaLog.EMissingPath(fileDone);
                return;
            }

            try
            {
                // The new name appends a hyphen, a 14-digit local timestamp from year to second,
                // and .done; a failing move is only logged.
                File.Move(fileDone, fileDone + "-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".done");
            }
            catch (Exception e) { WelroRiaLog.Trace(e); }
        }
    }
}
