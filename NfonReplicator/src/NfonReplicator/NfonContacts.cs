/*
 * Pages through the NFON phonebook or extension list and hands out one contact at a time. It holds
 * the current page's items, the position within them and the next-page path taken from the
 * response's "next" link. GetFirst restarts from the initial path. GetNext moves within the page
 * and fetches the next page once the current one is used up. Unless restricted entries are wanted,
 * each page keeps only the items that carry a "restricted" data entry equal to false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace NfonReplicator
{
    class NfonContacts : NfonConnector
    {
        private NfonConfig config;
        /// <summary>
        /// Path of the next page to fetch; empty means there are no more pages.
        /// </summary>
        private string _Url = string.Empty;

        public NfonContacts(NfonConfig cfg)
        {
            config = cfg;

        }
        private JToken[] jContacts;
        private JToken jContact;
        private int jIndex;

        public NfonContact GetFirst()
        {
            _Url = InitialUriPath(config);
            if (GetContacts())
            {
                return new NfonContact(jContact, config.Type);
            }
            return null;
        }
        public NfonContact GetNext()
        {
            // On a page of 3 with jIndex at 2, the index moves to 3, which is not below 3, so
            // jContact becomes null and the next page is fetched if one exists.
            jContact = (jContacts != null && ++jIndex < jContacts.Length) ? jContacts[jIndex] : null;

            if (jContact == null && _Url.Length > 0)
            {
                GetContacts();
            }
            if (jContact != null)
            {
                return new NfonContact(jContact, config.Type);
            }
            return null;
        }
        /// <summary>
        /// Resets the page state before each fetch. Returns false when the response is null, has no
        /// items, or every remaining page filters down to nothing.
        /// </summary>
        private bool GetContacts()
        {
            jContacts = null;
            jContact = null;
            jIndex = 0;
            JObject data = (JObject)JsonConvert.DeserializeObject(SendRequest(config, _Url));
            if (data == null)
                return false; 
            JToken jNext = data.SelectToken("$.links[?(@.rel == 'next')].href");
            _Url = jNext == null ? string.Empty : jNext.ToString();

            // A response without an "items" key fails here rather than returning false.
            if (data["items"].HasValues)
            {
                if (config.AddRestricted)
                {
                    jContacts = data["items"].ToArray<JToken>();
                }
                else
                {
                    // Climbs from the matching entry to its data array, then to the "data"
                    // property, then to the item itself. Items with no "restricted" entry are
                    // dropped.
                    jContacts = data.SelectTokens(@"$..data[?(@.name == 'restricted' && @.value == false)]").ToArray<JToken>().Select(x => x.Parent.Parent.Parent).ToArray<JToken>();
                }
                jContact = jContacts.FirstOrDefault();
                // Skips pages whose items were all filtered out by recursing into the next page.
                return jContact != null || (_Url.Length > 0 && GetContacts());
            }

            return false;
        }

    }
}
