/*
 * Holds the importer's configuration as a single shared instance, filled by Init from an XML
 * string. Init reads the encoding, folder, Mandant and two file-name patterns, and builds the
 * ordered list of files to import. It then reads the optional parsing options, applying defaults.
 * The contact server takes FileList from here and the CSV parser takes its options, so Init must
 * succeed before either runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Text.RegularExpressions;

namespace MeltaRen
{
    /// <summary>
    /// Each entry holds a full file path, plus true when it matched the init pattern or false for
    /// the delta pattern.
    /// </summary>
    class FILELIST : List<Tuple<string, bool>> { }

    sealed class WelroRiaSettings
    {
        public static WelroRiaSettings Instance { get; private set; }
        /// <summary>
        /// The static constructor creates the one instance on first use of the class.
        /// </summary>
        static WelroRiaSettings()
        {
            Instance = new WelroRiaSettings();
        }

        private WelroRiaSettings() {
            CommentTokens = new List<string>();
            Delimiters = new List<string>();
        }


        public bool Init(string xmlSettings)
        {
            XElement doc = XElement.Parse(xmlSettings);
            // A missing Encoding, Folder, Mandant or pattern element makes .Value throw, which the
            // caller turns into eFAILED.
            string encoding = doc.XPathSelectElement("//Encoding").Value;
            // The values 1, 2 and 3 choose UTF-7, UTF-8 and UTF-16 little-endian; any other value
            // uses the platform default.
            switch (encoding)
            {
                case "1":
                    Encoding = Encoding.UTF7;
                    break;
                case "2":
                    Encoding = Encoding.UTF8;
                    break;
                case "3":
                    Encoding = Encoding.Unicode;
                    break;
                default:
                    Encoding = Encoding.Default;    //As UTF8, but el.GetPreamble() is empty
                    break;
            }

            Folder = doc.XPathSelectElement("//Folder").Value;
            Mandant = doc.XPathSelectElement("//Mandant").Value;
            FilePatternInit = doc.XPathSelectElement("//FilePatternInit").Value;
            FilePatternDelta = doc.XPathSelectElement("//FilePatternDelta").Value;


            // Parsing
            if (!Directory.Exists(Folder)) return false;
            // The literal {Mandant} in each pattern is replaced by the Mandant value before the
            // patterns are compiled as regular expressions.
            FilePatternInit = FilePatternInit.Replace("{Mandant}", Mandant);
            FilePatternDelta = FilePatternDelta.Replace("{Mandant}", Mandant);
            Regex mInit = new Regex(FilePatternInit);
            Regex mDelta = new Regex(FilePatternDelta);

            // init file must always be there before delta.
            // this nicely obeys lexicographic ordering (case insensitivity could be done with by LINQ OrderByDescending()). INIT ordered by name(desc), DELTA ordered by date(asc)
            FileList = new FILELIST();
            // Files are visited in ordinal name order. Init matches are inserted at the front, so
            // they end up in descending order, and deltas are appended in ascending order.
            // Example: files I1, I2, D1, D2 give [I2, I1, D1, D2]. Matching is unanchored, and a
            // name that matches both patterns is listed twice.
            foreach (string efile in Directory.GetFiles(Folder, "*.*", SearchOption.TopDirectoryOnly).OrderBy(f => f, StringComparer.Ordinal))
            {
                string nameFile = Path.GetFileName(efile);
                if (mInit.IsMatch(Path.GetFileName(nameFile)))
                {
                    FileList.Insert(0, Tuple.Create(efile, true));
                }
                if (mDelta.IsMatch(Path.GetFileName(nameFile)))
                {
                    FileList.Add(Tuple.Create(efile, false));
                }
            }

            bool bSkipHeader = true;
            // SkipHeader is true when the element is missing or is not a valid boolean.
            if (doc.XPathSelectElement("//SkipHeader") != null && !Boolean.TryParse(doc.XPathSelectElement("//SkipHeader").Value, out bSkipHeader)) bSkipHeader = true;
            SkipHeader = bSkipHeader;

            int iContinuteOnError = 1;
            // ContinueOnError defaults to on, and any nonzero integer means on.
            if (doc.XPathSelectElement("//ContinueOnError") != null && !Int32.TryParse(doc.XPathSelectElement("//ContinueOnError").Value, out iContinuteOnError)) iContinuteOnError = 1;
            ContinueOnError = iContinuteOnError != 0;

            if (doc.XPathSelectElement("//CommentToken") != null) CommentTokens.Add(doc.XPathSelectElement("//CommentToken").Value);

            if (doc.XPathSelectElement("//Delimiters") != null) Delimiters.Add(doc.XPathSelectElement("//Delimiters").Value);

            int iFieldsEnclosedInQuotes = 0;
            // A failed TryParse leaves 0, so quote handling and trimming stay off unless set to a
            // nonzero integer.
            if (doc.XPathSelectElement("//FieldsEnclosedInQuotes") != null) Int32.TryParse(doc.XPathSelectElement("//FieldsEnclosedInQuotes").Value, out iFieldsEnclosedInQuotes);
            HasFieldsEnclosedInQuotes = iFieldsEnclosedInQuotes != 0;

            int iTrimWhiteSpace = 0;
            if (doc.XPathSelectElement("//TrimWhiteSpace") != null) Int32.TryParse(doc.XPathSelectElement("//TrimWhiteSpace").Value, out iTrimWhiteSpace);
            TrimWhiteSpace = iTrimWhiteSpace != 0;
            return true;
        }

        string Folder { get; set; }
        string FilePatternInit { get; set; }
        string FilePatternDelta { get; set; }
        string Mandant { get; set; }
        string Extension { get; set; }
        /// <summary>
        /// Shared by reference with the contact server, which removes entries as files are
        /// finished.
        /// </summary>
        public FILELIST FileList { get; private set; }
        public Encoding Encoding { get; private set; }
        public bool SkipHeader { get; private set; }
        public bool ContinueOnError { get; private set; }
        public List<string> CommentTokens { get; private set; }
        public List<string> Delimiters { get; private set; }
        public bool HasFieldsEnclosedInQuotes { get; private set; }
        public bool TrimWhiteSpace { get; private set; }


    }
}
