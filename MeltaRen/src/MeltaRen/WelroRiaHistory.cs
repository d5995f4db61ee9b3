/*
 * Keeps the outcome of one open-to-close session, so the server can decide afterwards whether the
 * import succeeded and which init file was read.
 */
using System;
using System.Collections.Generic;
using CyviTor;

namespace MeltaRen
{
    class WelroRiaHistory
    {
        private readonly FILELIST UsedFiles = new FILELIST();
        private readonly List<Tuple<eOperation, E_RESULT_CODES>> OperationResults = new List<Tuple<eOperation, E_RESULT_CODES>>();

        public void AddResult(eOperation eOp, CyviTor.E_RESULT_CODES eCode)
        {
            // An open starts a new record. Each distinct operation/result pair is stored once, so
            // repeated eNext/eOK calls add a single entry.
            if (eOp == eOperation.eOpen) OperationResults.Clear();  // new history
            if (OperationResults.Find(x => x.Item1 == eOp && x.Item2 == eCode) == null)
            {
                OperationResults.Add(Tuple.Create(eOp, eCode));
            }
        }

        /// <summary>
        /// Files are recorded in the order they were opened.
        /// </summary>
        public void FileUsed(Tuple<string,bool> finishedFile) { UsedFiles.Add(finishedFile); }

        public string GetInitFile()
        {
            foreach  (Tuple<string,bool> entry in UsedFiles)
            {
                // Returns the first opened file flagged as init-pattern, or an empty string if
                // there is none.
                if (entry.Item2) return entry.Item1;
            }

            return string.Empty;

        }

        public bool GetSucceededOverall()
        {
            // start at eOpen, end at eClose
            // eSkip cannot happen
            // eFirst and eNext can have multiple entries or combinations of eOK and eFalse
            foreach (Tuple<eOperation,E_RESULT_CODES> entry in OperationResults)
            {
                switch(entry.Item1)
                {
                    case eOperation.eOpen:
                    case eOperation.eClose:
                        // Example: Open eOK, First eOK, Next eOK, Next eFALSE and Close eOK give
                        // true; an Open with eFALSE gives false.
                        if (entry.Item2 != E_RESULT_CODES.eOK)  return false;
                        break;
                    case eOperation.eFirst:
                    case eOperation.eNext:
                        if (entry.Item2 != E_RESULT_CODES.eOK && entry.Item2 != E_RESULT_CODES.eFALSE)  return false;
                        break;
                    default:
                        return false;
                }
            }

            return true;
       }

    }
}
