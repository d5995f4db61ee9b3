using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ContactServices;
using CyviTor;
using NfonReplicator;
using Xunit;

namespace NfonReplicator.Tests
{
    /// <summary>
    /// Used as an IClassFixture, so xunit creates one instance for all tests in the class and
    /// disposes it after them.
    /// </summary>
    public class PbxFixture : IDisposable
    {
        public PbxService Service { get; }

        public PbxFixture()
        {
            // stubs/data, copied beside the test assembly by the ContactServices project
            Service = new PbxService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            // The tests read the listening port from Service.Port, not a fixed number.
            Service.Start(0);
        }

        public void Dispose() => Service.Dispose();
    }

    public class NfonContactSrvTests : IClassFixture<PbxFixture>
    {
        private readonly int _port;

        public NfonContactSrvTests(PbxFixture pbx) { _port = pbx.Service.Port; }

        /// <summary>
        /// Doubled braces produce literal JSON braces in the interpolated string. The bool is
        /// lowercased because JSON literals are "true" and "false".
        /// </summary>
        private string Config(int type = 1, bool addRestricted = false, string apiKey = "NFON-7F3A-KEY", string secret = "s3cr3t-7F3A", string kNumber = "K4711") =>
            $"{{\"kNumber\":\"{kNumber}\",\"apiKey\":\"{apiKey}\",\"apiSecret\":\"{secret}\",\"scheme\":\"http\",\"host\":\"127.0.0.1\",\"port\":{_port},\"addRestricted\":{addRestricted.ToString().ToLower()},\"type\":{type},\"PageSize\":2}}";

        private static List<IECOMContact> Import(string config)
        {
            // E_RESULT_CODES is an embedded interop type: called late-bound, as the host does.
            dynamic srv = new NfonContactSrv();
            // Import asserts a successful open, so it only suits configs the stub service accepts.
            Assert.Equal("eOK", srv.OpenSourceDatabase(config, "").ToString());
            var contacts = new List<IECOMContact>();
            IECOMContact contact;
            string rc = srv.GetContactFirst(out contact).ToString();
            while (rc == "eOK")
            {
                contacts.Add(contact);
                rc = srv.GetContactNext(out contact).ToString();
            }
            srv.CloseSourceDatabase();
            return contacts;
        }

        // Page size 2: the second page holds only restricted entries, the import goes on past it.
        [Theory]
        [InlineData(false, "9001,9002,9005,9006")]
        [InlineData(true, "9001,9002,9003,9004,9005,9006")]
        public void PhoneBookPagesThroughEntries(bool addRestricted, string ids)
        {
            // With page size 2, the pages are 9001–9002, 9003–9004 and 9005–9006. Without
            // addRestricted, the restricted middle page is dropped but later pages are still read.
            var contacts = Import(Config(addRestricted: addRestricted));

            Assert.Equal(ids, string.Join(",", contacts.Select(c => c.EntryID)));
            // Index 1 is the same entry in both cases, because the restricted entries come after
            // it. The restricted field comes back as the string "False".
            IECOMContact anna = contacts[1];
            Assert.Equal("Anna Berger", anna.DisplayName);
            Assert.Equal("+49 89 4520 111", anna.PrimaryTelephoneNumber);
            Assert.Equal("/api/customers/K4711/phone-books/9002", anna.DirectWebLink);
            Assert.Equal("False", anna.GetFieldValue("restricted"));
        }

        [Fact]
        public void ExtensionsUseHrefNameAndNumber()
        {
            var contacts = Import(Config(type: 2));

            // For type 2, EntryID is the extension's API path and DisplayName repeats the "name"
            // field.
            Assert.Equal(new[] { "100", "111", "210" }, contacts.Select(c => c.PrimaryTelephoneNumber));
            Assert.Equal("/api/customers/K4711/targets/phone-extensions/210", contacts[2].EntryID);
            Assert.Equal("Lager Nord", contacts[2].DisplayName);
            Assert.Equal("Lager Nord", contacts[2].GetFieldValue("name"));
        }

        [Fact]
        public void SettingsRoundTripThroughJson()
        {
            var settings = new NfonSettings();
            settings.SetAuthentication("key", "secret", "K4711");
            settings.SetConnection("http", "127.0.0.1", 8181);
            settings.SetExtra(true, 2, 25);
            settings.GetAsJson(out string json);
            // Changing the extras after GetAsJson makes the later SetToJson prove that it restores
            // them from the JSON.
            settings.SetExtra(false, 1, 100);

            Assert.True(settings.SetToJson(json));
            settings.GetAuthentication(out string key, out string secret, out string kNumber);
            settings.GetConnection(out string scheme, out string host, out int port);
            settings.GetExtra(out bool addRestricted, out int type, out int pageSize);
            Assert.Equal(("key", "secret", "K4711"), (key, secret, kNumber));
            Assert.Equal(("http", "127.0.0.1", 8181), (scheme, host, port));
            Assert.Equal((true, 2, 25), (addRestricted, type, pageSize));
            // Both an empty string and text that is not settings JSON are rejected with false, not
            // an exception.
            Assert.False(settings.SetToJson(""));
            Assert.False(settings.SetToJson("not the settings"));
        }

        [Theory]
        [InlineData("wrong-secret", "NFON-7F3A-KEY", "K4711", "(401) Unauthorized")]
        [InlineData("s3cr3t-7F3A", "unknown-key", "K4711", "(401) Unauthorized")]
        [InlineData("s3cr3t-7F3A", "NFON-7F3A-KEY", "K0000", "(404) Not Found")]
        public void OpenRejectedByTheApiRecordsTheError(string secret, string apiKey, string kNumber, string error)
        {
            dynamic srv = new NfonContactSrv();

            // A rejected open answers eFALSE, and the HTTP status text ends up in the last error.
            Assert.Equal("eFALSE", srv.OpenSourceDatabase(Config(secret: secret, apiKey: apiKey, kNumber: kNumber), "").ToString());
            string lastError;
            srv.GetLastError(out lastError);
            Assert.Contains(error, lastError);
        }

        [Fact]
        public void OpenWithEmptyApiKeyFails()
        {
            dynamic srv = new NfonContactSrv();

            // An empty API key yields a fixed missing-values message, not an HTTP status.
            Assert.Equal("eFALSE", srv.OpenSourceDatabase(Config(apiKey: ""), "").ToString());
            string lastError;
            srv.GetLastError(out lastError);
            Assert.Equal("Some required configuration values are missing", lastError);
        }
    }
}
