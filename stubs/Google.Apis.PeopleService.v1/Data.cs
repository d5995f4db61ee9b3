/*
 * Stand-in for the People API client library's data classes (Google.Apis.PeopleService.v1.Data):
 * only the properties the plug-in reads, under the API's JSON names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Google.Apis.PeopleService.v1.Data
{
    /// <summary>
    /// The library's response class also has TotalPeople and NextSyncToken; this stub has neither,
    /// so those JSON fields are dropped on deserialization.
    /// </summary>
    public class ListConnectionsResponse
    {
        [JsonProperty("connections")] public virtual IList<Person> Connections { get; set; }
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
        [JsonProperty("totalItems")] public virtual int? TotalItems { get; set; }
    }

    public class Person
    {
        [JsonProperty("resourceName")] public virtual string ResourceName { get; set; }
        [JsonProperty("metadata")] public virtual PersonMetadata Metadata { get; set; }
        [JsonProperty("names")] public virtual IList<Name> Names { get; set; }
        [JsonProperty("addresses")] public virtual IList<Address> Addresses { get; set; }
        [JsonProperty("phoneNumbers")] public virtual IList<PhoneNumber> PhoneNumbers { get; set; }
        [JsonProperty("emailAddresses")] public virtual IList<EmailAddress> EmailAddresses { get; set; }
        [JsonProperty("sipAddresses")] public virtual IList<SipAddress> SipAddresses { get; set; }
        [JsonProperty("urls")] public virtual IList<Url> Urls { get; set; }
        [JsonProperty("userDefined")] public virtual IList<UserDefined> UserDefined { get; set; }
        [JsonProperty("organizations")] public virtual IList<Organization> Organizations { get; set; }
        [JsonProperty("photos")] public virtual IList<Photo> Photos { get; set; }
    }

    public class PersonMetadata
    {
        [JsonProperty("sources")] public virtual IList<Source> Sources { get; set; }
    }

    public class Source
    {
        [JsonProperty("type")] public virtual string Type { get; set; }
        [JsonProperty("id")] public virtual string Id { get; set; }
    }

    public class Name
    {
        [JsonProperty("displayName")] public virtual string DisplayName { get; set; }
        [JsonProperty("givenName")] public virtual string GivenName { get; set; }
        [JsonProperty("familyName")] public virtual string FamilyName { get; set; }
    }

    public class Address
    {
        [JsonProperty("type")] public virtual string Type { get; set; }
        [JsonProperty("streetAddress")] public virtual string StreetAddress { get; set; }
        [JsonProperty("postalCode")] public virtual string PostalCode { get; set; }
        [JsonProperty("city")] public virtual string City { get; set; }
        [JsonProperty("region")] public virtual string Region { get; set; }
        [JsonProperty("country")] public virtual string Country { get; set; }
    }

    /// <summary>
    /// Unlike the library's PhoneNumber, which also has Value and FormattedType, this stub keeps
    /// only Type and CanonicalForm, so a number without a canonical form reaches the reader as
    /// null.
    /// </summary>
    public class PhoneNumber
    {
        [JsonProperty("type")] public virtual string Type { get; set; }
        [JsonProperty("canonicalForm")] public virtual string CanonicalForm { get; set; }
    }

    public class EmailAddress
    {
        [JsonProperty("value")] public virtual string Value { get; set; }
    }

    public class SipAddress
    {
        [JsonProperty("value")] public virtual string Value { get; set; }
    }

    public class Url
    {
        [JsonProperty("value")] public virtual string Value { get; set; }
    }

    public class UserDefined
    {
        [JsonProperty("value")] public virtual string Value { get; set; }
    }

    public class Organization
    {
        [JsonProperty("title")] public virtual string Title { get; set; }
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("department")] public virtual string Department { get; set; }
    }

    public class Photo
    {
        [JsonProperty("url")] public virtual string Url { get; set; }
        [JsonProperty("default")] public virtual bool? Default__ { get; set; }
    }
}
