/*
 * Drives the EWSContactSrv plug-in late-bound against the EWS service that reads its mailbox XML
 * from a uri given in the authentication XML. Auth builds that XML, and Open requires eOK before
 * returning the plug-in. Import walks GetContactFirst and GetContactNext until eFALSE, and Names
 * reduces the result to display names for comparison. Imports cover the default Contacts folder,
 * subtrees selected with folderid, paging through a generated file, and the attribute list. The
 * folder calls GetContactFolder and GetFolderByID return XML, which Xml parses and Attr reads back
 * as comma-joined attribute values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using CyviTor;
using Jallavik.Shared.Common.Crypto;
using Xunit;

namespace EWSReplicator.Tests
{
    /// <summary>
    /// EWSContactSrv as the host calls it, against the EWS stand-in reading stubs/data/mailbox.xml. The
    /// connection and the user data are static in the plug-in, so these tests stay in one class.
    /// </summary>
    public class EWSContactSrvTests
    {
        // stubs/data, copied beside the test assembly by the ContactServices project
        private static readonly string Mailbox = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "mailbox.xml");

        /// <summary>
        /// With mailbox null the default mailbox file is used, an empty string leaves out the uri
        /// element, and any other path is turned into an absolute file URI; for example Auth(pw,
        /// "", "") produces no uri and fails with the autodiscover message.
        /// </summary>
        private static string Auth(string password, string more = "", string mailbox = null, string user = "anna.berg@example.test") =>
            $"<authentication><username>{user}</username><password>{password}</password>"
            + (mailbox == "" ? "" : $"<uri>{new Uri(mailbox ?? Mailbox).AbsoluteUri}</uri>") + more + "</authentication>";

        // E_RESULT_CODES is an embedded interop type: the plug-in is called late-bound, as the host does.
        private static dynamic Open(string auth)
        {
            // The first argument is passed empty, and all the connection data comes from the auth
            // XML.
            dynamic srv = new EWSContactSrv();
            Assert.Equal("eOK", srv.OpenSourceDatabase("", auth).ToString());
            return srv;
        }

        private static List<IECOMContact> Import(dynamic srv)
        {
            var contacts = new List<IECOMContact>();
            IECOMContact contact;
            string rc = srv.GetContactFirst(out contact).ToString();
            while (rc == "eOK")
            {
                contacts.Add(contact);
                rc = srv.GetContactNext(out contact).ToString();
            }
            Assert.Equal("eFALSE", rc);
            return contacts;
        }

        /// <summary>
        /// The display names are joined with commas in import order, so these comparisons also
        /// check the order.
        /// </summary>
        private static string Names(List<IECOMContact> contacts) => string.Join(",", contacts.Select(c => c.GetFieldValue("DisplayName")));

        // The Contacts folder, with the password in the encrypted form; the distribution list is skipped.
        [Fact]
        public void ImportsTheContactsFolderWithFieldsAndPicture()
        {
            // The same password is also given in plain text elsewhere and opens too, so both forms
            // are accepted.
            dynamic srv = Open(Auth(ECryptoManager.EncryptString("Sommer-2024", "PASSWORD_PHRASE_PLACEHOLDER")));
            var contacts = Import(srv);
            Assert.Equal("Clara Vogel,David Roth,Eva Lindner,Felix Braun", Names(contacts));

            IECOMContact clara = contacts[0];
            string[] keys = { "CompanyName", "BusinessAddressStreet", "BusinessAddressCity", "HomeAddressStreet", "OtherAddressCity",
                "BusinessPhone", "MobilePhone", "EmailAddress2", "ImAddress1", "Body", "Companies" };
            // Companies lists each company followed by a space, so the expected value ends with a
            // trailing space.
            Assert.Equal("Vogel Consulting GmbH|Hafenstrasse 12|Hamburg|Elbchaussee 7|Sylt|+49 40 5550100|+49 170 5550101|clara@home.test"
                + "|sip:clara.vogel@vogel-consulting.test|Prefers calls before 10 am.|Vogel Consulting GmbH Nordlicht AG ",
                string.Join("|", keys.Select(clara.GetFieldValue)));
            // The birthday comes back as a short date, so the expected value is formatted with the
            // same culture.
            Assert.Equal(new DateTime(1975, 3, 14).ToShortDateString(), clara.GetFieldValue("Birthday"));
            // The EntryID is returned as an uppercase hex string.
            Assert.Equal("00000000DCA740C8C042101AB4B908002B2FE182010000000001", clara.GetFieldValue("EntryID"));
            Assert.EndsWith("2F636E3D616E6E612E6265726700", clara.GetFieldValue("StoreID")); // ".../cn=anna.berg\0"
            byte[] photo = (byte[])clara.GetBinaryFieldValue("jpegPhoto");
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, photo.Take(2));
            Assert.Equal(141, photo.Length);

            // A contact without a picture attachment gives null, not an empty array.
            Assert.Null(contacts[1].GetBinaryFieldValue("jpegPhoto"));
            Assert.Equal("AAMkAnna-c4", contacts[3].GetFieldValue("Id")); // no PidTagEntryId: the EWS id

            // A document attached before the picture is not the photo.
            IECOMContact hotline = Import(Open(Auth("Winter-2024", "", null, "support@example.test")))[0];
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, (byte[])hotline.GetBinaryFieldValue("jpegPhoto"));
        }

        // Subtree: the configured folder, then every contacts folder below it, also under a mail folder.
        [Fact]
        public void SubtreeImportsTheConfiguredFolderAndTheContactsFoldersBelowIt()
        {
            // With subtree="1" the Partners folder and the contacts folder below it give two
            // names, and without the attribute only the folder itself is read.
            Assert.Equal("Georg Hahn,Ida Keller", Names(Import(Open(Auth("Sommer-2024", "<folderid subtree=\"1\">AAMkAnna-partners</folderid>")))));
            Assert.Equal("Georg Hahn", Names(Import(Open(Auth("Sommer-2024", "<folderid>AAMkAnna-partners</folderid>")))));

            // Without a folder id the subtree starts at the Contacts folder.
            Assert.Equal("Clara Vogel,David Roth,Eva Lindner,Felix Braun,Georg Hahn,Ida Keller",
                Names(Import(Open(Auth("Sommer-2024", "<folderid subtree=\"1\"></folderid>")))));

            // A subtree run left after its first contact does not hand its folders to the next run.
            IECOMContact first;
            // This run is left open after one contact, yet the next run below still reads only its
            // own folder.
            Open(Auth("Sommer-2024", "<folderid subtree=\"1\">AAMkAnna-partners</folderid>")).GetContactFirst(out first);
            Assert.Equal("Georg Hahn", Names(Import(Open(Auth("Sommer-2024", "<folderid>AAMkAnna-partners</folderid>")))));
        }

        // 160 contacts take three pages of 75.
        [Fact]
        public void PagesThroughAFolderLargerThanOnePage()
        {
            string path = Path.Combine(Path.GetTempPath(), "ews-paging-" + Guid.NewGuid().ToString("N") + ".xml");
            // The 160 contacts need three requests: 75, then 75, then 10.
            string contacts = string.Concat(Enumerable.Range(1, 160).Select(i => $"<contact Id='p{i}'><DisplayName>P{i}</DisplayName></contact>"));
            File.WriteAllText(path, "<exchange><mailbox address='pager@example.test' password='pw'><folder Id='r' wk='Root'>"
                + $"<folder Id='t' wk='MsgFolderRoot'><folder Id='c' wk='Contacts' FolderClass='IPF.Contact'>{contacts}</folder></folder></folder></mailbox></exchange>");
            try
            {
                // All 160 arrive in document order across the page boundaries.
                Assert.Equal(string.Join(",", Enumerable.Range(1, 160).Select(i => "P" + i)), Names(Import(Open(Auth("pw", "", path, "pager@example.test")))));
            }
            finally
            {
                File.Delete(path);
            }
        }

        // The 2010 SP2 keys come with the connected server version.
        [Fact]
        public void GetAttributesListsTheKeysThatGetFieldValueAnswers()
        {
            dynamic srv = Open(Auth("Sommer-2024"));
            string xml;
            // GetAttributes answers 0 and an XML of Attribute/Key entries, and it is called after
            // the connection is open.
            Assert.Equal(0, srv.GetAttributes(out xml));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            var keys = doc.SelectNodes("/Attributes/Attribute/Key").Cast<XmlNode>().Select(n => n.InnerText).ToList();
            Assert.Contains("Alias", keys);
            IECOMContact clara = Import(srv)[0];
            // Only advertised keys are read, so four values in the result show that all four keys
            // are listed for this server.
            Assert.Equal("Hamburg|Germany|+49 40 5550102|2", string.Join("|",
                new[] { "HomeAddressCity", "BusinessAddressCountryOrRegion", "AssistantPhone", "FileAsMapping" }.Where(keys.Contains).Select(clara.GetFieldValue)));
        }

        [Fact]
        public void Errors_WrongPasswordMissingUriAndNextBeforeFirst()
        {
            dynamic srv = new EWSContactSrv();
            string error;
            // The plug-in is not opened first; a wrong password yields eFAILED and the server's
            // 401 text in GetLastError.
            Assert.Equal("eFAILED", srv.OpenSourceDatabase("", Auth("Winter-2024")).ToString());
            srv.GetLastError(out error);
            Assert.Contains("(401) Unauthorized", error);

            Assert.Equal("eFAILED", srv.OpenSourceDatabase("", Auth("Sommer-2024", "", "")).ToString());
            srv.GetLastError(out error);
            // Without a uri the plug-in falls back to autodiscover, which fails in this setup.
            Assert.StartsWith("The Autodiscover service couldn't be located.", error);

            srv = Open(Auth("Sommer-2024"));
            IECOMContact contact;
            // GetContactNext called before GetContactFirst fails instead of answering eFALSE.
            Assert.Equal("eFAILED", srv.GetContactNext(out contact).ToString());
        }

        private static XmlDocument Xml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        /// <summary>
        /// Every selected node has to carry the attribute; a node without it throws a
        /// NullReferenceException here.
        /// </summary>
        private static string Attr(XmlDocument doc, string xpath, string attribute) =>
            string.Join(",", doc.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.Attributes[attribute].Value));

        // The message folder root, the shared mailboxes (Common Views links, or autodiscover's alternate
        // mailboxes) and the public folders; the hidden folder only with showhidden.
        [Fact]
        public void GetContactFolderListsTheStoresAndTheirFolders()
        {
            dynamic srv = Open(Auth("Sommer-2024"));
            string xml;
            // With false the second store is AAMkBernd-top; with true it is AAMkSupport-top, and
            // the first and last stores stay the same.
            Assert.Equal(0, srv.GetContactFolder(false, out xml));
            XmlDocument doc = Xml(xml);
            Assert.Equal("All Message Stores", doc.DocumentElement.Attributes["name"].Value);
            Assert.Equal("AAMkAnna-top,AAMkBernd-top,AAMkPublic-root", Attr(doc, "/folder/folder", "id"));
            Assert.Equal("anna.berg@example.test,Bernd Kraus,anna.berg@example.test", Attr(doc, "/folder/folder", "owner"));
            Assert.Equal("Inbox,Contacts", Attr(doc, "/folder/folder[1]/folder", "name"));
            // children counts only the visible subfolders, so the hidden Sync Issues folder is not
            // included.
            Assert.Equal("2", Attr(doc, "/folder/folder[1]", "children"));

            Assert.Equal(0, srv.GetContactFolder(true, out xml));
            Assert.Equal("AAMkAnna-top,AAMkSupport-top,AAMkPublic-root", Attr(Xml(xml), "/folder/folder", "id"));

            // showhidden is read from the logging element of the auth XML, so it takes a new open
            // to apply.
            srv = Open(Auth("Sommer-2024", "<logging showhidden=\"1\"/>"));
            Assert.Equal(0, srv.GetContactFolder(false, out xml));
            Assert.Equal("Inbox,Contacts,Sync Issues", Attr(Xml(xml), "/folder/folder[1]/folder", "name"));
        }

        // A folder id gives the path from the root with the folder's subfolders; a name gives that mailbox's folders.
        [Fact]
        public void GetFolderByIDGivesThePathOrTheMailbox()
        {
            dynamic srv = Open(Auth("Sommer-2024"));
            string xml;
            Assert.Equal(0, srv.GetFolderByID("AAMkAnna-partners", out xml));
            XmlDocument doc = Xml(xml);
            // The chain runs from the root down to the folder, followed by its one subfolder.
            Assert.Equal("All Message Stores,Top of Information Store,Contacts,Partners,Archive", Attr(doc, "//folder", "name"));
            Assert.Equal("1", Attr(doc, "//folder[@id='AAMkAnna-partners']", "children"));

            // A value that is not a folder id is taken as a mailbox name, and the answer lists
            // that mailbox's folders with its owner address.
            Assert.Equal(0, srv.GetFolderByID("Bernd", out xml));
            doc = Xml(xml);
            Assert.Equal("bernd.kraus@example.test", doc.DocumentElement.Attributes["owner"].Value);
            Assert.Equal("AAMkBernd-calendar,AAMkBernd-contacts", Attr(doc, "/folder/folder", "id"));
        }

        [Fact]
        public void SetSelectedFolderImportsThatFolder()
        {
            dynamic srv = Open(Auth("Sommer-2024"));
            // The selected folder replaces the default Contacts folder for the next import.
            srv.SetSelectedFolder("AAMkBernd-contacts");
            Assert.Equal("Jonas Weber", Names(Import(srv)));
            // GetHostUrl gives back the uri that the auth XML supplied.
            Assert.Equal(new Uri(Mailbox).AbsoluteUri, srv.GetHostUrl());
        }

        [Fact]
        public void Errors_FolderCallsWithoutConnectionAnswerMinusOne()
        {
            dynamic srv = Open(Auth("Sommer-2024"));
            // After CloseSourceDatabase the folder calls return -1 and set the XML output to an
            // empty string.
            srv.CloseSourceDatabase();
            string xml;
            Assert.Equal(-1, srv.GetContactFolder(false, out xml));
            Assert.Equal("", xml);
            Assert.Equal(-1, srv.GetFolderByID("AAMkAnna-partners", out xml));
            Assert.Equal("", xml);
        }
    }
}
