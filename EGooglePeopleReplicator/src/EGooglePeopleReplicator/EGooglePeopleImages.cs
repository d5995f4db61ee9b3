/*
 * Holds downloaded contact photos in one process-wide dictionary keyed by the contact's metadata
 * source Id, created on first access to Cache. Photos are fetched one at a time with the People
 * service's HttpClient, and a failed download is stored as null.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System;
using System.Diagnostics;

namespace EGooglePeopleReplicator
{
    internal class EGooglePeopleImages : Dictionary<string, byte[]>
    {
        private static EGooglePeopleImages instance = null;
        private EGooglePeopleImages() { }

        public static EGooglePeopleImages Cache
        {
            get
            {
                if (instance == null)
                {
                    instance = new EGooglePeopleImages();
                }
                return instance;
            }
        }

        /// <summary>
        /// Each download runs on a task whose Result is awaited before the next starts, so the call
        /// blocks until every photo is stored; an Id already present is overwritten.
        /// </summary>
        internal void GetGoogleImages(System.Net.Http.HttpClient httpClient, List<Tuple<string, string>> photos)
        {
            foreach (Tuple<string,string> photo in photos)
            {
                // The Google http.client throws exceptions when consumed asynchronously
                this[photo.Item1] = 
                    Task.Factory.StartNew(() => GetGoogleImage(httpClient, photo.Item2)).Result;
            }
        }

        /// <summary>
        /// Reads the whole response into memory and returns its bytes; any failure is written to
        /// the trace output and gives null.
        /// </summary>
        internal byte[] GetGoogleImage(HttpClient httpClient, string uriPhoto)
        {
            try
            {
                using (Task<Stream> taskImageStream = httpClient.GetStreamAsync(uriPhoto))
                {
                    using (MemoryStream memStr = new MemoryStream(4096))
                    {
                        using (Stream imageStream = taskImageStream.Result)
                            imageStream.CopyTo(memStr);
                        return memStr.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
            return null;
        }
       
    }
}
