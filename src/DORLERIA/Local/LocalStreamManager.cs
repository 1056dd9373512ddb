/*
 * Process-wide singleton that hands out one LocalStreamContent per path, holding each through a
 * weak reference so unused contents can be collected. GetContent reuses a live entry while its
 * size still matches the file on disk, and otherwise builds a new content in the same slot. Clear
 * disposes every live content and empties the map. Both methods lock the dictionary.
 */
using DORLERIA.Interfaces;
using Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace DORLERIA.Local
{
    public class LocalStreamManager
    {
        public static LocalStreamManager Instance => _instance.Value;

        /// <summary>
        /// The instance is created on the first read of Instance. Lazy's default mode lets only one
        /// thread build it.
        /// </summary>
        private static readonly Lazy<LocalStreamManager> _instance = new Lazy<LocalStreamManager>(() => new LocalStreamManager());

        private LocalStreamManager()
        {
            _contents = new Dictionary<string, WeakReference<LocalStreamContent>>();
        }

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(LocalStreamManager));

        /// <summary>
        /// Calls are compiled only in DEBUG builds, and they log only when the condition, usually
        /// Verbose, is true.
        /// </summary>
        [Conditional("DEBUG")]
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.Create(LogSeverity.Network).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
            }
        }

        // maps file names to streams
        private readonly Dictionary<string, WeakReference<LocalStreamContent>> _contents;

        public LocalStreamContent GetContent(string fullpath)
        {
            // Keys are the path as given, so paths differing only by case map to separate
            // entries.
            var path = fullpath;

            LocalStreamContent content;
            lock (_contents)
            {
                WeakReference<LocalStreamContent> weakref;

                if (_contents.TryGetValue(path, out weakref))
                {
                    // A collected target, or one whose size the file no longer has (written since,
                    // through a PUT or the shell's write), is rebuilt in place, keeping the
                    // existing dictionary slot.
                    if (!weakref.TryGetTarget(out content) || content.FileSize != new System.IO.FileInfo(fullpath).Length)
                    {
                        Trace(Verbose, "M4424-24: LSM " + path.Quote() + " regenerating ...");
                        // Only the size is compared, so a rewrite that keeps the same length
                        // reuses the old content. A missing file throws, either from
                        // FileInfo.Length or from the constructor.
                        content = new LocalStreamContent(fullpath);
                        weakref.SetTarget(content);
                    }
                }
                else
                {
                    Trace(Verbose, "M4424-24: LSM " + path.Quote() + " new ...");
                    content = new LocalStreamContent(fullpath);
                    // Entries are removed only by Clear, so a collected target keeps its key until
                    // it is regenerated or cleared.
                    _contents.Add(path, new WeakReference<LocalStreamContent>(content));
                }
            }

            return content;
        }

        public void Clear()
        {
            // Contents are handed to the disposal context, which is disposed only after the lock
            // has been released.
            using (var disposal = new DisposalContext())
            {
                lock (_contents)
                {
                    foreach (var w in _contents.Values)
                    {
                        LocalStreamContent content;

                        if (w.TryGetTarget(out content))
                        {
                            disposal.AddDisposal(content);
                        }
                    }

                    // Clearing also drops entries whose targets were already collected.
                    _contents.Clear();
                }
            }
        }
    }
}
