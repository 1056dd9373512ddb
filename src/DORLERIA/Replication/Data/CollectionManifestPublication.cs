/*
 * Serializable description of a collection: its URI, display name, publication time and the
 * repository URIs bound to it.
 */
using System;
using System.Collections.Generic;

namespace DORLERIA.Replication.Data
{
    public class CollectionManifestPublication
    {
        public string CollectionURI;

        public string DisplayName;

        public List<string> Repositories;

        public DateTime PublicationTime;

        /// <summary>
        /// Creates the list on first use; duplicates are kept.
        /// </summary>
        public CollectionManifestPublication WithRepositoryBinding(string uri)
        {
            this.Repositories = this.Repositories ?? new List<string>();
            this.Repositories.Add(uri);
            return this;
        }
    }
}
