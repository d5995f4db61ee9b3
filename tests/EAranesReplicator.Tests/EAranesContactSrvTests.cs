/*
 * Drives the EAranesContactSrv plug-in end to end against a CrmService that CrmFixture starts once
 * for the whole class over the data folder beside the assembly. Each import builds the plug-in
 * late-bound and opens it with an access XML, whose password is encrypted with ECryptoManager, and
 * a config XML. It then walks the contacts with GetContactFirst and GetContactNext, reading every
 * field of a contact before the next call. The test class is also the plug-in's progress callback,
 * so each test can compare the "step/max" strings it collected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using ContactServices;
using CyviTor;
using Jallavik.Shared.Common.Crypto;
using Xunit;

namespace EAranesReplicator.Tests
{
    public class CrmFixture : IDisposable
    {
        /// <summary>
        /// xUnit builds this fixture once for the class, so every test reads its pages from the
        /// same running service.
        /// </summary>
        public CrmService Service { get; }

        public CrmFixture()
        {
            // stubs/data, copied beside the test assembly by the ContactServices project
            Service = new CrmService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            // The service must be started before any test reads BaseUrl in its constructor.
            Service.Start(0);
        }

        /// <summary>
        /// xUnit calls this after the class's last test, which stops the shared service.
        /// </summary>
        public void Dispose() => Service.Dispose();
    }

    public class EAranesContactSrvTests : IClassFixture<CrmFixture>, IProgressCallback
    {
        /// <summary>
        /// SetAccessStoresTheDecryptedPassword gets the plain password back from input encrypted
        /// with this key, so the plug-in decrypts with the same key.
        /// </summary>
        private const string Key = "<decryption-key>";
        private readonly string _url;
        /// <summary>
        /// xUnit creates a new instance for each test, so this list starts empty in every test and
        /// holds only that test's progress.
        /// </summary>
        private readonly List<string> _progress = new List<string>();

        public EAranesContactSrvTests(CrmFixture crm) { _url = crm.Service.BaseUrl + CrmService.PagePath; }

        void IProgressCallback.ProgressInfo(int iStep, int iMax, string sMsg) => _progress.Add($"{iStep}/{iMax}");

        /// <summary>
        /// The url points the plug-in at the fixture's service, and pass is sent as given, whether
        /// encrypted or not.
        /// </summary>
        private string Access(string pass) =>
            $"<access><url>{_url}</url><user>aranes</user><pass>{pass}</pass></access>";

        /// <summary>
        /// A pagesize of 2 makes the five customers span three pages, which produces the progress
        /// pattern checked below; extend switches persons as separate contacts on or off.
        /// </summary>
        private static string Config(int extend) =>
            "<EAranesReplicate><maxphones>2</maxphones><maxfaxes>1</maxfaxes><maxemails>2</maxemails><separator>/</separator>"
            + $"<pagesize>2</pagesize><extendpersontocontact>{extend}</extendpersontocontact><timeout>10</timeout></EAranesReplicate>";

        /// <summary>
        /// Only these keys are read into each dictionary, so an assertion on any other key would
        /// find no entry.
        /// </summary>
        private static readonly string[] Keys = { "id", "name1", "firstname", "city", "phone-1", "fax-1", "email-1", "action-label-1", "person-lastname", "person-phone-1", "DatabaseID", "StoreID" };

        // E_RESULT_CODES is an embedded interop type: the plug-in is called late-bound, as the host does.
        private static dynamic NewServer() => new EAranesContactSrv();

        // Each contact's fields are read before the next call: the contact reads through the plug-in's moving navigator.
        private List<Dictionary<string, string>> Import(int extend)
        {
            dynamic srv = NewServer();
            srv.RegisterProgressCallback(this);
            // The open must succeed before any contact is read; its result is an enum converted to
            // text because the call is late-bound.
            Assert.Equal("eOK", srv.OpenSourceDatabase(Access(ECryptoManager.EncryptString("Akquise-2024", Key)), Config(extend)).ToString());
            var contacts = new List<Dictionary<string, string>>();
            IECOMContact contact;
            string rc = srv.GetContactFirst(out contact).ToString();
            // The loop stops at the first code other than eOK, and only eFALSE is accepted as the
            // end of the data.
            while (rc == "eOK")
            {
                contacts.Add(Keys.ToDictionary(k => k, k => contact.GetFieldValue(k)));
                rc = srv.GetContactNext(out contact).ToString();
            }
            Assert.Equal("eFALSE", rc);
            // The source is closed after every import so the next test opens its own connection.
            srv.CloseSourceDatabase();
            return contacts;
        }

        // Pages of 2 customers; persons become contacts of their own, the first keeping the customer's id.
        [Fact]
        public void ImportPagesThroughCustomersAndTheirPersons()
        {
            var contacts = Import(1);
            // The separator "/" from Config forms the ids of further person contacts, for example
            // "1001/12" for person 12 under customer 1001, while the first person keeps the plain
            // "1001".
            Assert.Equal("1001,1001/12,1002,1003,1004,1005,1005/52", string.Join(",", contacts.Select(c => c["id"])));
            // Progress comes after pages two and four of five customers and not after the last
            // partial page.
            Assert.Equal(new[] { "2/5", "4/5" }, _progress);

            var julen = contacts[1];
            Assert.Equal("Bergbahn Alpin AG|Zermatt|+41 27 966 01 00|+41 27 966 01 09|info@bergbahn-alpin.ch|Messe|Julen|+41 27 966 01 12|DB32|AAM",
                string.Join("|", new[] { "name1", "city", "phone-1", "fax-1", "email-1", "action-label-1", "person-lastname", "person-phone-1", "DatabaseID", "StoreID" }.Select(k => julen[k])));
            // The customer without a person still yields a contact, with an empty person-lastname.
            Assert.Equal("Jürg|Zürich|", contacts[2]["firstname"] + "|" + contacts[2]["city"] + "|" + contacts[2]["person-lastname"]);
            Assert.Equal("Favre", contacts[6]["person-lastname"]);
        }

        [Fact]
        public void WithoutExtendingPersonsOneContactPerCustomer()
        {
            var contacts = Import(0);
            Assert.Equal("1001,1002,1003,1004,1005", string.Join(",", contacts.Select(c => c["id"])));
            // Progress counts customers, so it stays the same whether or not persons are extended.
            Assert.Equal(new[] { "2/5", "4/5" }, _progress);
        }

        [Fact]
        public void GetFieldsListsTheAskedNumberOfPhonesFaxesEmails()
        {
            dynamic config = NewServer();
            string xml;
            // The arguments 3, 2 and 1 set how many phone, fax and email fields are listed, and
            // the same counts apply to the person- fields.
            Assert.Equal("eOK", config.GetFields(3, 2, 1, true, out xml).ToString());
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var fields = doc.SelectNodes("/fields/field").Cast<XmlNode>().Select(n => n.InnerText).ToList();
            Assert.Equal(new[] { "phone-1", "phone-2", "phone-3", "fax-1", "fax-2", "email-1" }, fields.Where(f => f.StartsWith("phone-") || f.StartsWith("fax-") || f.StartsWith("email-")));
            Assert.Equal(new[] { "person-phone-1", "person-phone-2", "person-phone-3", "person-fax-1", "person-fax-2", "person-email-1" },
                fields.Where(f => f.StartsWith("person-phone-") || f.StartsWith("person-fax-") || f.StartsWith("person-email-")));
            Assert.Contains("person-lastname", fields);
        }

        [Fact]
        public void SetAccessStoresTheDecryptedPassword()
        {
            dynamic config = NewServer();
            Assert.Equal("eOK", config.SetAccess(_url, "aranes", ECryptoManager.EncryptString("Akquise-2024", Key)).ToString());
            // Reading the value through NetworkCredential.Password yields plain text, so the test
            // shows the stored password is decrypted and is not the encrypted input.
            Assert.Equal("Akquise-2024", new NetworkCredential("", EAranesConfig.GetPass()).Password);
            Assert.Equal(_url, EAranesConfig.GetUrl());
        }

        [Fact]
        public void OpenFailsOnWrongOrUnencryptedPassword()
        {
            dynamic srv = NewServer();
            string error;
            // A correctly encrypted but wrong password reaches the server and fails with its 401.
            Assert.Equal("eFAILED", srv.OpenSourceDatabase(Access(ECryptoManager.EncryptString("falsch", Key)), Config(1)).ToString());
            srv.GetLastError(out error);
            Assert.Contains("401", error);

            // A fresh instance is used so the first attempt's error does not carry over into the
            // second check.
            srv = NewServer();
            Assert.Equal("eFAILED", srv.OpenSourceDatabase(Access("Akquise-2024"), Config(1)).ToString());
            srv.GetLastError(out error);
            Assert.NotEqual("", error);
            // An unencrypted password also fails, but with an error other than 401.
            Assert.DoesNotContain("401", error);
        }
    }
}
