/*
 * Adds directory creation and file listing to namespace I/O objects. CreateDirectory looks up the
 * path's current entry through GetStats and writes a one-element directory change set only when no
 * live entry is there. GetFiles reads below a path with MaximumDepth 1 and returns the element
 * names as an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORLERIA;
using DORLERIA.Changes;
using DORLERIA.Interfaces;
using Common;

namespace DORLERIA.Extensions
{
    public static class FileSystemOperations
    {
        public static void CreateDirectory(this INamespaceIO io, string pathspec)
        {
            Change stat = io.GetStats(pathspec);
            bool exists;
            // A deleted entry counts as absent, so the directory is written again; an existing
            // directory makes the call a no-op; any other kind, such as a regular file, throws.
            if (stat != null)
            {
                switch (stat.Kind)
                {
                    case Template.Deleted: exists = false; break;
                    case Template.Directory: exists = true; break;
                    default: throw new ApplicationException($"E4275-01: object {pathspec.Quote()} of kind {stat.Kind} already exists.");
                }
            }
            else
            {
                exists = false;
            }

            if (exists == false)
            {
                var cset = ChangeSetFactory.CreateChangeSet()
                    .WithElement(ChangeSetFactory.Directory(pathspec));

                cset = io.Write(cset);
            }
        }

        /// <summary>
        /// The names are copied into an array, so the read is finished before the caller enumerates
        /// the result.
        /// </summary>
        public static IEnumerable<string> GetFiles(this INamespaceIO io, string pathspec)
        {
            var children = io.Read(new ReadOptions() 
            {
                Path = Common.PathBuilder.Parse(pathspec).ToArray(), 
                MaximumDepth = 1 
            });
            var names = children.Elements.Select(e => e.Name).ToArray();
            return names;
        }
    }
}
