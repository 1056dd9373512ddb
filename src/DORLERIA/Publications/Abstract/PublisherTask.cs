/*
 * Base class for publication tasks. It collects anchors and target repositories and resolves the
 * publication service. Anchors are stored as StreamKeys in a HashSet and handed out as digests;
 * repositories go into an OrderedSet, and null anchors or repositories are ignored.
 * GetPublicationService resolves a repository from a URI through Manager when one is given, and
 * otherwise uses Repository.
 */
using DORLERIA.Repositories;
using DORLERIA.Streams;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Caching;
using Common;
using Common.Collections;
using Security.Context;
using System.Collections.Generic;
using System.Linq;

namespace DORLERIA.Publications.Abstract
{
    public abstract class PublisherTask<R> : RepositoryTask<R> where R : new()
    {
        protected readonly HashSet<StreamKey> _anchors;
        protected readonly OrderedSet<IRepositoryLocator> _repositories;
        /// <summary>
        /// A new list is built on every read, and its order follows the HashSet enumeration rather
        /// than the order in which anchors were added.
        /// </summary>
        protected List<byte[]> Anchors => _anchors.Select(s => s.Digest).ToList();
        public IRepositoryLocator Repository => _repositories.TheOneAndOnly();
        public IEnumerable<IRepositoryLocator> Repositories => _repositories;
        public ISecurityContext Security { get; }
        public PublisherTask(ISecurityContext security, IRepositoryLocator repository = null)
        {
            this.Security = security;
            this._anchors = new HashSet<StreamKey>();
            this._repositories = new OrderedSet<IRepositoryLocator>();
            // The repository may be null, leaving the set empty until a subclass adds
            // repositories, as SearchTask's WithRepositories does.
            this.AddRepository(repository);
        }
        protected void AddAnchor(byte[] anchor)
        {
            if (anchor != null)
            {
                // Each raw anchor is turned into a key by StreamKeyManager.LoadKey, so the set's
                // duplicate check uses StreamKey equality.
                _anchors.Add(StreamKeyManager.LoadKey(anchor));
            }
        }
        protected void AddAnchors(IEnumerable<byte[]> anchors)
        {
            if (anchors != null)
            {
                foreach (var a in anchors)
                    AddAnchor(a);
            }
        }
        protected void AddRepository(IRepositoryLocator repository)
        {
            if (repository != null)
            {
                _repositories.Add(repository);
            }
        }
        protected IPublicationService GetPublicationService(string repositoryuri = null)
        {
            var repo = repositoryuri != null 
                ? this.Manager.GetRepositoryLocator(repositoryuri)
                : Repository;
            IPublicationService service;
            // The service comes back through the out parameter and is resolved under this task's
            // security context.
            repo.GetRepositoryService<IPublicationService>(out service, Security);
            return service;
        }
    }
}
