/*
 * Process-wide map from file path to the write time and digest last recorded for it. One lock
 * guards both lookup and update, so callers on different threads see whole entries.
 */
using System;
using System.Collections.Generic;

namespace DORLERIA.Local
{
    internal class LocalStateCache
    {
        public static LocalStateCache Instance { get; } = new LocalStateCache();

        public bool Lookup(string path, out LocalStateData lsd)
        {
            lock (_lockobj)
            {
                return _digestmap.TryGetValue(path, out lsd);
            }
        }

        public void Update(string path, DateTime ct, byte[] digest)
        {
            lock (_lockobj)
            {
                // Replaces any earlier entry for the path; this class has no way to remove
                // entries.
                _digestmap[path] = new LocalStateData
                {
                    ChangeTime = ct,
                    Digest = digest,
                };
            }
        }

        // path to change time and original digest
        private object _lockobj = new object();

        private Dictionary<string, LocalStateData> _digestmap = new Dictionary<string, LocalStateData>();
    }
}
