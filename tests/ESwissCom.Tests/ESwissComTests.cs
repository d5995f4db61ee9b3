/*
 * Tests the ESwissCom plug-in against a DirectoryService stub that runs for the whole class and is
 * published through the ESWISSCOM_BASE_ADDRESS environment variable. Each test signs in through
 * SignedIn with a user, a password formed as user plus "-pass", and a search type. It then calls
 * SearchContact or SearchNumber with EFindOptions. A result is an object that is enumerated as
 * IECOMContact items. Ids sorts the entry ids so comparisons do not depend on the order in which
 * results arrive. An error is read back through GetLastError or GetLastErrorDetailed.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using ContactServices;
using CyviTor;
using Xunit;

namespace ESwissCom.Tests
{
    // One class: the plug-in keeps its token and last error in static fields.
    public class ESwissComTests
    {
        /// <summary>
        /// The static initializer runs before the field is first read, which starts the stub and
        /// sets the environment variable exactly once for the class.
        /// </summary>
        private static readonly StubService Directory = StartDirectory();

        private static StubService StartDirectory()
        {
            // stubs/data, copied beside the test assembly by the ContactServices project
            StubService service = new DirectoryService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")).Start(0);
            Environment.SetEnvironmentVariable("ESWISSCOM_BASE_ADDRESS", service.BaseUrl);
            return service;
        }

        private static ESwissCom SignedIn(etvSearchType type, string user = "demo")
        {
            // Reading Directory here makes sure the stub is running and the address is set before
            // the first Init.
            Assert.NotNull(Directory);
            ESwissCom plugin = new ESwissCom();
            // The last error becomes the assertion message, so a failed sign-in shows the
            // service's reason.
            Assert.True(plugin.Init(user, user + "-pass", type), plugin.GetLastError());
            return plugin;
        }

        private static IECOMContact[] Contacts(object result)
        {
            Assert.NotNull(result);
            // A null result fails here, so Ids also checks that a search without hits still
            // returns an empty collection.
            return ((IEnumerable)result).Cast<IECOMContact>().ToArray();
        }

        private static string Ids(object result)
        {
            return string.Join(",", Contacts(result).Select(c => c.EntryID).OrderBy(id => id));
        }

        [Fact]
        public void Init_SignsIn_AndAWrongPasswordGivesTheServiceError()
        {
            ESwissCom plugin = SignedIn(etvSearchType.Automatic);

            Assert.False(plugin.Init("demo", "wrong", etvSearchType.Automatic));
            // The message is the error code and the description joined by " : ", and
            // GetLastErrorDetailed returns the two parts separately.
            Assert.Equal("invalid_grant : The user name or password is incorrect.", plugin.GetLastError());
            plugin.GetLastErrorDetailed(out string error, out string description);
            Assert.Equal("invalid_grant", error);
            Assert.Equal("The user name or password is incorrect.", description);
        }

        [Fact]
        public void SearchContact_GivesTheMatchingEntriesWithTheirFields()
        {
            ESwissCom plugin = SignedIn(etvSearchType.Automatic);

            // Three criteria together, including a trailing-wildcard last name, narrow the result
            // to one entry.
            IECOMContact hans = Contacts(plugin.SearchContact(new EFindOptions { LastName = "Mus*", Location = "Zürich", FirstName = "Hans" })).Single();
            Assert.Equal(new[] { "ETV-1001", "Hans", "Muster", "Schreiner", "Bahnhofstrasse 12", "8001", "Zürich", "CH" },
                new[] { hans.EntryID, hans.FirstName, hans.LastName, hans.JobTitle, hans.BusinessAddressStreet, hans.BusinessAddressPostalCode, hans.BusinessAddressCity, hans.BusinessAddressCountry });
            Assert.Equal(new[] { "hans@muster-holz.ch", "www.muster-holz.ch", "+41445551212", "+41795551214", "+41445551213" },
                new[] { hans.EMail, hans.WebPageURL, hans.PhoneBusiness, hans.PhoneMobile, hans.FaxBusiness });

            // Suffixes, second numbers and addresses, and the TELFAX fallback of FaxBusiness
            IECOMContact anna = Contacts(plugin.SearchContact(new EFindOptions { FirstName = "Anna" })).Single();
            Assert.Equal(new[] { "Anna Maria", "Muster -Keller", "Marktgasse 3 Postfach 41", "anna@muster-keller.ch", "+41315553031" },
                new[] { anna.FirstName, anna.LastName, anna.BusinessAddressStreet, anna.EMail2, anna.PhoneBusiness2 });
            object meier = plugin.SearchContact(new EFindOptions { LastName = "Meier" });
            // This entry has its fax number only as a TELFAX, and it still ends up in FaxBusiness.
            Assert.Equal("+41615554041", Contacts(meier).Single().FaxBusiness);
            // A second pass over the same result gives its contacts again.
            Assert.Single(Contacts(meier));
        }

        [Theory]
        [InlineData(etvSearchType.Automatic, "Muster", "ETV-1001,ETV-1002")]
        [InlineData(etvSearchType.Automatic, "Muster*", "ETV-1001,ETV-1002,ETV-1003")]
        [InlineData(etvSearchType.Default, "Mus*", "")]
        [InlineData(etvSearchType.Like, "Mus", "ETV-1001,ETV-1002,ETV-1003")]
        [InlineData(etvSearchType.Phonetic, "Maier", "ETV-1004,ETV-1005")]
        public void SearchContact_NameRulesFollowTheSearchTypeOfInit(etvSearchType type, string lastName, string ids)
        {
            Assert.Equal(ids, Ids(SignedIn(type).SearchContact(new EFindOptions { LastName = lastName })));
        }

        [Fact]
        public void SearchNumber_FindsTheEntryFromEachFormOfItsNumber()
        {
            ESwissCom plugin = SignedIn(etvSearchType.Automatic);

            // International, 0041 and national spellings of one number all find the same entry.
            foreach (string number in new[] { "+41795551214", "0041 79 555 12 14", "079 555 12 14" })
                Assert.Equal("ETV-1001", Ids(plugin.SearchNumber(new EFindOptions { PhoneNo = number })));
            // A number given to SearchContact finds its entry even though the last name matches
            // nobody.
            Assert.Equal("ETV-1005", Ids(plugin.SearchContact(new EFindOptions { LastName = "Nobody", PhoneNo = "+41615555050" })));
            // A number without an entry gives an empty result, not null.
            Assert.Equal("", Ids(plugin.SearchNumber(new EFindOptions { PhoneNo = "+41449999999" })));
        }

        [Fact]
        public void AnExpiredTokenIsRenewedBeforeTheNextSearch()
        {
            ESwissCom plugin = SignedIn(etvSearchType.Automatic, "brief");
            // The search after this 2.5 second pause must still succeed, which the test name ties
            // to renewing the token issued to this user.
            Thread.Sleep(2500);

            Assert.Equal("ETV-1006", Ids(plugin.SearchContact(new EFindOptions { LastName = "Schmid" })));
        }

        [Fact]
        public void ErrorPaths_GiveNullAndTheReason()
        {
            ESwissCom plugin = SignedIn(etvSearchType.Automatic);

            // A search without any criterion is refused by the service
            Assert.Null(plugin.SearchContact(new EFindOptions()));
            Assert.StartsWith("The request is invalid. : ", plugin.GetLastError());

            // An unreachable service
            Environment.SetEnvironmentVariable("ESWISSCOM_BASE_ADDRESS", "http://127.0.0.1:1");
            try
            {
                Assert.False(plugin.Init("demo", "demo-pass", etvSearchType.Automatic));
                Assert.False(string.IsNullOrEmpty(plugin.GetLastError()));
            }
            finally
            {
                // The address is restored even if an assertion fails, because the stub and the
                // variable are shared by every test in the class.
                Environment.SetEnvironmentVariable("ESWISSCOM_BASE_ADDRESS", Directory.BaseUrl);
            }
        }
    }
}
