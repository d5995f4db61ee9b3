/*
 * Tests EGooglePeopleServer against a local PeopleService that serves a people.json file. Serve
 * sets GOOGLE_PEOPLE_API_BASE_URI, so the People client library used by the plug-in sends its
 * requests there. FindRoot walks up from the assembly folder to the folder that holds stubs/data,
 * and both the examples and the data are taken from there. Each test opens the plug-in with
 * ClientId and a profile XML, and ReadAll walks GetContactFirst and GetContactNext until eFALSE.
 * Services started by a test are kept in a list and disposed with the test instance; generated
 * data folders are deleted by the tests themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using ContactServices;
using CyviTor;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EGooglePeopleReplicator.Tests
{
    public class EGooglePeopleServerTests : IDisposable
    {
        const string ClientId = "123456789012-standin.apps.googleusercontent.com";
        /// <summary>
        /// The field is computed once for the class, the first time the class is used.
        /// </summary>
        static readonly string Root = FindRoot();
        /// <summary>
        /// xUnit creates a test instance per test, so the list holds only the services started by
        /// the current test.
        /// </summary>
        readonly List<PeopleService> _services = new List<PeopleService>();

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // TrimEnd is needed because BaseDirectory ends with a separator, and GetDirectoryName
            // would otherwise only drop that trailing separator instead of moving to the parent.
            while (!Directory.Exists(Path.Combine(dir, "stubs", "data")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        static string Example(string name) => Path.Combine(Root, "examples", "google", name);

        /// <summary>
        /// Without an argument the example profile is returned unchanged, including its own stored
        /// auth data.
        /// </summary>
        static string Profile(string authStore = null)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Example("profile.xml"));
            if (authStore != null)
                doc.DocumentElement["GoogleAuthStore"].InnerText = authStore;
            return doc.OuterXml;
        }

        // Starts the People API stand-in on a data folder and points the client library at it.
        void Serve(string dataFolder)
        {
            PeopleService service = new PeopleService(dataFolder);
            service.Start(0);
            _services.Add(service);
            // The variable is process-wide, so the most recent Serve call decides which service
            // the plug-in talks to.
            Environment.SetEnvironmentVariable("GOOGLE_PEOPLE_API_BASE_URI", service.BaseUrl + "/");
        }

        /// <summary>
        /// xUnit disposes the test instance after each test, which stops every service that test
        /// started.
        /// </summary>
        public void Dispose() => _services.ForEach(s => s.Dispose());

        static List<IECOMContact> ReadAll(EGooglePeopleServer srv)
        {
            List<IECOMContact> contacts = new List<IECOMContact>();
            E_RESULT_CODES rc = srv.GetContactFirst(out IECOMContact contact);
            while (rc == E_RESULT_CODES.eOK)
            {
                contacts.Add(contact);
                rc = srv.GetContactNext(out contact);
            }
            // eFALSE marks the end of the contacts; any other code ends the loop and fails this
            // assertion.
            Assert.Equal(E_RESULT_CODES.eFALSE, rc);
            return contacts;
        }

        [Fact]
        public void ImportSignsInFromTheStoredTokenAndReadsContacts()
        {
            Serve(Path.Combine(Root, "stubs", "data"));
            EGooglePeopleServer srv = new EGooglePeopleServer();
            Assert.Equal(E_RESULT_CODES.eOK, srv.OpenSourceDatabase(ClientId, Profile()));
            List<IECOMContact> contacts = ReadAll(srv);

            // All four connections in people.json become contacts.
            Assert.Equal(new[] { "Berger", "Frei", "Keller", "Wagner" }, contacts.Select(c => c.LastName));
            IECOMContact anna = contacts[0];
            // The checks include secondary slots such as OtherAddressCity, EMail3, PhoneBusiness2
            // and SIPAddress, along with the notes in Body.
            Assert.Equal(new[] { "2b3c4d5e6f708192", "Anna Berger", "Alpen Logistik AG", "Sales", "Bahnhofplatz 1", "Muri", "Lugano", "a.berger@example.net", "+41313001011", "+41313001019", "sip:anna.berger@alpen-logistik.example", "Prefers calls before noon" },
                new[] { anna.EntryID, anna.DisplayName, anna.Company, anna.Department, anna.BusinessAddressStreet, anna.PrivateAddressCity, anna.OtherAddressCity, anna.EMail3, anna.PhoneBusiness2, anna.FaxBusiness, anna.SIPAddress, anna.Body });
            Assert.Equal("+41319512239", anna.FaxHome);

            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "data", "people.json")));
            // The first contact read is people[1] in the JSON, so the order of the data file and
            // the order of the contacts differ.
            Assert.Equal(Convert.FromBase64String((string)data.SelectToken("people[1].photo")), (byte[])anna.GetBinaryFieldValue("jpegPhoto"));
            // A person whose data holds only the default photo gives null here instead of image
            // bytes.
            Assert.Null(contacts[1].GetBinaryFieldValue("jpegPhoto"));   // default photo only

            // GetContactAt uses a zero-based index: index 2 is the third contact, the Keller
            // entry.
            Assert.Equal(E_RESULT_CODES.eOK, srv.GetContactAt(2, out IECOMContact marco));
            Assert.Equal("Keller Bau GmbH", marco.Company);
        }

        // Serves `count` generated persons F0000, F0001, ... (in a shuffled order) from a temp data folder.
        string ServeGenerated(int count)
        {
            string folder = Path.Combine(Path.GetTempPath(), "people-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "data", "people.json")));
            // The persons are listed in the order n = i·7919 mod count, which is a permutation
            // because 7919 shares no factor with count; for example, with count 2345 the second
            // entry is n = 884, or F0884. The entries with n = 0, 700, 1400 and 2100 get the
            // defaultPhoto value, and a count of 0 produces an empty list without any modulo.
            data["people"] = new JArray(Enumerable.Range(0, count).Select(i => (i * 7919) % count).Select(n => new JObject
            {
                ["id"] = "g" + n,
                ["names"] = new JArray(new JObject { ["familyName"] = "F" + n.ToString("D4") }),
                ["photo"] = n % 700 == 0 ? data["defaultPhoto"] : null,
            }));
            File.WriteAllText(Path.Combine(folder, "people.json"), data.ToString());
            Serve(folder);
            return folder;
        }

        [Fact]
        public void PagesOfThousandAreFollowedForwardAndBack()
        {
            const int count = 2345;
            string folder = ServeGenerated(count);

            EGooglePeopleServer srv = new EGooglePeopleServer();
            Assert.Equal(E_RESULT_CODES.eOK, srv.OpenSourceDatabase(ClientId, Profile()));
            List<IECOMContact> contacts = ReadAll(srv);
            // The generated persons are served in a shuffled order, yet they come back sorted by
            // their F number across all three pages.
            Assert.Equal(Enumerable.Range(0, count).Select(n => "F" + n.ToString("D4")), contacts.Select(c => c.LastName));
            Assert.NotNull(contacts[2100].GetBinaryFieldValue("jpegPhoto"));

            // Back to page 0 from the last page, then two pages ahead in one step.
            Assert.Equal(E_RESULT_CODES.eOK, srv.GetContactAt(5, out IECOMContact contact));
            Assert.Equal("F0005", contact.LastName);
            // Index 2100 lies on the third page of 1000, two pages beyond page 0.
            Assert.Equal(E_RESULT_CODES.eOK, srv.GetContactAt(2100, out contact));
            Assert.Equal("F2100", contact.LastName);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AnAccountWithoutConnectionsHasNoFirstContact()
        {
            string folder = ServeGenerated(0);
            EGooglePeopleServer srv = new EGooglePeopleServer();
            Assert.Equal(E_RESULT_CODES.eOK, srv.OpenSourceDatabase(ClientId, Profile()));
            // An empty account answers eINDEXOUTOFRANGE and not eFALSE, and it leaves the contact
            // null.
            Assert.Equal(E_RESULT_CODES.eINDEXOUTOFRANGE, srv.GetContactFirst(out IECOMContact contact));
            Assert.Null(contact);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ProfileWithoutSecretFails()
        {
            EGooglePeopleServer srv = new EGooglePeopleServer();
            Assert.Equal(E_RESULT_CODES.eFAILED, srv.OpenSourceDatabase(ClientId, File.ReadAllText(Example("profile-nosecret.xml"))));
            srv.GetLastError(out string error);
            // The open is refused with a fixed message and without any request, because no service
            // was started for this test.
            Assert.Equal("Failed to read xml settings!", error);
        }

        [Fact]
        public void ClientSecretFileIsReadAndChecked()
        {
            EGooglePeopleServer srv = new EGooglePeopleServer();
            // A return of 0 means both values were read, and the client id has to match the one
            // used with OpenSourceDatabase.
            Assert.Equal(0, srv.ReadConfigurationData(Example("client_secret.json"), out string id, out string secret));
            Assert.Equal(new[] { ClientId, "GOCSPX-stand-in-client-secret" }, new[] { id, secret });
            Assert.Equal(0, srv.SetConfigurationData(Example("client_secret.json")));

            // An empty path is answered with -1 and no exception, unlike the two failing files
            // below.
            Assert.Equal(-1, srv.ReadConfigurationData("", out id, out secret));
            // Failures surface as exceptions (a failed HRESULT to the COM host), GetLastError tells why.
            Assert.ThrowsAny<Exception>(() => srv.ReadConfigurationData(Example("client_secret-nosecret.json"), out id, out secret));
            srv.GetLastError(out string error);
            Assert.Equal("client_secret is null", error);
            Assert.ThrowsAny<Exception>(() => srv.SetConfigurationData(Example("no-such-file.json")));
            srv.GetLastError(out error);
            Assert.StartsWith("File not found: ", error);
        }

        [Fact]
        public void ConfigurationListsTheContactKeys()
        {
            // The key list does not depend on an open connection: 52 Attribute entries come from a
            // fresh instance.
            Assert.Equal(0, new EGooglePeopleServer().GetConfigurationData(out string xml));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            List<string> keys = doc.SelectNodes("/Attributes/Attribute/Key").Cast<XmlNode>().Select(n => n.InnerText).ToList();
            Assert.Equal(52, keys.Count);
            Assert.Contains("DisplayName", keys);
            Assert.Contains("PhoneBusiness2", keys);
        }

        [Fact]
        public void AuthStoreRoundTripsThroughBase64()
        {
            Serve(Path.Combine(Root, "stubs", "data"));
            EGooglePeopleServer srv = new EGooglePeopleServer();
            Assert.Equal(E_RESULT_CODES.eOK, srv.OpenSourceDatabase(ClientId, Profile()));
            // The store comes back as a base64 zip archive; the backslashes in entry names are
            // normalised before the token entry is compared, whose path is the client id followed
            // by the token response for the signed-in account.
            Assert.True(srv.GetAuthStoreBase64(out string store));
            using (ZipArchive zip = new ZipArchive(new MemoryStream(Convert.FromBase64String(store))))
                Assert.Contains(ClientId + "/Google.Apis.Auth.OAuth2.Responses.TokenResponse-replicator@example.org", zip.Entries.Select(e => e.FullName.Replace('\\', '/')));

            // Deleting the local auth store forces the second open to restore the token from the
            // base64 store written into the profile.
            Directory.Delete(EStatics.GoogleAuthStorePathInternal, true);
            Assert.Equal(E_RESULT_CODES.eOK, srv.OpenSourceDatabase(ClientId, Profile(store)));
            Assert.Equal(4, ReadAll(srv).Count);
        }
    }
}
