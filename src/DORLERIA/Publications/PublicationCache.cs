using DORLERIA.Publications.Data;
using DORLERIA.Streams.Caching;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using static Common.LogMessageExtensions;
using DORLERIA.Streams;

namespace DORLERIA.Publications
{
    /// <summary>channel cache is a singleton that maintains the state of 
    /// 1) all publication keys and their containers
    /// 2) all of the received publication keys (latch) from repository notification events.
    /// Valid publication notifications CAN be dealt with twice by the client as they are repeated and not always in order.
    /// </summary>
    public static class PublicationCache
    {
        /// <summary>Raised by the cache whenever a publication is invalidated.</summary>
        public static event EventHandler EntryInvalidated;

        /// <summary>looks up state entry using the given argument and returns what is found.</summary>
        public static PublicationEntry Lookup(PublicationRecord argument)
        {
            // Creates the entry if it is missing. The event fires only when AddRecord reports a
            // change, so records that arrive repeatedly or out of order cause no event.
            PublicationEntry publicationentry = StreamKeyManager.Attach(argument.ContentKey, CreatePublicationEntry, true);
            if (publicationentry.AddRecord(argument))
            {
                EntryInvalidated?.Invoke(publicationentry, null);
            }
            return publicationentry;
        }

        /// <summary>Locates an object in cache using the supplied content key.</summary>
        public static PublicationEntry Lookup(byte[] contentkey)
        {
            // Returns null when the key is not cached. Nothing is created.
            PublicationEntry entry = StreamKeyManager.Query<PublicationEntry>(contentkey);

            return entry;
        }

        /// <summary>Looks up a state-entry for the publication that resides at the given path-expression and returns the result.</summary>
        public static PublicationEntry Lookup(IEnumerable<string> path)
        {
            string containername;
            byte[] contentkey = ExtractContentKey(out containername, path);
            var entry = Lookup(contentkey);
            // A missing entry is logged and then returned as null.
            if (null == entry)
            {
                Log.CreateWarning().WithHeader($"W4436-13: publication {StringExtensions.ToRootedPath(path).Quote()} not found.").Submit();
            }
            return entry;
        }

        /// <summary>Enumerates all state entries the cache knows about.</summary>
        public static IEnumerable<PublicationEntry> GetEntries()
        {
            return StreamKeyManager.Instance.GetAttached<PublicationEntry>();
        }

        /// <summary>Discards the cahced entry associated with the given argument. Returns true if the state entry was found</summary>
        public static bool Discard(byte[] contentkey)
        {
            // Returns false when no entry was attached for the key.
            return StreamKeyManager.Instance.Detach<PublicationEntry>(contentkey);
        }

        /// <summary>Discards an object in cache using the square bracket format object name.</summary>
        public static bool Discard(IEnumerable<string> path)
        {
            string containername;
            byte[] contentkey = ExtractContentKey(out containername, path);
            return StreamKeyManager.Instance.Detach<PublicationEntry>(contentkey);
        }

        // static functions:

        static PublicationEntry CreatePublicationEntry(StreamKey k)
        {
            PublicationEntry publicationEntry = new PublicationEntry(k.Digest);
            return publicationEntry;
        }

        /// <summary>Extract a pair of the container name and publication key from an object path.
        /// The container name is the second element of the path; the content key is its Base32 decoded value.</summary>
        /// <param name="path">the string object path</param>
        ///	<param name="containername">an out parameter receiving the container name taken from the path.</param>
        ///	<returns>the content key for the container</returns>
        static byte[] ExtractContentKey(out string containername, IEnumerable<string> path)
        {
            // The second path element is the container name. For a path of one element it is null,
            // so the Base32 decode gets null.
            containername = path.Skip(1).FirstOrDefault() /* v1.1.0142-09 */; 
            byte[] contentkey = Base32Encoding.GetBytes(containername);
            return contentkey;
        }
    }
}
