using DORLERIA.Changes;
using DORLERIA.Content;
using DORLERIA.Interfaces;
using Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DORLERIA.Local
{
    /// <summary>
    /// A namespace over a local folder: reads give the folder's directories and files (file contents
    /// read from the disk), writes apply a change set to the folder.
    /// </summary>
    public class LocalFileSystemNamespace : ILocalFileSystemModifyAccess
    {
        public string BasePath { get; private set; }

        public object Repository { get; set; }

        /// <summary>
        /// Raised when the content of a change is not on the disk and no repository holds it.
        /// </summary>
        public event ContentResolutionEventHandler ContentResolution;

        public override string ToString() => GetType().Name + "(" + BasePath + ")";

        /// <summary>
        /// The namespace is based at the deepest existing directory along the path; the names below it
        /// are the remainder.
        /// </summary>
        public INamespace Open(string path, out string[] remainder)
        {
            var full = Path.GetFullPath(path);
            var rest = new List<string>();
            while (!Directory.Exists(full))
            {
                rest.Insert(0, Path.GetFileName(full));
                full = Path.GetDirectoryName(full) ?? throw new DirectoryNotFoundException("E2506-08: no directory along " + path.Quote() + ".");
            }

            BasePath = full;
            remainder = rest.ToArray();
            return this;
        }

        public string GetLocalPath(IEnumerable<string> path) => Path.Combine(new[] { ValidateBasePath() }.Concat(path).ToArray());

        public Stream OpenModifyStream(string path) => File.Open(GetLocalPath(PathBuilder.Parse(path)), FileMode.OpenOrCreate, FileAccess.ReadWrite);

        public ChangeSet Write(ChangeSet cset, WriteOptions options = null)
        {
            using (var wc = new LocalFileSystemWriteContext(this, cset, options?.TransferContext as ITransferContext))
            {
                wc.Execute();
            }

            options?.OnElementsAdded?.Invoke();
            options?.OnTransferCompleted?.Invoke();
            return cset;
        }

        /// <summary>
        /// Null when nothing is at the query's path.
        /// </summary>
        public ChangeSet Read(ReadOptions query = null)
        {
            query = query ?? new ReadOptions();
            var info = LocalFileInformation.FromPath(GetLocalPath(query.Path));
            if (info == null)
            {
                return null;
            }

            var cset = ChangeSetFactory.CreateChangeSet().WithChangeTime(UniqueTimeSource.GetUniqueTime());
            cset.Repository = Repository;
            if (query.IncludeSelf)
            {
                cset.AddElement(ReadElement(info, query, 0));
            }
            else if (info.IsDirectory)
            {
                ReadElements(info, query, 0, cset);
            }

            return cset.Freeze();
        }

        private Change ReadElement(LocalFileInformation info, ReadOptions query, int depth)
        {
            var kind = info.IsDirectory ? Template.directory : Template.file;
            var content = info.IsDirectory ? null : LocalStreamManager.Instance.GetContent(info.FullPath);
            var c = new Change(info.Name, new ChangeRadical(kind, info.CreationTimeUtc, info.LastWriteTimeUtc, content));
            if (info.IsDirectory)
            {
                ReadElements(info, query, depth + 1, c);
            }

            return c;
        }

        private void ReadElements(LocalFileInformation directory, ReadOptions query, int depth, IChangeContainer output)
        {
            if (query.MaximumDepth is int max && depth > max)
            {
                return;
            }

            foreach (var entry in new DirectoryInfo(directory.FullPath).EnumerateFileSystemInfos().OrderBy(e => e.Name, StringComparer.Ordinal))
            {
                output.AddElement(ReadElement(new LocalFileInformation(entry), query, depth));
            }
        }

        /// <summary>
        /// Content on the disk is read from it; other content from its repository, else from what a
        /// ContentResolution handler gives.
        /// </summary>
        public Stream GetContent(IStreamContent content, object repository)
        {
            if (content.IsDynamic)
            {
                return content.GetContent();
            }

            if ((repository ?? content.SelectedRepository) is IStreamRepository r)
            {
                return r.Get(content.OriginalDigest, null);
            }

            var e = new ContentResolutionEventArgs(content);
            ContentResolution?.Invoke(this, e);
            return e.S ?? (e.Repository as IStreamRepository)?.Get(content.OriginalDigest, null)
                ?? throw new FileNotFoundException("E2123-06: content [" + content + "] has no repository.");
        }

        private string ValidateBasePath() => BasePath ?? throw new InvalidOperationException("E2506-09: namespace [" + this + "] was not opened.");
    }
}
