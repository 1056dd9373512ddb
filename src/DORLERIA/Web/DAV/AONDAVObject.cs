/*
 * Holds the state of one DAV request target in plain settable properties. Only IsExisting,
 * CollectionURI and Projector are computed, and the last two read through the assigned collection
 * entry. The change-set converter reads Path to build hrefs and IsExisting to choose between a
 * full listing and a not-found response.
 */
using DORLERIA.Changes;
using DORLERIA.Collections;
using DORLERIA.FileSystems;
using DORLERIA.Interfaces;
using DORLERIA.Manifest;
using Communication.Interfaces;
using System;

namespace DORLERIA.Web.DAV
{
	public class AONDAVObject : IDAVObject, IAONDAVObject
    {
        public bool IsCollection { get; set; }

        public bool IsRoot { get; set; }

        public bool IsFile { get; set; }

        /// <summary>
        /// False only when none of the collection, root and file flags is set, as for a path that
        /// resolved to nothing.
        /// </summary>
        public bool IsExisting 
            => IsCollection || IsRoot || IsFile;

        public bool IsReadOnly { get; set; }

        public bool IsSearchResult { get; set; }

		public DateTime CreationTime { get; set; }

		public DateTime ChangeTime { get; set; }

		public ICollectionManagerEntry Collection { get; set; }

        /// <summary>
        /// Null when no collection entry is assigned.
        /// </summary>
        public string CollectionURI 
            => Collection?.CollectionURI;

        public string Author { get; set; }

        public string Name { get; set; }

        public string ETag { get; set; }

		public string [] Path { get; set; }

        public IFileSystemProjector Projector
            => Collection?.FS;

        /// <summary>
        /// The relative path within the DAV handler.
        /// </summary>
        public string[] RelativePath { get; set; }

        public string ContentType { get; set; }

        public long? FileSize { get; set; }

        public Change Stats { get; set; }

        public IManifestEntry PublicationManifest { get; set; }
    }
}
