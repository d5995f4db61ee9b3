/*
 * Stand-in: the EWS managed API (Microsoft.Exchange.WebServices.Data and .Autodiscover), which the
 * package registry does not serve, with only the types and members that EWSReplicator calls.
 * There is no Exchange server: ExchangeService.Url names a mailbox file (a file: URI, see
 * stubs/data/mailbox.xml) holding mailboxes with their folder trees, items, attachments and
 * alternate mailboxes; the mailboxes are also the directory that ResolveName searches. Every call
 * checks the credentials against the password of the user's mailbox first, as the server would.
 * Objects answer only the properties that the PropertySet of the call asked for.
 * Mailbox file: <exchange><mailbox address password DisplayName dn Tag0x0FFB><alternateMailbox/>
 * <folder Id wk DisplayName FolderClass Tag0x10F4> <contact|item Id associated> property elements
 * or attributes named as the schema definitions (Tag0x.... for extended properties, binary as hex),
 * <attachment Name>base64</attachment>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Serves EWS calls from an XML mailbox file that ExchangeService loads on first use and caches
    /// by path in a static table, which every service and AutodiscoverService share. Each call
    /// turns its folder or item ids into elements of that file and wraps them in a Folder,
    /// ContactsFolder, Item or Contact, chosen by element name or folder class. Load then copies
    /// into the object only the properties its PropertySet names, converting each from the
    /// element's text in Read. Attachment bytes are decoded when ItemSchema.Attachments is loaded,
    /// but Content stays null until GetAttachments copies them in. The server version, and each
    /// PropertyDefinition's version, are stored but never change a result.
    /// </summary>
    public enum ExchangeVersion { Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013, Exchange2013_SP1 }
    public enum WellKnownFolderName { Root, MsgFolderRoot, Contacts, PublicFoldersRoot }
    [Flags] public enum TraceFlags { EwsRequest = 1, EwsResponse = 2, AutodiscoverConfiguration = 4 }
    public enum BasePropertySet { IdOnly, FirstClassProperties }
    public enum BodyType { Text }
    public enum FolderTraversal { Shallow }
    public enum ItemTraversal { Shallow, Associated }
    public enum OffsetBasePoint { Beginning }
    public enum ResolveNameSearchLocation { DirectoryOnly }
    public enum ServiceResult { Success, Error }
    public enum MapiPropertyType { Boolean, String, Binary, Long }
    public enum PhoneNumberKey { AssistantPhone, BusinessFax, BusinessPhone, BusinessPhone2, Callback, CarPhone, CompanyMainPhone, HomeFax, HomePhone, HomePhone2, Isdn, MobilePhone, OtherFax, OtherTelephone, Pager, PrimaryPhone, RadioPhone, Telex, TtyTddPhone }
    public enum PhysicalAddressKey { Business, Home, Other }
    public enum EmailAddressKey { EmailAddress1, EmailAddress2, EmailAddress3 }
    public enum ImAddressKey { ImAddress1, ImAddress2, ImAddress3 }
    public enum FileAsMapping { None, Surname, SurnameCommaGivenName, GivenNameSpaceSurname, Company }
    public enum PhysicalAddressIndex { None, Business, Home, Other }

    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public class AutodiscoverLocalException : Exception
    {
        public AutodiscoverLocalException(string message) : base(message) { }
    }

    /// <summary>The request did not reach EWS (here: the credentials were refused).</summary>
    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message) : base(message) { }
    }

    /// <summary>EWS answered the request with an error.</summary>
    public class ServiceResponseException : Exception
    {
        public ServiceResponseException(string message) : base(message) { }
    }

    public abstract class PropertyDefinitionBase
    {
        internal readonly string name;
        internal readonly Type type;

        internal PropertyDefinitionBase(string name, Type type, ExchangeVersion version)
        {
            this.name = name;
            this.type = type;
            Version = version;
        }

        /// <summary>The first server version that knows the property.</summary>
        public ExchangeVersion Version { get; }

        public override string ToString() => name;
    }

    public class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(string name, Type type = null, ExchangeVersion version = ExchangeVersion.Exchange2007_SP1)
            : base(name, type ?? typeof(string), version) { }

        public string Name => name;
    }

    /// <summary>One entry of a contact's phone, address, e-mail or IM dictionary.</summary>
    public sealed class IndexedPropertyDefinition : PropertyDefinitionBase
    {
        internal readonly object key;
        internal readonly string part;

        internal IndexedPropertyDefinition(string name, object key, string part = null)
            : base(name, typeof(string), ExchangeVersion.Exchange2007_SP1)
        {
            this.key = key;
            this.part = part;
        }
    }

    public sealed class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public ExtendedPropertyDefinition(int tag, MapiPropertyType type)
            : base("Tag0x" + tag.ToString("X4"), type == MapiPropertyType.Boolean ? typeof(bool) : type == MapiPropertyType.Binary ? typeof(byte[]) : type == MapiPropertyType.Long ? typeof(int) : typeof(string), ExchangeVersion.Exchange2007_SP1) { }
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition Id = new PropertyDefinition("Id", typeof(ItemId));
        public static readonly PropertyDefinition Body = new PropertyDefinition("Body", typeof(MessageBody));
        public static readonly PropertyDefinition Attachments = new PropertyDefinition("Attachments", typeof(AttachmentCollection));
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName");
        public static readonly PropertyDefinition FolderClass = new PropertyDefinition("FolderClass");
        public static readonly PropertyDefinition ChildFolderCount = new PropertyDefinition("ChildFolderCount", typeof(int));
        public static readonly PropertyDefinition ParentFolderId = new PropertyDefinition("ParentFolderId", typeof(FolderId));
    }

    public static class ContactSchema
    {
        const ExchangeVersion SP2 = ExchangeVersion.Exchange2010_SP2;
        static PropertyDefinition P(string name, Type type = null, ExchangeVersion version = ExchangeVersion.Exchange2007_SP1) => new PropertyDefinition(name, type, version);
        static IndexedPropertyDefinition I(object key) => new IndexedPropertyDefinition(key.ToString(), key);
        static IndexedPropertyDefinition A(PhysicalAddressKey key, string part) => new IndexedPropertyDefinition(key + "Address" + part, key, part);

        public static readonly PropertyDefinition DisplayName = P("DisplayName"), GivenName = P("GivenName"), MiddleName = P("MiddleName"),
            Surname = P("Surname"), Initials = P("Initials"), NickName = P("NickName"), Generation = P("Generation"), FileAs = P("FileAs"),
            FileAsMapping = P("FileAsMapping", typeof(FileAsMapping)), CompleteName = P("CompleteName", typeof(CompleteName)),
            CompanyName = P("CompanyName"), Companies = P("Companies", typeof(StringList)), Department = P("Department"),
            JobTitle = P("JobTitle"), Profession = P("Profession"), Manager = P("Manager"), AssistantName = P("AssistantName"),
            OfficeLocation = P("OfficeLocation"), BusinessHomePage = P("BusinessHomePage"), Birthday = P("Birthday", typeof(DateTime)),
            WeddingAnniversary = P("WeddingAnniversary", typeof(DateTime)), SpouseName = P("SpouseName"),
            Children = P("Children", typeof(StringList)), Mileage = P("Mileage"), ContactSource = P("ContactSource"),
            HasPicture = P("HasPicture", typeof(bool)), PostalAddressIndex = P("PostalAddressIndex", typeof(PhysicalAddressIndex)),
            PhoneNumbers = P("PhoneNumbers"), PhysicalAddresses = P("PhysicalAddresses"), EmailAddresses = P("EmailAddresses"),
            ImAddresses = P("ImAddresses"),
            Alias = P("Alias", null, SP2), DirectoryId = P("DirectoryId", null, SP2), DirectReports = P("DirectReports", null, SP2),
            ManagerMailbox = P("ManagerMailbox", null, SP2), MSExchangeCertificate = P("MSExchangeCertificate", typeof(byte[]), SP2),
            Notes = P("Notes", null, SP2), PhoneticFirstName = P("PhoneticFirstName", null, SP2), PhoneticFullName = P("PhoneticFullName", null, SP2),
            PhoneticLastName = P("PhoneticLastName", null, SP2), Photo = P("Photo", typeof(byte[]), SP2),
            UserSMIMECertificate = P("UserSMIMECertificate", typeof(byte[]), SP2);

        public static readonly IndexedPropertyDefinition AssistantPhone = I(PhoneNumberKey.AssistantPhone), BusinessFax = I(PhoneNumberKey.BusinessFax),
            BusinessPhone = I(PhoneNumberKey.BusinessPhone), BusinessPhone2 = I(PhoneNumberKey.BusinessPhone2), Callback = I(PhoneNumberKey.Callback),
            CarPhone = I(PhoneNumberKey.CarPhone), CompanyMainPhone = I(PhoneNumberKey.CompanyMainPhone), HomeFax = I(PhoneNumberKey.HomeFax),
            HomePhone = I(PhoneNumberKey.HomePhone), HomePhone2 = I(PhoneNumberKey.HomePhone2), Isdn = I(PhoneNumberKey.Isdn),
            MobilePhone = I(PhoneNumberKey.MobilePhone), OtherFax = I(PhoneNumberKey.OtherFax), OtherTelephone = I(PhoneNumberKey.OtherTelephone),
            Pager = I(PhoneNumberKey.Pager), PrimaryPhone = I(PhoneNumberKey.PrimaryPhone), RadioPhone = I(PhoneNumberKey.RadioPhone),
            Telex = I(PhoneNumberKey.Telex), TtyTddPhone = I(PhoneNumberKey.TtyTddPhone),
            EmailAddress1 = I(EmailAddressKey.EmailAddress1), EmailAddress2 = I(EmailAddressKey.EmailAddress2), EmailAddress3 = I(EmailAddressKey.EmailAddress3),
            ImAddress1 = I(ImAddressKey.ImAddress1), ImAddress2 = I(ImAddressKey.ImAddress2), ImAddress3 = I(ImAddressKey.ImAddress3),
            BusinessAddressStreet = A(PhysicalAddressKey.Business, "Street"), BusinessAddressCity = A(PhysicalAddressKey.Business, "City"),
            BusinessAddressState = A(PhysicalAddressKey.Business, "State"), BusinessAddressPostalCode = A(PhysicalAddressKey.Business, "PostalCode"),
            BusinessAddressCountryOrRegion = A(PhysicalAddressKey.Business, "CountryOrRegion"),
            HomeAddressStreet = A(PhysicalAddressKey.Home, "Street"), HomeAddressCity = A(PhysicalAddressKey.Home, "City"),
            HomeAddressState = A(PhysicalAddressKey.Home, "State"), HomeAddressPostalCode = A(PhysicalAddressKey.Home, "PostalCode"),
            HomeAddressCountryOrRegion = A(PhysicalAddressKey.Home, "CountryOrRegion"),
            OtherAddressStreet = A(PhysicalAddressKey.Other, "Street"), OtherAddressCity = A(PhysicalAddressKey.Other, "City"),
            OtherAddressState = A(PhysicalAddressKey.Other, "State"), OtherAddressPostalCode = A(PhysicalAddressKey.Other, "PostalCode"),
            OtherAddressCountryOrRegion = A(PhysicalAddressKey.Other, "CountryOrRegion");
    }

    public sealed class PropertySet
    {
        internal readonly BasePropertySet basis;
        internal readonly List<PropertyDefinitionBase> extra = new List<PropertyDefinitionBase>();

        public PropertySet() : this(BasePropertySet.IdOnly) { }

        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
        {
            basis = basePropertySet;
            extra.AddRange(additionalProperties);
        }

        public BodyType? RequestedBodyType { get; set; }

        public void Add(PropertyDefinitionBase property) => extra.Add(property);
    }

    public sealed class FolderView
    {
        internal readonly int pageSize;

        public FolderView(int pageSize) { this.pageSize = pageSize; }

        public PropertySet PropertySet { get; set; }
        public FolderTraversal Traversal { get; set; }
    }

    public sealed class ItemView
    {
        internal readonly int pageSize, offset;

        public ItemView(int pageSize, int offset = 0, OffsetBasePoint offsetBasePoint = OffsetBasePoint.Beginning)
        {
            this.pageSize = pageSize;
            this.offset = offset;
        }

        public PropertySet PropertySet { get; set; }
        public ItemTraversal Traversal { get; set; }
    }

    public abstract class SearchFilter
    {
        internal abstract bool Matches(ServiceObject o);

        public sealed class IsEqualTo : SearchFilter
        {
            readonly PropertyDefinitionBase property;
            readonly object value;

            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value)
            {
                property = propertyDefinition;
                this.value = value;
            }

            internal override bool Matches(ServiceObject o) => Equals(o.Read(property), value);
        }

        public sealed class Exists : SearchFilter
        {
            readonly PropertyDefinitionBase property;

            public Exists(PropertyDefinitionBase propertyDefinition) { property = propertyDefinition; }

            internal override bool Matches(ServiceObject o) => o.Read(property) != null;
        }
    }

    public sealed class Mailbox
    {
        internal readonly string address;

        public Mailbox(string smtpAddress) { address = smtpAddress; }
    }

    /// <summary>A folder by its unique id, or a well-known folder of the user's or another mailbox.</summary>
    public sealed class FolderId
    {
        internal readonly string uniqueId;
        internal readonly WellKnownFolderName folderName;
        internal readonly Mailbox mailbox;

        public FolderId(string uniqueId) { this.uniqueId = uniqueId; }

        public FolderId(WellKnownFolderName folderName, Mailbox mailbox)
        {
            this.folderName = folderName;
            this.mailbox = mailbox;
        }

        public static implicit operator FolderId(string uniqueId) => new FolderId(uniqueId);

        public static implicit operator FolderId(WellKnownFolderName folderName) => new FolderId(folderName, null);

        public override string ToString() => uniqueId ?? folderName.ToString().ToLowerInvariant();
    }

    public sealed class ItemId
    {
        internal ItemId(string uniqueId) { UniqueId = uniqueId; }

        public string UniqueId { get; }

        public override bool Equals(object obj) => obj is ItemId other && other.UniqueId == UniqueId;

        public override int GetHashCode() => UniqueId.GetHashCode();

        public override string ToString() => UniqueId;
    }

    public sealed class EmailAddress
    {
        public string Address { get; internal set; }
    }

    public sealed class PhysicalAddressEntry
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string CountryOrRegion { get; set; }
        public string PostalCode { get; set; }
    }

    public sealed class DictionaryProperty<TKey, TValue>
    {
        internal readonly Dictionary<TKey, TValue> entries = new Dictionary<TKey, TValue>();

        public bool TryGetValue(TKey key, out TValue value) => entries.TryGetValue(key, out value);
    }

    public sealed class MessageBody
    {
        public string Text { get; internal set; }
    }

    public sealed class StringList : List<string>
    {
        internal StringList(IEnumerable<string> strings) : base(strings) { }
    }

    public sealed class CompleteName
    {
        public string Title { get; internal set; }
        public string GivenName { get; internal set; }
        public string MiddleName { get; internal set; }
        public string Surname { get; internal set; }
        public string Suffix { get; internal set; }
        public string Initials { get; internal set; }
        public string FullName { get; internal set; }
        public string NickName { get; internal set; }
        public string YomiGivenName { get; internal set; }
        public string YomiSurname { get; internal set; }
    }

    public abstract class Attachment
    {
        public string Name { get; internal set; }
    }

    public sealed class FileAttachment : Attachment
    {
        internal byte[] stored;

        /// <summary>Null until ExchangeService.GetAttachments has loaded it.</summary>
        public byte[] Content { get; internal set; }
    }

    public sealed class AttachmentCollection : IEnumerable<Attachment>
    {
        internal readonly List<Attachment> list = new List<Attachment>();

        public FileAttachment AddFileAttachment(string name, byte[] content)
        {
            FileAttachment attachment = new FileAttachment { Name = name, Content = content };
            list.Add(attachment);
            return attachment;
        }

        public IEnumerator<Attachment> GetEnumerator() => list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
    }

    /// <summary>A folder or item read from the mailbox file; it keeps only the properties it was asked for.</summary>
    public abstract class ServiceObject
    {
        internal readonly ExchangeService service;
        internal XElement src;
        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        internal ServiceObject(ExchangeService service) { this.service = service; }

        internal abstract IEnumerable<PropertyDefinitionBase> FirstClass { get; }

        public bool TryGetProperty(PropertyDefinitionBase propertyDefinition, out object propertyValue)
            => loaded.TryGetValue(propertyDefinition.name, out propertyValue) && propertyValue != null;

        internal object Get(PropertyDefinitionBase property)
        {
            if (!loaded.TryGetValue(property.name, out object value))
                throw new InvalidOperationException("You must load or assign this property before you can read its value.");
            return value;
        }

        internal void Load(PropertySet propertySet)
        {
            propertySet = propertySet ?? new PropertySet(BasePropertySet.FirstClassProperties);
            IEnumerable<PropertyDefinitionBase> properties = propertySet.basis == BasePropertySet.FirstClassProperties ? FirstClass.Concat(propertySet.extra) : propertySet.extra;
            foreach (PropertyDefinitionBase property in properties)
            {
                if (property is IndexedPropertyDefinition indexed)
                    (this as Contact)?.Fill(indexed);
                else
                    loaded[property.name] = Read(property);
            }
        }

        /// <summary>The property's value in the mailbox file, or null when the object has none.</summary>
        internal virtual object Read(PropertyDefinitionBase property)
        {
            string text = Raw(property.name);
            Type type = property.type;
            if (text == null || type == typeof(string))
                return text;
            if (type == typeof(bool))
                return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (type == typeof(int))
                return int.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(byte[]))
                return Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(2 * i, 2), 16)).ToArray();
            if (type == typeof(MessageBody))
                return new MessageBody { Text = text };
            if (type == typeof(StringList))
                return new StringList(text.Split(','));
            return type.IsEnum ? Enum.Parse(type, text) : null;
        }

        /// <summary>An attribute or child element of the object; the store entry id is the mailbox's.</summary>
        internal string Raw(string name)
        {
            return (string)src.Attribute(name) ?? (string)src.Element(name)
                ?? (name == "Tag0x0FFB" ? (string)src.AncestorsAndSelf("mailbox").FirstOrDefault()?.Attribute(name) : null);
        }

        internal static IEnumerable<PropertyDefinitionBase> Schema(Type schema)
            => schema.GetFields().Select(f => f.GetValue(null)).OfType<PropertyDefinitionBase>();
    }

    public class Folder : ServiceObject
    {
        public Folder(ExchangeService service) : base(service) { }

        internal override IEnumerable<PropertyDefinitionBase> FirstClass => Schema(typeof(FolderSchema));

        public FolderId Id { get; internal set; }
        public string DisplayName => (string)Get(FolderSchema.DisplayName);
        public string FolderClass => (string)Get(FolderSchema.FolderClass);
        public int ChildFolderCount => (int)Get(FolderSchema.ChildFolderCount);
        public FolderId ParentFolderId => (FolderId)Get(FolderSchema.ParentFolderId);

        public static Folder Bind(ExchangeService service, FolderId id) => Bind(service, id, null);

        public static Folder Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            Folder folder = service.NewFolder(service.FolderElement(id));
            folder.Load(propertySet);
            return folder;
        }

        public FindItemsResults<Item> FindItems(SearchFilter searchFilter, ItemView view) => service.FindItems(Id, searchFilter, view);

        internal override object Read(PropertyDefinitionBase property)
        {
            if (property == FolderSchema.ChildFolderCount)
                return src.Elements("folder").Count();
            if (property == FolderSchema.ParentFolderId) // the top folder of a tree is its own parent
                return new FolderId((string)(src.Parent.Name == "folder" ? src.Parent : src).Attribute("Id"));
            return base.Read(property);
        }
    }

    public class ContactsFolder : Folder
    {
        public ContactsFolder(ExchangeService service) : base(service) { }

        public static new ContactsFolder Bind(ExchangeService service, FolderId id)
            => Folder.Bind(service, id) as ContactsFolder ?? throw new ServiceResponseException("The folder is not a contacts folder.");
    }

    public class Item : ServiceObject
    {
        internal Item(ExchangeService service) : base(service) { }

        internal override IEnumerable<PropertyDefinitionBase> FirstClass => Schema(typeof(ItemSchema));

        public ItemId Id { get; internal set; }

        /// <summary>Empty unless ItemSchema.Attachments was loaded; the contents come from GetAttachments.</summary>
        public AttachmentCollection Attachments { get; } = new AttachmentCollection();

        public byte[] StoreEntryId => (byte[])Read(new ExtendedPropertyDefinition(0x0FFB, MapiPropertyType.Binary));

        internal override object Read(PropertyDefinitionBase property)
        {
            if (property == ItemSchema.Id)
                return Id;
            if (property != ItemSchema.Attachments)
                return base.Read(property);
            Attachments.list.Clear();
            foreach (XElement attachment in src.Elements("attachment"))
                Attachments.list.Add(new FileAttachment { Name = (string)attachment.Attribute("Name"), stored = Convert.FromBase64String(attachment.Value) });
            return Attachments;
        }
    }

    public class Contact : Item
    {
        internal Contact(ExchangeService service) : base(service) { }

        internal override IEnumerable<PropertyDefinitionBase> FirstClass => base.FirstClass.Concat(Schema(typeof(ContactSchema)));

        public string DisplayName => (string)Get(ContactSchema.DisplayName);
        public DictionaryProperty<PhoneNumberKey, string> PhoneNumbers { get; } = new DictionaryProperty<PhoneNumberKey, string>();
        public DictionaryProperty<PhysicalAddressKey, PhysicalAddressEntry> PhysicalAddresses { get; } = new DictionaryProperty<PhysicalAddressKey, PhysicalAddressEntry>();
        public DictionaryProperty<EmailAddressKey, EmailAddress> EmailAddresses { get; } = new DictionaryProperty<EmailAddressKey, EmailAddress>();
        public DictionaryProperty<ImAddressKey, string> ImAddresses { get; } = new DictionaryProperty<ImAddressKey, string>();

        /// <summary>The directory's photo of a directory contact; store contacts have none.</summary>
        public byte[] DirectoryPhoto => null;

        internal void Fill(IndexedPropertyDefinition indexed)
        {
            string text = Raw(indexed.name);
            if (text == null)
                return;
            switch (indexed.key)
            {
                case PhoneNumberKey key: PhoneNumbers.entries[key] = text; break;
                case EmailAddressKey key: EmailAddresses.entries[key] = new EmailAddress { Address = text }; break;
                case ImAddressKey key: ImAddresses.entries[key] = text; break;
                case PhysicalAddressKey key:
                    if (!PhysicalAddresses.entries.TryGetValue(key, out PhysicalAddressEntry entry))
                        PhysicalAddresses.entries[key] = entry = new PhysicalAddressEntry();
                    typeof(PhysicalAddressEntry).GetProperty(indexed.part).SetValue(entry, text);
                    break;
            }
        }

        internal override object Read(PropertyDefinitionBase property)
        {
            if (property == ContactSchema.HasPicture)
                return src.Elements("attachment").Any(a => ((string)a.Attribute("Name") ?? "").StartsWith("ContactPicture"));
            if (property != ContactSchema.CompleteName)
                return base.Read(property);
            return new CompleteName
            {
                Title = Raw("Title"), GivenName = Raw("GivenName"), MiddleName = Raw("MiddleName"), Surname = Raw("Surname"),
                Suffix = Raw("Generation"), Initials = Raw("Initials"), FullName = Raw("DisplayName"), NickName = Raw("NickName"),
                YomiGivenName = Raw("PhoneticFirstName"), YomiSurname = Raw("PhoneticLastName")
            };
        }
    }

    public sealed class FindFoldersResults : IEnumerable<Folder>
    {
        public Collection<Folder> Folders { get; } = new Collection<Folder>();

        public IEnumerator<Folder> GetEnumerator() => Folders.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => Folders.GetEnumerator();
    }

    public sealed class FindItemsResults<TItem> : IEnumerable<TItem> where TItem : Item
    {
        public Collection<TItem> Items { get; } = new Collection<TItem>();

        /// <summary>True when items follow after this page.</summary>
        public bool MoreAvailable { get; internal set; }

        public IEnumerator<TItem> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }

    public sealed class ServiceResponseCollection<TResponse> : List<TResponse>
    {
        public ServiceResult OverallResult { get; internal set; }
    }

    public sealed class GetItemResponse
    {
        public Item Item { get; internal set; }
    }

    public sealed class NameResolution
    {
        public EmailAddress Mailbox { get; internal set; }
        public Contact Contact { get; internal set; }
    }

    public sealed class NameResolutionCollection : List<NameResolution> { }

    public sealed class ExchangeService
    {
        /// <summary>Every mailbox file opened in this process, by path; autodiscover answers from these.</summary>
        static readonly Dictionary<string, XDocument> files = new Dictionary<string, XDocument>();

        public ExchangeService(ExchangeVersion requestedServerVersion) { RequestedServerVersion = requestedServerVersion; }

        public ExchangeVersion RequestedServerVersion { get; }
        /// <summary>
        /// The request-id, latency, SCP lookup, pre-authentication and culture settings are only
        /// stored in this stub; the library applies them to the HTTP requests it sends or, for SCP
        /// lookup, to autodiscover.
        /// </summary>
        public bool ReturnClientRequestId { get; set; }
        public string ClientRequestId { get; set; }
        public bool SendClientLatencies { get; set; }
        public bool EnableScpLookup { get; set; }
        public bool PreAuthenticate { get; set; }
        /// <summary>
        /// In this stub only AutodiscoverUrl writes to the listener, whereas the library also
        /// traces each EWS request and response when EwsRequest or EwsResponse is set.
        /// </summary>
        public ITraceListener TraceListener { get; set; }
        public TraceFlags TraceFlags { get; set; }
        public bool TraceEnabled { get; set; }
        public NetworkCredential Credentials { get; set; }
        public CultureInfo PreferredCulture { get; set; }

        /// <summary>The mailbox file, as a file: URI.</summary>
        public Uri Url { get; set; }

        /// <summary>No autodiscover endpoint serves this machine: the mailbox file is found only through Url.</summary>
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            if (TraceEnabled && (TraceFlags & TraceFlags.AutodiscoverConfiguration) != 0)
                TraceListener?.Trace("AutodiscoverConfiguration", new XElement("Trace", new XAttribute("Tag", "AutodiscoverConfiguration"),
                    "No Autodiscover endpoint answered for the domain " + emailAddress.Substring(emailAddress.IndexOf('@') + 1) + ".").ToString());
            // Thrown on every call in this stub, so Url is never filled in here and callers must
            // set it themselves; the library probes the domain's autodiscover endpoints and sets
            // Url when one answers.
            throw new AutodiscoverLocalException("The Autodiscover service couldn't be located.");
        }

        /// <summary>Opens the mailbox file and returns the user's mailbox once the credentials match it.</summary>
        XElement User()
        {
            if (Url == null)
                throw new InvalidOperationException("The Url property on the ExchangeService object must be set.");
            XDocument doc;
            lock (files)
                if (!files.TryGetValue(Url.LocalPath, out doc))
                    files[Url.LocalPath] = doc = XDocument.Load(Url.LocalPath);
            return Authenticated(MailboxOf(doc.Root, Credentials?.UserName), Credentials);
        }

        /// <summary>The user's mailbox, once the credentials match its password; 401 otherwise.</summary>
        internal static XElement Authenticated(XElement user, NetworkCredential credentials)
        {
            if (user == null || (string)user.Attribute("password") != credentials.Password)
                throw new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.");
            return user;
        }

        static XElement MailboxOf(XElement organization, string address)
            => organization.Elements("mailbox").FirstOrDefault(m => string.Equals((string)m.Attribute("address"), address, StringComparison.OrdinalIgnoreCase));

        /// <summary>The mailbox of that address in any mailbox file opened so far.</summary>
        internal static XElement Directory(string address)
        {
            lock (files)
                return files.Values.Select(doc => MailboxOf(doc.Root, address)).FirstOrDefault(m => m != null);
        }

        internal XElement FolderElement(FolderId id)
        {
            XElement user = User();
            if (id.uniqueId != null)
                return user.Parent.Descendants("folder").FirstOrDefault(f => (string)f.Attribute("Id") == id.uniqueId)
                    ?? throw new ServiceResponseException("The specified folder could not be found in the store.");
            XElement mailbox = id.mailbox == null ? user : MailboxOf(user.Parent, id.mailbox.address)
                ?? throw new ServiceResponseException("The SMTP address has no mailbox associated with it.");
            return mailbox.Descendants("folder").FirstOrDefault(f => (string)f.Attribute("wk") == id.folderName.ToString())
                ?? throw new ServiceResponseException("The specified folder could not be found in the store.");
        }

        internal Folder NewFolder(XElement e)
        {
            Folder folder = ((string)e.Attribute("FolderClass") ?? "").StartsWith("IPF.Contact") ? new ContactsFolder(this) : new Folder(this);
            folder.src = e;
            folder.Id = new FolderId((string)e.Attribute("Id"));
            return folder;
        }

        Item NewItem(XElement e)
        {
            Item item = e.Name == "contact" ? new Contact(this) : new Item(this);
            item.src = e;
            item.Id = new ItemId((string)e.Attribute("Id"));
            return item;
        }

        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails)
        {
            NameResolutionCollection resolutions = new NameResolutionCollection();
            foreach (XElement mailbox in User().Parent.Elements("mailbox"))
            {
                // In this stub, a name matches any mailbox in the user's file whose address,
                // DisplayName or dn starts with it, and searchScope is ignored. A returned contact
                // has only DisplayName loaded, whereas the library's contact details carry the
                // directory's other contact properties too.
                if (!new[] { "address", "DisplayName", "dn" }.Any(a => ((string)mailbox.Attribute(a) ?? "").StartsWith(nameToResolve, StringComparison.OrdinalIgnoreCase)))
                    continue;
                Contact contact = null;
                if (returnContactDetails)
                {
                    contact = new Contact(this) { src = mailbox };
                    contact.Load(new PropertySet(BasePropertySet.IdOnly, ContactSchema.DisplayName));
                }
                resolutions.Add(new NameResolution { Mailbox = new EmailAddress { Address = (string)mailbox.Attribute("address") }, Contact = contact });
            }
            return resolutions;
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view) => FindFolders(parentFolderId, null, view);

        public FindFoldersResults FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            FindFoldersResults results = new FindFoldersResults();
            foreach (Folder folder in FolderElement(parentFolderId).Elements("folder").Select(NewFolder))
            {
                if ((searchFilter == null || searchFilter.Matches(folder)) && results.Folders.Count < view.pageSize)
                {
                    folder.Load(view.PropertySet);
                    results.Folders.Add(folder);
                }
            }
            return results;
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view) => FindItems(parentFolderId, null, view);

        /// <summary>One page of the folder's items (or of its associated items), from the view's offset.</summary>
        internal FindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ItemView view)
        {
            bool associated = view.Traversal == ItemTraversal.Associated;
            List<Item> all = FolderElement(parentFolderId).Elements().Where(e => (e.Name == "contact" || e.Name == "item") && ((string)e.Attribute("associated") == "1") == associated)
                .Select(NewItem).Where(i => searchFilter == null || searchFilter.Matches(i)).ToList();
            FindItemsResults<Item> results = new FindItemsResults<Item>();
            foreach (Item item in all.Skip(view.offset).Take(view.pageSize))
            {
                item.Load(view.PropertySet);
                results.Items.Add(item);
            }
            results.MoreAvailable = view.offset + results.Items.Count < all.Count;
            return results;
        }

        public void LoadPropertiesForItems(IEnumerable<Item> items, PropertySet propertySet)
        {
            User();
            foreach (Item item in items)
                item.Load(propertySet);
        }

        public ServiceResponseCollection<GetItemResponse> BindToItems(IEnumerable<ItemId> itemIds, PropertySet propertySet)
        {
            XElement organization = User().Parent;
            ServiceResponseCollection<GetItemResponse> responses = new ServiceResponseCollection<GetItemResponse>();
            foreach (ItemId id in itemIds)
            {
                // In this stub, an id that no element carries makes First throw
                // InvalidOperationException, and OverallResult stays at its default of Success.
                // The library instead puts an error response for that item into the collection.
                Item item = NewItem(organization.Descendants().First(e => e.Name != "folder" && (string)e.Attribute("Id") == id.UniqueId));
                item.Load(propertySet);
                responses.Add(new GetItemResponse { Item = item });
            }
            return responses;
        }

        /// <summary>Loads the content of the file attachments.</summary>
        public ServiceResponseCollection<Attachment> GetAttachments(Attachment[] attachments, BodyType? bodyType, IEnumerable<PropertyDefinitionBase> additionalProperties)
        {
            User();
            ServiceResponseCollection<Attachment> responses = new ServiceResponseCollection<Attachment>();
            // In this stub, bodyType and additionalProperties are ignored and only file
            // attachments are loaded. Any other kind is left out, which turns OverallResult into
            // Error. The library loads item attachments as well.
            foreach (FileAttachment attachment in attachments.OfType<FileAttachment>())
            {
                attachment.Content = attachment.stored;
                responses.Add(attachment);
            }
            responses.OverallResult = responses.Count == attachments.Length ? ServiceResult.Success : ServiceResult.Error;
            return responses;
        }
    }
}

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    using Microsoft.Exchange.WebServices.Data;

    public enum UserSettingName { AlternateMailboxes }

    /// <summary>Answers for the mailboxes of the files that an ExchangeService has opened in this process,
    /// once the credentials match the password of the user's mailbox there.</summary>
    public sealed class AutodiscoverService
    {
        public NetworkCredential Credentials { get; set; }

        public GetUserSettingsResponse GetUserSettings(string userSmtpAddress, params UserSettingName[] userSettingNames)
        {
            // The credentials are checked only against mailboxes in files that an ExchangeService
            // call has already loaded, so before any such call every request here fails as
            // unauthorized. The library asks the autodiscover server instead.
            ExchangeService.Authenticated(ExchangeService.Directory(Credentials?.UserName), Credentials);
            GetUserSettingsResponse response = new GetUserSettingsResponse();
            XElement mailbox = ExchangeService.Directory(userSmtpAddress);
            if (mailbox != null && userSettingNames.Contains(UserSettingName.AlternateMailboxes))
                response.Settings[UserSettingName.AlternateMailboxes] = new AlternateMailboxCollection
                {
                    Entries = mailbox.Elements("alternateMailbox").Select(a => new AlternateMailbox { DisplayName = (string)a.Attribute("DisplayName") }).ToList()
                };
            return response;
        }
    }

    public sealed class GetUserSettingsResponse
    {
        public IDictionary<UserSettingName, object> Settings { get; } = new Dictionary<UserSettingName, object>();
    }

    public sealed class AlternateMailboxCollection
    {
        public List<AlternateMailbox> Entries { get; internal set; }
    }

    public sealed class AlternateMailbox
    {
        public string DisplayName { get; internal set; }
    }
}
