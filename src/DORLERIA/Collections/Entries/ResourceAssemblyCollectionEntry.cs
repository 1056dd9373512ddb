/*
 * Local collection entry that serves files embedded as manifest resources in an assembly loaded by
 * name at construction. GetStats maps the first segment of a path to a resource name and wraps the
 * resource stream as a file change.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Common;
using DORLERIA.Collections;
using DORLERIA.Collections.Abstract;
using DORLERIA.Content;
using DORLERIA.Content.Streams;
using DORLERIA.Diagnostics;
using DORLERIA.Interfaces;
using DORLERIA.Namespaces;
using DORLERIA.Security;

namespace DORLERIA.Collections.Entries
{
    internal class ResourceAssemblyCollectionEntry : CollectionEntry
    {
        public override bool IsLocal { get => true; }
        public System.Reflection.Assembly ResourceAssembly { get; }

        public ResourceAssemblyCollectionEntry(ICollectionPresenter parent, string uri) : base(parent, uri)
        {
            AddHandler<AcquireEvent>(ProcessAcquire);

            // Loaded while the entry is being built, so a missing assembly makes the constructor
            // throw.
            ResourceAssembly = System.Reflection.Assembly.Load("dorleria.host");
        }

        /// <summary>
        /// Only the first path segment is used, and an empty path throws. Returns null when no
        /// resource matches the translated name.
        /// </summary>
        public Changes.Change GetStats(IEnumerable<string> path)
        {
            var name = path.First();
            Changes.Change result = null;

            name = DORLERIA.Converters.BuiltInResourceMapper.TranslateResourceName(name);

            var content = ResourceAssembly.GetResourceStream(name);
            if (content != null)
                result = ChangeSetFactory.File(name, new Content.AdHocStreamContent(content, true));

            return result;
        }

        /// <summary>
        /// Acquire finishes at once, without supplying a projector or changing state.
        /// </summary>
        private void ProcessAcquire(AcquireEvent e) => e.Complete();

    }
}
