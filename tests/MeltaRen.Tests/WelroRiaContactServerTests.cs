/*
 * Tests drive WelroRiaContactServer through dynamic calls, as a host would. Each test opens the
 * server with an XML settings string, reads with GetContactFirst and then GetContactNext until the
 * answer is no longer eOK, and closes it. Each test instance gets a fresh temp folder from the
 * constructor, and Dispose removes it. WriteCsv fills that folder with header-plus-row CSV files.
 * Settings points the server at the folder, with Mandant M01 and init and delta name patterns
 * built around it. The assertions check the order files are read in, quoted delimiters, the
 * handling of malformed lines, the renaming of init files to .done, and the answers for a missing
 * folder or no matching file.
 */
using CyviTor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MeltaRen.Tests
{
    /// <summary>
    /// WelroRiaContactServer as the host calls it, on CSV files in a temp folder. WelroRiaSettings is one
    /// instance per process, so these tests stay in one class (xunit runs a class's tests one after another).
    /// </summary>
    public class WelroRiaContactServerTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes. xunit builds a new class instance per
        /// test, so every test gets its own empty folder.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "meltaren-" + Guid.NewGuid().ToString("N"));

        public WelroRiaContactServerTests() { Directory.CreateDirectory(_folder); }

        /// <summary>
        /// The delete is recursive, so it also removes the CSV files and any .done files a test
        /// left behind.
        /// </summary>
        public void Dispose() { Directory.Delete(_folder, true); }

        string WriteCsv(string name, params string[] rows)
        {
            string path = Path.Combine(_folder, name);
            // Every file starts with the header Id;Name;Company. A call with no rows writes a
            // header-only file.
            File.WriteAllLines(path, new[] { "Id;Name;Company" }.Concat(rows));
            return path;
        }

        // SkipHeader is left out: its default (true) is what the host's settings rely on.
        string Settings(string folder = null, int continueOnError = 1, string extra = "") =>
            $"<Settings>{extra}<Encoding>2</Encoding><Folder>{folder ?? _folder}</Folder><Mandant>M01</Mandant>"
            + @"<FilePatternInit>^{Mandant}_init_.*\.csv$</FilePatternInit><FilePatternDelta>^{Mandant}_delta_.*\.csv$</FilePatternDelta>"
            + $"<ContinueOnError>{continueOnError}</ContinueOnError><Delimiters>;</Delimiters><FieldsEnclosedInQuotes>1</FieldsEnclosedInQuotes></Settings>";

        // E_RESULT_CODES is an embedded interop type: the server is called late-bound, as the host does.
        static dynamic NewServer() => new WelroRiaContactServer();

        // The host's loop: GetContactFirst, then GetContactNext while it answers eOK.
        static string ReadAll(dynamic srv, List<IECOMContact> contacts)
        {
            IECOMContact c;
            // The result code is compared as a string because the enum is only reachable
            // late-bound. The loop ends on eFALSE (no more contacts) or eFAILED (error), and
            // ReadAll returns that code so tests can tell the two apart.
            string rc = srv.GetContactFirst(out c).ToString();
            while (rc == "eOK")
            {
                contacts.Add(c);
                rc = srv.GetContactNext(out c).ToString();
            }
            return rc;
        }

        [Fact]
        public void Import_ReadsInitFilesByNameDescendingThenDeltasAscending_AndRenamesTheInitFileAfterAGoodRun()
        {
            // The files are written out of name order, so the reading order the test checks comes
            // from the server, not from creation order.
            WriteCsv("M01_delta_20240110.csv", "6;Fay;F AG");
            string older = WriteCsv("M01_init_20240101.csv", "1;Ann;A AG");
            // The quoted field carries the delimiter inside it. The line "5;malformed" has two
            // fields instead of three and must be skipped, since ContinueOnError defaults to 1.
            WriteCsv("M01_delta_20240105.csv", "4;Dan;\"D; Partner AG\"", "5;malformed", "7;Gil;G AG");
            string newer = WriteCsv("M01_init_20240201.csv", "2;Bea;B AG", "3;Cem;C AG");
            dynamic srv = NewServer();
            List<IECOMContact> contacts = new List<IECOMContact>();

            Assert.Equal("eOK", srv.OpenSourceDatabase(Settings(), "").ToString());
            Assert.Equal("eFALSE", ReadAll(srv, contacts));
            Assert.Equal("eOK", srv.CloseSourceDatabase().ToString());

            // Traced order: newer init (2, 3), then older init (1), then the earlier delta (4, 7,
            // with 5 skipped), then the later delta (6).
            Assert.Equal(new[] { "2", "3", "1", "4", "7", "6" }, contacts.Select(c => c.GetFieldValue("Id")));
            Assert.Equal("D; Partner AG", contacts[3].GetFieldValue("Company"));
            Assert.Equal("Bea", contacts[0].GetFieldValue("Name"));
            // Only the init file read first is renamed, to its name plus a dash, a 14-digit stamp
            // and ".done". The older init file stays in place.
            Assert.False(File.Exists(newer));
            Assert.Matches(new Regex(@"^M01_init_20240201\.csv-\d{14}\.done$"),
                Path.GetFileName(Assert.Single(Directory.GetFiles(_folder, "*.done"))));
            Assert.True(File.Exists(older));
        }

        [Fact]
        public void MalformedLine_WithoutContinueOnError_FailsTheCall_AndTheInitFileStays()
        {
            string init = WriteCsv("M01_init_1.csv", "1;Ann;A AG", "2;malformed", "3;Cem;C AG");
            dynamic srv = NewServer();
            List<IECOMContact> contacts = new List<IECOMContact>();

            Assert.Equal("eOK", srv.OpenSourceDatabase(Settings(continueOnError: 0), "").ToString());
            // With ContinueOnError 0, the malformed second line ends reading with eFAILED after
            // one contact, and GetLastError then returns a non-empty message.
            Assert.Equal("eFAILED", ReadAll(srv, contacts));
            string error;
            srv.GetLastError(out error);
            Assert.Equal("eOK", srv.CloseSourceDatabase().ToString());

            Assert.Equal(new[] { "1" }, contacts.Select(c => c.GetFieldValue("Id")));
            Assert.NotEmpty(error);
            Assert.True(File.Exists(init));
            Assert.Empty(Directory.GetFiles(_folder, "*.done"));
        }

        [Fact]
        public void SkipHeaderThatIsNoBooleanWord_KeepsTheDefault_AndALongRunOfMalformedLinesIsSkipped()
        {
            // 200000 malformed lines come before the only good row, and the server must skip all
            // of them to reach it.
            WriteCsv("M01_init_1.csv", Enumerable.Repeat("x;malformed", 200000).Concat(new[] { "1;Ann;A AG" }).ToArray());
            dynamic srv = NewServer();
            List<IECOMContact> contacts = new List<IECOMContact>();

            // "1" is not a boolean word, so SkipHeader keeps its default of true. Otherwise the
            // three-field header line would come back as an extra contact.
            Assert.Equal("eOK", srv.OpenSourceDatabase(Settings(extra: "<SkipHeader>1</SkipHeader>"), "").ToString());
            Assert.Equal("eFALSE", ReadAll(srv, contacts));

            Assert.Equal(new[] { "Ann" }, contacts.Select(c => c.GetFieldValue("Name")));
        }

        [Fact]
        public void AFirstFileWithoutRows_GoesOnWithTheNextFile()
        {
            // A header-only first file must not end the import; reading goes on to the next delta
            // file.
            WriteCsv("M01_delta_1.csv");
            WriteCsv("M01_delta_2.csv", "1;Ann;A AG");
            dynamic srv = NewServer();
            List<IECOMContact> contacts = new List<IECOMContact>();

            Assert.Equal("eOK", srv.OpenSourceDatabase(Settings(), "").ToString());
            Assert.Equal("eFALSE", ReadAll(srv, contacts));

            Assert.Equal(new[] { "1" }, contacts.Select(c => c.GetFieldValue("Id")));
        }

        [Fact]
        public void ConfigPath_AnswersTrueForGoodSettings_AndFalseForAMissingFolder()
        {
            string init = WriteCsv("M01_init_1.csv", "1;Ann;A AG");
            dynamic srv = NewServer();

            // The config open and close answer booleans and never rename the init file, as the
            // final assertion checks.
            Assert.True(srv.OpenSourceDatabaseConfig(Settings(), ""));
            Assert.True(srv.CloseSourceDatabaseConfig());
            Assert.False(srv.OpenSourceDatabaseConfig(Settings(Path.Combine(_folder, "missing")), ""));
            Assert.True(File.Exists(init));
        }

        [Fact]
        public void OpenSourceDatabase_FailsForAMissingFolder_AndAnswersFalseWhenNoFileMatches()
        {
            // This name matches neither pattern, so the open answers eFALSE, while the missing
            // folder answers eFAILED.
            File.WriteAllText(Path.Combine(_folder, "M01_other_1.csv"), "Id;Name;Company");
            dynamic srv = NewServer();

            Assert.Equal("eFAILED", srv.OpenSourceDatabase(Settings(Path.Combine(_folder, "missing")), "").ToString());
            Assert.Equal("eFALSE", srv.OpenSourceDatabase(Settings(), "").ToString());
        }
    }
}
