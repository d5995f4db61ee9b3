/*
 * Exposes a Json.NET array of entries as a COM-style contact collection that is also its own
 * enumerator, building a new EContact for an element on each access through Current or the
 * indexer.
 */
using CyviTor;
using Newtonsoft.Json.Linq;
using System.Collections;

namespace ESwissCom
{
    internal class EContacts : IECOMContacts, IEnumerable, IEnumerator
    {
        public JArray arrContacts;
        private int Index = -1;

        public EContacts(JToken jContacts) 
        {
            arrContacts = (JArray)jContacts;
        }

        public object Current => new EContact(arrContacts[Index]);

        public int Count => arrContacts.Count;

        public bool MoveNext()
        {
            if (++Index < arrContacts.Count)
                return true;
            else 
                return false;
        }

        public void Reset()
        {
            Index = -1;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        
        /// <summary>
        /// Resets and returns this same object, so starting a new enumeration restarts any other
        /// one in progress.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            Reset();
            return this;
        }

        public object this[int Index] { get => new EContact(arrContacts[Index]); }

    }
}
