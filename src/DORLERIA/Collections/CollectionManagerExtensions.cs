namespace DORLERIA.Collections
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    using Common;
    using DORLERIA.Collections.Abstract;
    using DORLERIA.Collections.Data;
    using DORLERIA.Security;

    /// <summary>
    /// Collection manager supporting extensions.
    /// </summary>
    public static class CollectionManagerExtensions
    {
        /// <summary>
        /// Obtain group security mapper for specified group URI.
        /// </summary>
        /// <param name="groupuri">Target group's collection URI.</param>
        /// <returns>Returns group security mapper.</returns>
        public static GroupSecurityMapper GetGroupSecurity(this ICollectionManager collections, string groupuri)
        {
            // Both trailing arguments are passed as null.
            return new DORLERIAGroupSecurityMapper(collections, groupuri, null, null);
        }

        /// <summary>
        /// Lock path using specified lock parameters.
        /// </summary>
        /// <param name="path">Lock target path.</param>
        /// <param name="exclusive">Exclusive lock mode.</param>
        /// <param name="owner">Explicit lock owner.</param>
        /// <param name="timeout">Lock operation timeout.</param>
        /// <returns>Returns lock waiter object.</returns>
        public static ILockWaiter Lock(this ICollectionManager collections, 
            IEnumerable<string> path, bool exclusive = true, 
            string owner = null, TimeSpan? timeout = null)
        {
            return collections.Lock(path, new LockParameters
            {
                Exclusive = exclusive,
                Timeout = timeout,
                Owner = owner
            });
        }

        /// <summary>
        /// Lock path using specified lock parameters.
        /// </summary>
        /// <param name="path">Lock target path.</param>
        /// <param name="exclusive">Exclusive lock mode.</param>
        /// <param name="domain">Lock domain.</param>
        /// <returns>Returns lock waiter object.</returns>
        public static ILockWaiter Lock(this ICollectionManager collections, 
            string path, bool exclusive = true, LockDomain domain = LockDomain.Local)
        {
            // Only exclusivity and domain are set here; owner and timeout are left at their
            // LockParameters defaults.
            return collections.Lock(Common.PathBuilder.Parse(path), new LockParameters
            {
                Exclusive = exclusive,
                Domain = domain
            });
        }

        /// <summary>
        /// Open file with specified parameters.
        /// </summary>
        /// <param name="path">Target file path.</param>
        /// <param name="mode">Open mode.</param>
        /// <param name="access">Open access.</param>
        /// <returns>Returns read/write stream.</returns>
        public static Task<Stream> OpenFile(this ICollectionManager collections, 
            string path, FileMode mode = FileMode.Open, FileAccess access = 0)
        {
            return collections.OpenFile(Common.PathBuilder.Parse(path), 
                new FileOpenParameters
                {
                    Access = access,
                    Mode = mode
                });
        }

        /// <summary>
        /// Delete provided path.
        /// </summary>
        /// <param name="path">Opposed path.</param>
        public static void Delete(this ICollectionManager collections, string path)
        {
            // The parsed path is copied to an array so the sequence can be enumerated more than
            // once without re-parsing.
            IEnumerable<string> parts = ((List<string>)Common.PathBuilder.Parse(path)).ToArray();
            var entry = collections.OpenCollection(parts, true);
            if (entry != null)
            {
                // The collection's presentation prefix is stripped, leaving a path relative to
                // that collection's file system, e.g. "a/b/c.txt" under collection "a/b" deletes
                // "c.txt".
                parts = parts.Skip(entry.PresentationPath.Length);
                entry.FS.Delete(parts.ToPath());
            }
            else
            {
                throw new FileNotFoundException("E4646-16: file to delete was not found.");
            }
        }
    }
}
