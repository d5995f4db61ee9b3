/*
 * Stand-in for the People API client library (Google.Apis.PeopleService.v1): the service, the
 * people.connections.list request and nothing else, built on the served Google.Apis package.
 * The base address comes from the environment variable GOOGLE_PEOPLE_API_BASE_URI, default the
 * public https://people.googleapis.com/.
 */
using System;
using Google.Apis.Discovery;
using Google.Apis.PeopleService.v1.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.PeopleService.v1
{
    public class PeopleServiceService : BaseClientService
    {
        public const string BaseUriVariable = "GOOGLE_PEOPLE_API_BASE_URI";

        public PeopleServiceService(Initializer initializer) : base(initializer)
        {
            People = new PeopleResource(this);
        }

        public virtual PeopleResource People { get; }

        public override string Name => "people";

        public override string BaseUri
        {
            get
            {
                // The library's own BaseUri gives BaseUriOverride or the fixed public address;
                // consulting an environment variable between the two is this stub's addition.
                string uri = Environment.GetEnvironmentVariable(BaseUriVariable);
                return BaseUriOverride ?? (string.IsNullOrWhiteSpace(uri) ? "https://people.googleapis.com/" : uri);
            }
        }

        public override string BasePath => "";

        public override string BatchUri => BaseUri + "batch";

        public override string BatchPath => "batch";

        public override System.Collections.Generic.IList<string> Features => new string[0];
    }

    public class PeopleResource
    {
        public PeopleResource(IClientService service)
        {
            Connections = new ConnectionsResource(service);
        }

        public virtual ConnectionsResource Connections { get; }

        public class ConnectionsResource
        {
            private readonly IClientService service;

            public ConnectionsResource(IClientService service)
            {
                this.service = service;
            }

            /// <summary>Lists the connections of the person named by resourceName (only "people/me").</summary>
            public virtual ListRequest List(string resourceName)
            {
                return new ListRequest(service, resourceName);
            }

            public class ListRequest : ClientServiceRequest<ListConnectionsResponse>
            {
                public ListRequest(IClientService service, string resourceName) : base(service)
                {
                    ResourceName = resourceName;
                    InitParameters();
                }

                [RequestParameter("resourceName", RequestParameterType.Path)]
                public virtual string ResourceName { get; private set; }

                [RequestParameter("personFields", RequestParameterType.Query)]
                public virtual object PersonFields { get; set; }

                [RequestParameter("pageSize", RequestParameterType.Query)]
                public virtual int? PageSize { get; set; }

                [RequestParameter("pageToken", RequestParameterType.Query)]
                public virtual string PageToken { get; set; }

                [RequestParameter("sortOrder", RequestParameterType.Query)]
                public virtual SortOrderEnum? SortOrder { get; set; }

                public enum SortOrderEnum
                {
                    [StringValue("LAST_MODIFIED_ASCENDING")] LASTMODIFIEDASCENDING = 0,
                    [StringValue("LAST_MODIFIED_DESCENDING")] LASTMODIFIEDDESCENDING = 1,
                    [StringValue("FIRST_NAME_ASCENDING")] FIRSTNAMEASCENDING = 2,
                    [StringValue("LAST_NAME_ASCENDING")] LASTNAMEASCENDING = 3,
                }

                public override string MethodName => "list";

                public override string HttpMethod => "GET";

                public override string RestPath => "v1/{+resourceName}/connections";

                protected override void InitParameters()
                {
                    // The library's ListRequest also registers requestSyncToken, syncToken,
                    // sources and requestMask.includeField; this stub registers only these five,
                    // so those other parameters cannot be set or sent.
                    base.InitParameters();
                    RequestParameters.Add("resourceName", new Parameter { Name = "resourceName", IsRequired = true, ParameterType = "path", Pattern = @"^people/[^/]+$" });
                    RequestParameters.Add("personFields", new Parameter { Name = "personFields", IsRequired = false, ParameterType = "query" });
                    RequestParameters.Add("pageSize", new Parameter { Name = "pageSize", IsRequired = false, ParameterType = "query" });
                    RequestParameters.Add("pageToken", new Parameter { Name = "pageToken", IsRequired = false, ParameterType = "query" });
                    RequestParameters.Add("sortOrder", new Parameter { Name = "sortOrder", IsRequired = false, ParameterType = "query" });
                }
            }
        }
    }
}
