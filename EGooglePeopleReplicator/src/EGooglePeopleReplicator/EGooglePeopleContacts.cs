/*
 * Pages through the signed-in user's Google contacts with the People API and serves them by
 * absolute index, wrapping each as an EGooglePeopleContact. Only one page of connections is held
 * at a time; reaching another page walks forward with page tokens or restarts from the first page,
 * and each fetched page's photos are downloaded into the shared EGooglePeopleImages cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Google.Apis.Auth.OAuth2;
using Google.Apis.PeopleService.v1;
using Google.Apis.PeopleService.v1.Data;
using Google.Apis.Services;
using CyviTor;
using System.Net.Http;
using Google;

namespace EGooglePeopleReplicator
{
    internal class EGooglePeopleContacts : IECOMContacts, IEnumerable
    {
        public EGooglePeopleContacts(UserCredential creds)
        {
            service = new PeopleServiceService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = creds,
                ApplicationName = EStatics.m_Application
            });
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates only the connections of the page loaded at that moment, as Person
            // objects.
            return peopleResponse.Connections.GetEnumerator();
        }

        /// <summary>
        /// TotalItems as reported by the last fetched page; 0 before any page is loaded or when the
        /// response has no total.
        /// </summary>
        public int Count => (peopleResponse == null) ? 0 :
            (peopleResponse.TotalItems.HasValue) ? peopleResponse.TotalItems.Value : 0;
        
        public object this[int Index]
        {
            get {
                if (peopleResponse == null || peopleResponse.Connections == null)
                    GetPeople(0, string.Empty);

                // Pages are counted by rounding up. Example: with PageSize 100 and Count 250,
                // iPages is 3, and Index 205 gives page 2 and position 5 in it.
                int iPages = (Count / EGooglePeopleSettings.PageSize) + (Count % EGooglePeopleSettings.PageSize == 0 ? 0 : 1);
                int iPageRequested = Index / EGooglePeopleSettings.PageSize;
                int iIndexInPage = Index - (iPageRequested * EGooglePeopleSettings.PageSize);

                // An index past the last page throws ArgumentOutOfRangeException, which
                // GetContactAt in EGooglePeopleServer turns into an out-of-range result.
                if (iPages <= iPageRequested)
                   throw new ArgumentOutOfRangeException();
                
                // For a different page the loaded page's next token is passed on; GetPeople
                // discards it when it has to go backwards.
                if (iPageRequested != _iCurrentPage || peopleResponse.Connections == null)
                    GetPeople(iPageRequested, peopleResponse.NextPageToken);

                // Null when the page has fewer entries than the position, as on a short last page.
                if (peopleResponse.Connections.Count > iIndexInPage)
                    return new EGooglePeopleContact(peopleResponse.Connections[iIndexInPage]);

                return null;
            }
        }

        /// <summary>
        /// Fetches pages one after another until _iCurrentPage reaches iPageRequested, each request
        /// using the token returned by the one before. It stops early when no next token comes
        /// back, leaving peopleResponse on the last available page. A GoogleApiException goes to
        /// EGooglePeopleLog.Trace, which rethrows it.
        /// </summary>
        private bool GetPeople(int iPageRequested, string tokPage)
        {
            PeopleResource.ConnectionsResource.ListRequest peopleRequest = service.People.Connections.List(EGooglePeopleSettings.Resource);
            peopleRequest.PersonFields = EGooglePeopleSettings.PersonFields;
            peopleRequest.PageSize = EGooglePeopleSettings.PageSize;
            peopleRequest.SortOrder = PeopleResource.ConnectionsResource.ListRequest.SortOrderEnum.LASTNAMEASCENDING;

            // Going backwards restarts from the first page, because tokens only lead forward.
            if (_iCurrentPage > iPageRequested)
            {
                _iCurrentPage = -1;
                tokPage = string.Empty;
            }

            try {
                while (_iCurrentPage < iPageRequested)
                { 
                    peopleRequest.PageToken = tokPage;
                    peopleResponse = peopleRequest.Execute();
                    tokPage = peopleResponse.NextPageToken;

                    _iCurrentPage++;
                    GoogleImagesToCache(_iCurrentPage == 0, peopleRequest, peopleResponse);

                    if (string.IsNullOrEmpty(peopleResponse.NextPageToken))
                        break;
                }
                return true;
            }
            catch (GoogleApiException gae)
            {
                EGooglePeopleLog.Trace(gae);
            }
            return false;
        }
        /// <summary>
        /// Clears the cache only when the first page is fetched, so pages fetched after it add to
        /// the cache; then downloads each listed person's first non-default photo, keyed by the
        /// first metadata source Id.
        /// </summary>
        private void GoogleImagesToCache(bool bClearCache, PeopleResource.ConnectionsResource.ListRequest req, ListConnectionsResponse rsp)
        {
            if (bClearCache)
                EGooglePeopleImages.Cache.Clear();

            // Skips persons without photos, default placeholder photos, and a page without connections.
            if (rsp.Connections == null)
                return;
            List<Tuple<string, string>> elements = rsp.Connections.
                        Where(x => x != null && x.Photos?.Count > 0 && !string.IsNullOrEmpty(x.Photos[0].Url) && !x.Photos[0].Default__.GetValueOrDefault()).
                        Select(x => new Tuple<string, string>(x.Metadata.Sources[0].Id, x.Photos[0].Url)).ToList();
            
            EGooglePeopleImages.Cache.GetGoogleImages(req.Service.HttpClient, elements);
        }

        readonly PeopleServiceService service;
        /// <summary>
        /// The page fetched most recently; _iCurrentPage is its index, -1 before any fetch.
        /// </summary>
        ListConnectionsResponse peopleResponse;
        int _iCurrentPage = -1;
    }
}
