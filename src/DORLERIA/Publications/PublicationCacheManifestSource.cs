/*
 * Serves the publication cache as a manifest source. Change-set and content reads drop the first
 * path segment and pass the rest to a PublicationCacheProjector. Repository and entry lookups go
 * straight to the static PublicationCache. The constructor subscribes to
 * PublicationCache.EntryInvalidated, so an invalidated publication entry also invalidates the
 * matching "~"/key path in the supplied manifest cache.
 */
using DORLERIA.Manifest;
using DORLERIA.Changes;
using DORLERIA.Interfaces;
using DORLERIA.Publications;
using DORLERIA.Streams;
using Common;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;

namespace DORLERIA.Publications
   {
   public class PublicationCacheManifestSource : IManifestSource
      {
      protected IManifestCache Cache { get; }
      protected PublicationCacheProjector Projector { get; }

      public PublicationCacheManifestSource(IManifestCache cache)
         {
         this.Cache = cache ?? throw new ArgumentNullException(nameof(cache));
         this.Projector = new PublicationCacheProjector();

         PublicationCache.EntryInvalidated += OnPublicationCacheEntryInvalidated;
         }

      private void OnPublicationCacheEntryInvalidated(object sender, EventArgs e)
         {
         if (sender is PublicationEntry p)
            {
            // The key is written in Base32, the same form that the projector's Read decodes from
            // the first segment below the "~" root.
            Cache.Invalidate(new string[] { "~", p.ContentKey.ToBase32() }, true);
            }
         }

      Task<ChangeSet> IManifestSource.ReadChangeSet(string[] path)
         {
         // With IncludeSelf and MaximumDepth 1, the result holds the addressed node and its direct
         // children. For example, ["root", KEY] becomes [KEY], and Read returns the directory KEY
         // holding the entry's top-level content.
         ReadOptions q = new ReadOptions(path.Skip(1))
            {
            IncludeSelf = true,
            MaximumDepth = 1,
            };

         ChangeSet result = Projector.Read(q);
         return Task.FromResult(result);
         }

      Task<Stream> IManifestSource.ReadContent(IEnumerable<string> path)
         {
         Stream result = Projector.OpenFile(path.Skip(1).ToPath(), FileMode.Open, FileAccess.Read);
         return Task.FromResult(result);
         }

      /// <summary>
      /// Return a collection of repositories in which the content of a change can be found.
      /// </summary>
      /// <param name="path">Path of change to look for.</param>
      /// <returns>A (possibly empty) collection of repositories.</returns>

      IRepositoryBindingSource IManifestSource.GetContentRepositories(IEnumerable<string> path)
         {
         IRepositoryBindingSource result = null;
         // Unlike the read methods, this passes the full path, first segment included, to the
         // lookup; the result stays null when no entry matches.
         PublicationEntry entry = PublicationCache.Lookup(path);
         if (entry != null)
            {
            result = entry.ContentRepositories;
            }
         return result;
         }

      /// <summary>
      /// Return a publication entry referenced by a path.
      /// </summary>
      public PublicationEntry GetPublicationEntry(IEnumerable<string> path)
         {
         PublicationEntry result = null;
         int numels = path.Count();
         // Paths with fewer than two segments never reach the lookup and yield null.
         if (1 < numels)
            {
            result = PublicationCache.Lookup(path);
            }
         return result;
         }
      }
   }
