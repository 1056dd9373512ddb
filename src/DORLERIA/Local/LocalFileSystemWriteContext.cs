/*
 * Applies a change set to the local file system. Execute runs four phases in a fixed order:
 * BeforeWrite reports the pending stream contents, WriteRecurse walks the change tree,
 * ProcessQueue copies the queued file contents, and AfterWrite applies directory last-write times.
 * During the walk, directories are created and removals are deleted at once, but files are only
 * queued. The two queues are the state carried from the walk into the later phases. Directory
 * times wait until the end because writing entries into a directory afterwards would change its
 * last-write time.
 */
using DORLERIA.Changes;
using DORLERIA.Extensions;
using DORLERIA.Interfaces;
using Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DORLERIA.Local
{
    internal class LocalFileSystemWriteContext : IDisposable
    {
        /// <summary>
        /// Upper bound for the copy buffer; each copy allocates the smaller of this and the content
        /// length.
        /// </summary>
        public const int TransferBufferSize = 262144;
        /// <summary>
        /// With a degree of one, Parallel.For copies queued files one at a time, though not
        /// necessarily on the calling thread.
        /// </summary>
        public const int MaximumParallelism = 1;

        /// <summary>
        /// The transfer context may be null; every use of _tc either tests for it or uses a
        /// null-conditional call.
        /// </summary>
        public LocalFileSystemWriteContext(LocalFileSystemNamespace parent, ChangeSet cset, ITransferContext tc)
        {
            _parent = parent;
            _cset = cset;
            _tc = tc;
            _transferqueue = new Queue<TransferItem>();
            _dtqueue = new Queue<DirectoryTime>();
        }

        public override string ToString()
        {
            return "LFSWC";
        }

        /// <summary>
        /// Calls are removed at compile time unless the VERBOSE symbol is defined.
        /// </summary>
        [Conditional("VERBOSE")]
        private void Trace(string format, params object[] args)
        {
            Common.Log.Network("[" + this?.ToString() + "] " + format, args);
        }

        private void Warning(string message) => Common.Log.Warning("{0}", message);

        private readonly LocalFileSystemNamespace _parent;
        private readonly ITransferContext _tc;
        private readonly ChangeSet _cset;

        // transfer queue
        private readonly Queue<TransferItem> _transferqueue;
        /// <summary>
        /// Directory times collected during the walk; they are applied only after every file has
        /// been written.
        /// </summary>
        private readonly Queue<DirectoryTime> _dtqueue;

        public void Dispose()
        {
        }

        public void Execute()
        {
            BeforeWrite();
            WriteRecurse(_cset, Enumerable.Empty<string>());
            ProcessQueue();
            AfterWrite();
        }

        #region data structures

        /// <summary>
        /// Pairs a file change with the local path resolved during the walk, so the copy phase does
        /// not resolve it again.
        /// </summary>
        private class TransferItem
        {
            public readonly string LocalPath;
            public readonly Change Change;

            public TransferItem(Change c, string path)
            {
                Change = c;
                LocalPath = path;
            }
        }

        private class DirectoryTime
        {
            public readonly string LocalPath;
            public readonly DateTime Time;

            public DirectoryTime(string localPath, DateTime time)
            {
                LocalPath = localPath;
                Time = time;
            }
        }

        #endregion data structures

        #region methods to be overridden for unit testing purposes

        /// <summary>
        /// Let the caller (the unit tester) know (which) work is about to be done.
        /// </summary>
        protected virtual void BeforeWrite()
        {
            if (_tc != null)
            {
                // Reports every stream content in the set as Pending with its total size before
                // any directory or file is touched.
                foreach (var work in _cset.ExtractStreamContents().Select(x => CreateWork(TransferStatus.Pending, x)))
                {
                    _tc.ReportWork(work);
                }
            }
        }

        /// <summary>
        /// Copy the content stream into the local file, reporting progress.
        /// </summary>
        /// <param name="sc"></param>
        /// <param name="content"></param>
        /// <param name="localpath"></param>
        protected virtual void CopyContent(IStreamContent sc, Stream content, string localpath)
        {
            // One work object is reused for every report; CompleteBytes carries the size of the
            // latest chunk, not a running total.
            var work = new TransferWork { Context = sc, Status = TransferStatus.Running };

            using (var localdestination = File.Create(localpath))
            {
                var buffer = AllocateTransferBuffer(content.Length);

                // Counts down from the reported length; for example, 600000 bytes with a 262144
                // buffer takes reads of 262144, 262144 and 75856 when each read fills what it asks
                // for.
                for (var remainder = content.Length; remainder > 0;)
                {
                    // Unlikely that at this stage the sizes mismatch, but there is that possibility
                    var sz = content.Read(buffer, 0, buffer.Length);

                    if (0 < sz)
                    {
                        localdestination.Write(buffer, 0, sz);
                        work.CompleteBytes = sz;
                        remainder -= sz;
                        _tc?.ReportWork(work);
                    }
                    else
                    {
                        // A zero-byte read ends the copy even if the reported length is not
                        // reached, so a stream shorter than its Length cannot loop forever.
                        break;
                    }
                }
            }

            // Final work
            work.Status = TransferStatus.Completed;
            // The completion report adds no bytes; it only marks the transfer as finished.
            work.CompleteBytes = 0;

            _tc?.ReportWork(work);
        }

        private byte[] AllocateTransferBuffer(long contentlength)
        {
            // For example, a length of 1000 gives a 1000-byte buffer and a length of 1000000 gives
            // 262144. The cast is reached only for values below 262144. A zero length gives an
            // empty buffer, but then the copy loop never runs.
            var sz = contentlength < TransferBufferSize ? (int)contentlength : TransferBufferSize;

            var buffer = new byte[sz];
            return buffer;
        }

        /// <summary>
        /// Apply the queued directory last-write times once the work has been finished.
        /// </summary>
        protected virtual void AfterWrite()
        {
            // Entries are applied in queue order. A directory is enqueued after its children are
            // walked, so nested directories get their times before their parents.
            while (_dtqueue.Any())
            {
                var dt = _dtqueue.Dequeue();

                try
                {
                    Directory.SetLastWriteTimeUtc(dt.LocalPath, dt.Time);
                }
                catch (Exception x)
                {
                    // A failure is logged and skipped, so the remaining directories still get
                    // their times.
                    Common.Log.Warning("W2281-01: LFS failed to set last-write time on {0}:\n{1}", dt.LocalPath.Quote(), x.ToSummaryString());
                }
            }
        }

        #endregion methods to be overridden for unit testing purposes

        /// <summary>
        /// TotalBytes is 0 when the content does not know its size.
        /// </summary>
        private TransferWork CreateWork(TransferStatus status, IStreamContent content)
        {
            return new TransferWork
            {
                Status = status,
                Context = content,
                TotalBytes = content.FileSize ?? 0,
            };
        }

        #region traversal functions

        /// <summary>
        /// The path holds the names of the enclosing elements. Each element is dispatched by kind,
        /// and directories recurse with their own name appended.
        /// </summary>
        private void WriteRecurse(IChangeContainer cset, IEnumerable<string> path)
        {
            foreach (var c in cset.Elements)
            {
                switch (c.Kind)
                {
                    case (Template.File):
                        WriteFile(path, c);
                        break;

                    case Template.Directory:
                        WriteDirectory(path, c);
                        break;

                    case Template.Removal:
                        Delete(path, c);
                        break;

                    case Template.Any:
                        // a path element above the target: an existing directory to descend into
                        WriteRecurse(c, path.Concat(new[] { c.Name }));
                        break;

                    case Template.Attribute:
                        // Attribute elements cannot be applied to the native file system, so they
                        // are logged and skipped.
                        Warning("W2744-02: native file-system driver has ignored attribute-element " + c.Name.Quote() + ".");
                        break;

                    case Template.Reference:
                        // A reference is written as a directory that may already exist under a
                        // converted name.
                        WriteDirectory(path, c, true);
                        break;

                    default:
                        // An unknown kind aborts the walk. Directories created and deletions done
                        // so far remain, while queued files are not yet written because
                        // ProcessQueue has not run.
                        throw new NotSupportedException("E2122-18: change kind " + c.Kind + " is not supported.");
                }
            }
        }

        /// <summary>
        /// Creates the directory if needed, walks its children, then queues its change time for
        /// AfterWrite.
        /// </summary>
        private void WriteDirectory(IEnumerable<string> path, Change c, bool mayexist = false)
        {
            path = path.Concat(new[] { c.Name });
            var localpath = _parent.GetLocalPath(path);

            // Some names will change from their original representation, like Unix names to DOS names
            if (mayexist && (Directory.Exists(localpath) || File.Exists(localpath)))
            {
                // we cannot double check whether its really a directory or a file -- basically we converted the name to DOS name convention, which is why we use mayexist
            }
            else
            {
                // Reached when mayexist is false or nothing exists at the path. Creation and the
                // creation time are skipped entirely for an existing reference target.
                if (!Directory.Exists(localpath))
                {
                    Directory.CreateDirectory(localpath);
                }

                if (c.R.Incarnation.HasValue)
                {
                    Directory.SetCreationTimeUtc(localpath, c.R.Incarnation.Value);
                }
            }

            // The children are walked before the time is enqueued, so child directory times
            // precede this one in the queue.
            WriteRecurse(c, path);

            if (c.R.ChangeTime.HasValue)
            {
                _dtqueue.Enqueue(new DirectoryTime(localpath, c.R.ChangeTime.Value));
            }
        }

        private void WriteFile(IEnumerable<string> path, Change c)
        {
            // Only queued here; contents are written in ProcessQueue, after all directories exist
            // and all removals are done.
            var localpath = _parent.GetLocalPath(path.Concat(new[] { c.Name }));

            _transferqueue.Enqueue(new TransferItem(c, localpath));
        }

        /// <summary>
        /// A directory is deleted recursively, a file is deleted directly, and a missing path is a
        /// no-op.
        /// </summary>
        private void Delete(IEnumerable<string> path, Change c)
        {
            var localpath = _parent.GetLocalPath(path.Concat(new[] { c.Name }));

            try
            {
                if (Directory.Exists(localpath))
                {
                    Directory.Delete(localpath, true);
                }
                else if (File.Exists(localpath))
                {
                    File.Delete(localpath);
                }
                else
                {/* nothing there to delete */}
            }
            catch (Exception x)
            {
                Log.Warning("E2978-05: delete operation failed:\n{0}", x.ToSummaryString());
                // The exception is rethrown after logging, so a failed delete stops the whole
                // walk.
                throw;
            }
        }

        #endregion traversal functions

        #region Copy Files Methods

        /// <summary>
        /// Only IStreamContent is supported; the stream itself comes from the parent namespace
        /// using the change set's repository.
        /// </summary>
        private Stream GetContent(Change c, out IStreamContent content)
        {
            if (c.Content is IStreamContent)
            {
                content = (IStreamContent)c.Content;

                return _parent.GetContent(content, _cset.Repository);
            }
            throw new NotSupportedException("E2123-05: cannot make a stream out of a [" + c.Content + "].");
        }

        private void ProcessQueue()
        {
            // The queue is copied to an array so Parallel.For can index it.
            var items = _transferqueue.ToArray();
            var options = new ParallelOptions { MaxDegreeOfParallelism = MaximumParallelism };

            Parallel.For(0, items.Length, options, index =>
             {
                 WriteFileWork(items[index]);
             });

            // Reached only if every copy succeeds; an exception from a copy leaves Parallel.For as
            // an AggregateException and skips the clear.
            _transferqueue.Clear();
        }

        private void WriteFileWork(TransferItem item)
        {
            var c = item.Change;
            var localpath = item.LocalPath;

            using (var disposal = new DisposalContext())
            {
                using (var content = GetContent(c, out var scontent))
                {
                    CopyContent(scontent, content, localpath);
                }
            }

            if (c.R.Incarnation.HasValue)
            {
                Directory.SetCreationTimeUtc(localpath, c.R.Incarnation.Value);
            }

            // The last-write time is set after the stream is closed, because the writes during the
            // copy would otherwise replace it.
            if (c.ChangeTime.HasValue)
            {
                File.SetLastWriteTimeUtc(localpath, c.ChangeTime.Value);
            }
        }

        #endregion Copy Files Methods
    }
}
