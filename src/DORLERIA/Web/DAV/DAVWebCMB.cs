/*
 * Maps WebDAV file-system operations onto a collection manager. TranslatePath puts the fixed
 * CollectionPath prefix in front of each request path, and GetSingle turns the result into an
 * AONDAVObject carrying stats, flags, the owning collection and the path relative to that
 * collection. The other operations take such objects back in. They refuse read-only objects and
 * write through the object's projector or through change sets. Locking is handed to the collection
 * manager, which returns waitable lock handles. Content output branches on collection versus file
 * and on the DAVContentFormat subtype, and goes to a Stream or to an HttpResponseBase's output
 * stream.
 */
namespace DORLERIA.Web.DAV
{
    using System.Threading.Tasks;
    using DORLERIA.Changes;
    using DORLERIA.Collections;
    using DORLERIA.Extensions;
    using DORLERIA.Interfaces;
    using DORLERIA.Manifest;
    using DORLERIA.Publications;
    using DORLERIA.Repositories;
    using DORLERIA.Streams;
    using Common;
    using Communication.Interfaces;
    using Communication.Interfaces.DAV;
    using Communication.Server.DAV;
    using Communication.Server.DAV.Data;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Web;

    /// <summary>
    /// Objects passed to the operations must be the AONDAVObject instances that GetSingle builds,
    /// because ValidateDAVObject casts them and any other IDAVObject raises InvalidCastException.
    /// </summary>
    public class DAVWebCMB : IDAVFileSystemBinding2
    {
        /// <summary>
        /// Set once by the constructor; reads, stats, locks, deletion marks and the manifest cache
        /// all go through this manager.
        /// </summary>
        protected ICollectionManager Collections { get; }
        /// <summary>
        /// Prefix segments that TranslatePath places before every requested path; for example a
        /// prefix ["docs"] and a request ["a.txt"] resolve to ["docs","a.txt"].
        /// </summary>
        protected string[] CollectionPath { get; }
        public Action<IEnumerable<string>> OnChangeNotify { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        /// <summary>
        /// A null manager is rejected at once, so Collections is never null afterwards.
        /// </summary>
        public DAVWebCMB(ICollectionManager manager, string path = null)
        {
            Collections = manager ?? throw new ArgumentNullException(nameof(manager));
            CollectionPath = PathBuilder.Parse(path).ToArray();
        }

        /// <summary>
        /// Controls the traces of applied change-sets and collection reads; lock traces use
        /// ShowLocks and the lock-wait trace uses Verbose.
        /// </summary>
        protected bool ShowIO => ClassTrace.IsTraceEnabled(typeof(Diagnostics.DORLERIAHostWebDAVIOTraceFlag));
        protected bool ShowLocks => false;
        protected bool Verbose => true;
        /// <summary>
        /// Nothing is built or submitted when the condition is false; the header pads this object's
        /// string form left-aligned to 30 characters before the message.
        /// </summary>
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition) Common.Log.CreateDebug()
                .WithHeader("[{0,-30}] {1}", this, message)
                .WithData(data)
                .Submit();
        }
        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition) Common.Log.CreateWarning()
                .WithHeader("[{0,-30}] {1}", this, message)
                .WithData(data)
                .Submit();
        }
        /// <summary>
        /// Used as an assertion: a false condition throws ApplicationException, with a default
        /// message naming this instance when none is given.
        /// </summary>
        protected void Check(bool condition, string message = null)
        {
            if (condition == false) throw new ApplicationException(message ?? "M4263-08: DORLERIA check in [" + this + "].");
        }

        public object GetService(Type serviceType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only the source's read-only flag is checked, not the destination's. The source path
        /// drops its first segment to become the path inside the projector. The destination drops
        /// its first segment, and its last segment becomes the new name; for example
        /// ["col","a","b","new.txt"] gives name "new.txt" and directories ["a","b"].
        /// </summary>
        public void CopyMove(IDAVObject source, string[] destination, bool move)
        {
            var info = ValidateDAVObject(source);
            if (info.IsReadOnly) throw new DAVException(403, "E4324-03: object is read-only.");
            Check(info.IsExisting);
            // At least two segments are needed so that a name remains after the first segment is
            // dropped; ["col","x"] leaves no directories and the name "x".
            Check(destination.Length > 1);
            var relpath = info.Path.Skip(1).ToArray();
            var name = destination.Last();
            destination = destination.Skip(1).Take(destination.Length - 2).ToArray();

            // The copy is built from the source's own stats record, so it keeps the source's kind
            // and content.
            var src = info.Projector.IO.GetStats(relpath);
            Check(src != null);
            Check(src.Kind.IsUserVisible());
            // A fresh incarnation from the unique time source marks the copy as a new version,
            // separate from the source. It is then renamed and given the destination directories.
            src = src.WithIncarnation(UniqueTimeSource.GetUniqueTime());
            src = src.WithName(name);
            src = src.PrependPath(destination);

            var cs = ChangeSetFactory.CreateChangeSet();
            cs = cs.WithElement(src);
            // For a move, the insert and the removal go into the same change set and are written
            // by a single Write call, not as two separate writes.
            if (move)
            {
                var rm = ChangeSetFactory.Change(relpath, Changes.Template.Remove);
                cs = cs.WithElement(rm);
            }
            // The change set returned by Write replaces the local one, so the trace shows what was
            // applied.
            cs = info.Projector.IO.Write(cs, null);
            Trace(ShowIO, "W4329-11: DAV action " + (move ? "MOVE" : "COPY") + " change-set applied:", cs.ToDebugString());
        }

        /// <summary>
        /// Read-only objects and existing targets are both refused with 403. After the projector
        /// creates the directory, GetSingle resolves the path again so the returned object carries
        /// the new stats and flags.
        /// </summary>
        public IDAVObject CreateCollection(IDAVObject info)
        {
            var davo = ValidateDAVObject(info);
            if (davo.IsReadOnly) throw new DAVException(403, "E4324-03: object is read-only.");

            if (!info.IsExisting)
            {
                davo.Projector.CreateDirectory(davo.RelativePath.ToPath());
            }
            else
            {
                throw new DAVException(403, "E4328-07: collection or file exists.");
            }

            var res = GetSingle(davo.Path);
            return res;
        }
        /// <summary>
        /// The projector is checked before the read-only flag, so an object with no projector gets
        /// the "not writeable" error even when it is also read-only.
        /// </summary>
        public IDAVObject CreateFile(IDAVObject info)
        {
            var davo = ValidateDAVObject(info);

            if (davo.Projector == null)
            {
                throw new DAVException(403, "E5260-14: collection not writeable.");
            }
            if (davo.IsReadOnly) throw new DAVException(403, "E4324-03: object is read-only.");
            if (!info.IsExisting)
            {
                var p = davo.RelativePath.ToArray();
                var cs = ChangeSetFactory.CreateChangeSet();
                // The new file is written with empty content; the local write context copies no file without one.
                cs = cs.WithElement(ChangeSetFactory.Change(p, new ChangeRadical(Changes.Template.Stream, content: new DORLERIA.Content.AdHocStreamContent(new MemoryStream(), true))));
                // The write goes through the projector's IO as a change set, the same channel that
                // CopyMove uses.
                cs = davo.Projector.IO.Write(cs);
            }
            else
            {
                throw new DAVException(403, "E4328-07: collection or file exists.");
            }

            // Resolving the path again yields the new file as a file object with its stats.
            var res = GetSingle(davo.Path);
            return res;
        }
        /// <summary>
        /// The file is removed through the projector first, and only then is the full path marked
        /// deleted in the collection manager. An object without a projector is refused with 403.
        /// </summary>
        public void Delete(IDAVObject info)
        {
            var davo = ValidateDAVObject(info);
            if (davo.IsReadOnly) throw new DAVException(403, "E4324-03: object is read-only.");
            if (davo.Projector != null)
            {
                davo.Projector.Delete(davo.RelativePath.ToPath());
                Collections.SetDeleted(davo.Path);
            }
            else
            {
                throw new DAVException(403, "E4324-05: unable to delete object.");
            }
        }
        /// <summary>
        /// The target may be a Stream or an HttpResponseBase. In the second case the response is
        /// kept so that content types can be set on it. Objects that are neither collection nor
        /// file raise FileNotFoundException when they do not exist and NotSupportedException
        /// otherwise.
        /// </summary>
        public void GetContent(IDAVObject o, object to, DAVContentFormat format)
        {
            Stream dest;

            var davo = ValidateDAVObject(o);
            HttpResponseBase response = null;

            dest = GetDestinationStream(to, ref response);

            Check(dest != null);
            Check(dest.CanWrite);

            if (davo.IsCollection)
            {
                GetCollectionContent(davo, response, dest, format);
            }
            else if (davo.IsFile)
            {
                GetFileContent(davo, response, dest, format);
            }
            else
            {
                if (!davo.IsExisting) throw new FileNotFoundException("E4322-14: file not found.");
                throw new NotSupportedException("E4322-08: object could not be rendered.");
            }
        }

        /// <summary>
        /// Builds an AONDAVObject from the stats of the translated path; when translate is set, an
        /// empty combined path is replaced by the manager's default document.
        /// </summary>
        public IDAVObject GetSingle(IEnumerable<string> argpath, bool translate = false)
        {
            string[] collpath = null;
            long? filesize = null;
            string etag = null;
            bool IsRoot = false, IsSearchResult = false;
            bool IsCollection = false, IsFile = false;

            var path = TranslatePath(argpath, translate);
            var colltarget = path.LastOrDefault();
            var contenttype = GetContentType(colltarget);

            ICollectionManagerEntry coll; var stats = GetStats(out coll, path);

            //
            // Resolve relative path.
            //
            bool readonly_default;
            // Inside a collection the relative path strips the presentation prefix; for example
            // presentation ["docs"] and path ["docs","a","b.txt"] give ["a","b.txt"], and
            // writability comes from the collection.
            if (coll != null)
            {
                collpath = path.Skip(coll.PresentationPath.Length).ToArray();
                readonly_default = coll.IsWritable == false;
            }
            else if (1 < path.Length && path.FirstOrDefault() == "~")
            {
                // A path outside every collection whose first segment is "~" and which has at
                // least two segments counts as a search result and is always read-only.
                IsSearchResult = true;
                readonly_default = true;
            }
            else
            {
                // Any other path outside a collection is read-only and keeps an empty relative
                // path.
                readonly_default = true;
            }

            bool read_only;

            // Missing stats are treated as Remove, which matches no case, so the object has
            // neither the file nor the collection flag; Element stats also leave both flags false.
            var kind = stats?.Kind ?? Changes.Template.Remove;
            switch (kind)
            {
                case Changes.Template.Stream:
                    IsFile = true;
                    // Size and ETag are filled only when the content is IStreamContent; the ETag
                    // stays null when no original digest is present.
                    if (stats?.Content is IStreamContent content)
                    {
                        filesize = content.FileSize;
                        etag = content.OriginalDigest?.ToBase32();
                    }
                    break;
                // The top of a collection is marked as root as well as collection.
                case Changes.Template.Collection:
                    IsCollection = true;
                    IsRoot = true;
                    break;
                case Changes.Template.Directory:
                    IsCollection = true;
                    break;
                case Changes.Template.Element:
                    break;
            }

            read_only = readonly_default;

            var os = new AONDAVObject()
            {
                Path = path,
                Name = colltarget,
                RelativePath = collpath ?? new string[0],
                ContentType = contenttype,
                Collection = coll,
                Stats = stats,
                IsReadOnly = read_only,
                IsRoot = IsRoot,
                IsSearchResult = IsSearchResult,
                IsCollection = IsCollection,
                IsFile = IsFile,
                FileSize = filesize,
                ETag = etag,
            };
            return os;
        }

        /// <summary>
        /// Refuses read-only objects, collections and objects without a projector. The returned
        /// binding writes straight to the projector file named by the relative path.
        /// </summary>
        public IStreamBinding GetStreamBinding(IDAVObject info, object lockhandle)
        {
            var davo = ValidateDAVObject(info);
            if (davo.IsReadOnly) throw new DAVException(403, "E4324-03: object is read-only.");
            if (davo.IsCollection) throw new DAVException(403, "E4324-04: object is a collection.");
            if (davo.Projector == null) throw new DAVException(403, "E4324-05: projector unavailable.");
            return new StreamBinding(davo);
        }

        private class StreamBinding : IStreamBinding
        {
            public AONDAVObject Info { get; }
            public StreamBinding(AONDAVObject info)
            {
                Info = info;
            }
            /// <summary>
            /// OpenOrCreate keeps the old bytes, so the length is cut back to the write position
            /// afterwards; old content of 100 bytes followed by 40 new bytes leaves a 40-byte file.
            /// </summary>
            public void Write(Stream source)
            {
                using (var target = Info.Projector.OpenFile(Info.RelativePath.ToPath(), FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    source.CopyTo(target);
                    target.SetLength(target.Position);
                }
            }
        }

        /// <summary>
        /// Blocking variant: waits up to the given timeout, five seconds by default. On timeout the
        /// waiter is cancelled and 423 is thrown. A faulted handle task counts as completed, so its
        /// error comes out of task.Result as an AggregateException.
        /// </summary>
        public DAVLockToken Lock(IDAVObject info, DAVLockSpec spec, TimeSpan? timeout = null)
        {
            var davo = ValidateDAVObject(info);
            var isexclusive = spec.Scope == DAVLockScope.Exclusive;
            var lockwaiter = Collections.Lock(davo.Path, isexclusive, spec.Owner);
            var to = timeout ?? TimeSpan.FromSeconds(5);

            Trace(Verbose, "M4324-06: DAV-LOCK " + davo.Path.ToPath().Quote() + " waiting " + to + " ...", spec.ToDebugString());

            var task = lockwaiter.GetHandle();
            task.Wait(to);
            if (task.IsCompleted == false)
            {
                Trace(true, "M4324-06: DAV-LOCK timeout, cancel ...");
                lockwaiter.Cancel();
                throw new DAVException(423, "E4330-17: lock acquisition timeout.");
            }
            var lh = task.Result;
            var token = new DAVLockToken(spec, lh.Token, lh);
            return token;
        }

        /// <summary>
        /// The timeout is given to the manager and not applied here. Any exception while awaiting
        /// the handle, a timeout included, becomes a 423 DAVException that keeps the original as
        /// its inner exception.
        /// </summary>
        public async Task<DAVLockToken> LockAsync(IDAVObject info, DAVLockSpec spec, TimeSpan? timeout = null)
        {
            var davo = ValidateDAVObject(info);
            var isexclusive = spec.Scope == DAVLockScope.Exclusive;
            var lockwaiter = Collections.Lock(davo.Path, isexclusive, spec.Owner, timeout: timeout);
            DAVLockToken result;
            try
            {
                var lh = await lockwaiter.GetHandle();
                result = CreateLockToken(spec, lh);
            }
            catch (Exception ex)
            {
                throw new DAVException(423, "E4331-10: lock acquisition timeout.", ex);
            }
            return result;
        }
        /// <summary>
        /// The key is handed unchanged to the manager along with the object's full path.
        /// </summary>
        public void Unlock(IDAVObject info, string key)
        {
            var davo = ValidateDAVObject(info);
            Collections.Unlock(davo.Path, key);
        }

        /// <summary>
        /// The condition must be a DAVCondition or the cast throws. The result is true only when
        /// every lock token in it is currently acquired, so a condition with no tokens yields true.
        /// A failure returns null and traces the condition together with a stack trace.
        /// </summary>
        public object QueryLock(IDAVObject info, IDAVCondition c)
        {
            var condition = (DAVCondition)c; // enough
            var davo = ValidateDAVObject(info);

            var ok = true;
            foreach (var locktoken in c.GetLockTokens())
            {
                if (Collections.IsLockAcquired(locktoken) == false)
                {
                    ok = false;
                }
            }
            var result = ok ? (object)true : (object)null;
            if (ok == false)
            {
                Trace(true, "M4327-24: @QueryLock: " + davo.Path.ToPath().Quote() + " condition [" + condition + "] not satisfied:",
                    condition.ToDebugString(), Log.GetStackTrace()
                    );
            }
            return result;
        }
        public object ReadMetadata(IDAVObject info, string newname)
        {
            throw new NotImplementedException();
        }
        public void WriteMetadata(IEnumerable<string> destination, IEnumerable<object> metadata)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads the object and its descendants down to the requested depth, including the object
        /// itself, and converts the resulting change set with the object's path as base URI.
        /// </summary>
        public DAVXmlDocument PropFind(IDAVObject info, DAVPropFindParameters argument)
        {
            var davo = ValidateDAVObject(info);
            Check(davo.IsExisting);

            var req = new DORLERIA.Interfaces.ReadOptions(davo.Path);
            req.MaximumDepth = argument.Depth;
            req.IncludeSelf = true;
            var cs = Collections.Read(req);

            var result = new Converters.AONDAVChangeSetConverter4329()
                .WithBaseURI(davo.Path)
                .Convert(cs);

            return result;
        }
        /// <summary>
        /// All set properties go under one response element. Each gets its own propstat and prop,
        /// holding only an empty element with the property's name and namespace.
        /// </summary>
        public DAVXmlDocument PropPatch(IDAVObject info, DAVPropPatchParameters argument)
        {
            var davo = ValidateDAVObject(info);
            var doc = new DAVXmlDocument();
            var multistatus = doc.Initialize("multistatus");

            var statusnode = doc.CreateDAVElement(multistatus, "response");
            foreach (var prop in argument.Set)
            {
                var propstat = doc.CreateDAVElement(statusnode, "propstat");
                var prop2 = doc.CreateDAVElement(propstat, "prop");
                var node = doc.CreateElement(prop.Name, prop.NamespaceURI);
                prop2.AppendChild(node);
            }
            foreach (var prop in argument.Remove)
            {
                throw new NotImplementedException("E5261-06: DAV method PROPPATCH remove property was not supported.");
            }
            return doc;
        }
        /// <summary>
        /// With no lock entry for the path the conversion gets an empty list. Otherwise
        /// tokenaffected is passed to QueryActive to pick the active locks.
        /// </summary>
        public DAVXmlDocument LockDiscovery(IDAVObject info, string tokenaffected = null)
        {
            var davo = ValidateDAVObject(info);
            IEnumerable<ILockHandle> results;
            var lockentry = Collections.GetLockEntry(davo.Path);
            if (lockentry != null)
            {
                results = lockentry.QueryActive(tokenaffected);
            }
            else
            {
                results = new ILockHandle[0];
            }
            var result = Converters.AONDAVLockDiscoveryConverter.Convert(results);
            return result;
        }

        /// <summary>
        /// PROPFIND includes the collection itself at depth 0, unless the arguments are a
        /// DAVPropRequest whose depth replaces that value. A directory listing reads depth 1
        /// without the self flag being set, and other formats get only the path.
        /// </summary>
        private DORLERIA.Interfaces.ReadOptions GetCollectionReadOptions(string[] path, DAVContentFormat format)
        {
            var options = new DORLERIA.Interfaces.ReadOptions();
            options.Path = path;
            switch (format)
            {
                case DAVPropFindFormat findformat:
                    {
                        options.IncludeSelf = true;
                        options.MaximumDepth = 0;
                        if (findformat.Arguments is DAVPropRequest request)
                        {
                            options.MaximumDepth = request.Depth;
                        }
                    }
                    break;
                case DAVDirectoryListingFormat listingformat:
                    options.MaximumDepth = 1;
                    break;
            }
            return options;
        }
        /// <summary>
        /// Only listing and PROPFIND formats write output, as HTML and XML; the content type is set
        /// only when the destination came from an HttpResponseBase.
        /// </summary>
        private void GetCollectionContent(AONDAVObject davo, HttpResponseBase response, Stream destination, DAVContentFormat format)
        {
            var coll_read_options = GetCollectionReadOptions(davo.Path, format);
            var coll = this.Collections.Read(coll_read_options);
            Trace(ShowIO, "R4322-51: D-READ " + davo.Path.ToPath().Quote() + " format [" + format.GetType().Name + "]:",
                coll_read_options.ToDebugString(),
                coll.ToDebugString()
                );
            switch (format)
            {
                case DAVDirectoryListingFormat listing_format:
                    if (response != null) response.ContentType = "text/html";
                    new Converters.AONDAVDirectoryListingConverter()
                        .Convert(davo.Path, coll, destination)
                        ;
                    break;
                case DAVPropFindFormat propfind_format:
                    if (response != null) response.ContentType = "application/xml";
                    new Converters.AONDAVChangeSetConverter(davo)
                        .WithFormat(format)
                        .Convert(coll, destination)
                        ;
                    break;
            }
        }
        /// <summary>
        /// PROPFIND reads just the file itself at depth 0. Lock discovery delegates to
        /// GetFileLockInformation. The default format sends the bytes, and any other format is
        /// refused with 403.
        /// </summary>
        private void GetFileContent(AONDAVObject davo, HttpResponseBase response, Stream destination, DAVContentFormat format)
        {
            bool ShowFileResource = false;

            Trace(ShowFileResource, "R4322-01: @GetContent " + davo.Path.ToPath().Quote() + " file format [" + format + "] ...");
            switch (format)
            {
                case DAVPropFindFormat findformat:
                    {
                        var options = new DORLERIA.Interfaces.ReadOptions(davo.Path);
                        options.IncludeSelf = true;
                        options.MaximumDepth = 0;
                        var cs = Collections.Read(options);
                        new Converters.AONDAVChangeSetConverter(davo)
                            .WithFormat(format)
                            .Convert(cs, destination);
                    }
                    break;
                case DAVLockDiscoveryFormat lockformat:
                    {
                        GetFileLockInformation(davo, destination);
                    }
                    break;
                case DAVDefaultFormat defaultformat:
                    {
                        if (response != null)
                        {
                            response.ContentType = GetContentType(davo.Name);
                        }
                        // A single-segment path whose name the resource mapper recognises is
                        // served from this assembly's embedded resources and not from a projector.
                        if (davo.Path.Length == 1 && DORLERIA.Converters.BuiltInResourceMapper.IsResourceName(davo.Name))
                        {
                            var resourcename = DORLERIA.Converters.BuiltInResourceMapper.TranslateResourceName(davo.Name);
                            using (var source = GetType().Assembly.GetResourceStream(resourcename))
                            {
                                source.CopyTo(destination);
                            }
                        }
                        else
                        {
                            // The existing file is opened for reading only.
                            using (var source = davo.Projector.OpenFile(
                                davo.RelativePath.ToPath(),
                                FileMode.Open,
                                FileAccess.Read
                                ))
                            {
                                source.CopyTo(destination);
                            }
                        }
                    }
                    break;
                default:
                    throw new DAVException(403, "E4324-07: format was not supported.");
            }
        }
        /// <summary>
        /// Lock information is written only for paths that have a lock entry; without one the
        /// request fails with 403.
        /// </summary>
        private void GetFileLockInformation(AONDAVObject davo, Stream destination)
        {
            IEnumerable<DORLERIA.Collections.ILockHandle> results;
            var lockentry = Collections.GetLockEntry(davo.Path);
            if (lockentry != null)
            {
                results = lockentry.QueryActive();
                Trace(ShowLocks, "R4327-03: @GetFileLockInformation " + davo.Path.ToPath().Quote() + " found " + results.Count() + " lock(s)");
                new Converters.AONDAVChangeSetConverter(davo)
                    .ConvertLocks(destination, results);
            }
            else
            {
                throw new DAVException(403, "E4327-01: locking not supported.");
            }
        }

        /// <summary>
        /// Virtual so a subclass can change how stats are resolved; the out parameter gives the
        /// owning collection entry that GetSingle uses for the relative path and writability.
        /// </summary>
        protected virtual DORLERIA.Changes.Change GetStats(out DORLERIA.Collections.ICollectionManagerEntry collection, string[] path)
        {
            return Collections.GetStats(out collection, path);
        }

        private string GetContentType(string filename) => DORLERIA.Converters.ContentTypeConverter.GetContentType(filename);

        private AONDAVObject ValidateDAVObject(IDAVObject o) => (AONDAVObject)o; // fast for now

        /// <summary>
        /// A null path is treated as empty. The default document applies only when translate is set
        /// and the combined path is empty, which needs CollectionPath to be empty as well.
        /// </summary>
        private string[] TranslatePath(IEnumerable<string> path, bool translate = false)
        {
            path = path ?? Enumerable.Empty<string>();
            var argpath = CollectionPath.Concat(path).ToArray();
            if (translate && argpath.Length == 0 && Collections.DefaultDocument is string[] defaultdocument)
            {
                argpath = defaultdocument;
            }
            return argpath;
        }
        private DAVLockToken CreateLockToken(DAVLockSpec spec, DORLERIA.Collections.ILockHandle lh)
        {
            var token = new DAVLockToken(spec, lh.Token, lh);
            return token;
        }

        /// <summary>
        /// Unwraps an HttpResponseBase into its output stream and keeps the response for the
        /// caller. A Stream ends the loop, and any other type throws ArgumentException. A null
        /// target, including a response whose output stream is null, throws ArgumentNullException.
        /// </summary>
        private Stream GetDestinationStream(object to, ref HttpResponseBase response)
        {
            Stream dest = null;
            while (dest == null)
            {
                var res = to as HttpResponseBase;
                if (res != null)
                {
                    response = res;
                    to = res.OutputStream;
                    continue;
                }
                var str = to as Stream;
                if (str != null)
                {
                    dest = str;
                    break;
                }
                if (to != null)
                {
                    throw new ArgumentException("E4321-02: DAV destination [" + to + "] was not supported.");
                }
                throw new ArgumentNullException(nameof(to));
            };
            return dest;
        }

        /// <summary>
        /// Exposes only the PresentationPath property of the object's collection to content
        /// transformations; any other name, or an object without a collection, yields null.
        /// </summary>
        private class DAVContentTransformationContext : ITransformationContext
        {
            public AONDAVObject DAVO { get; }
            public DAVContentTransformationContext(AONDAVObject davo)
            {
                DAVO = davo;
            }

            public string GetProperty(string propertyname)
            {
                string result = null;
                switch (propertyname)
                {
                    case "PresentationPath":
                        result = DAVO.Collection?.PresentationPath?.ToPath();
                        break;
                }
                return result;
            }
        }

        /// <summary>
        /// Collection objects take the bindings from their replication settings. Search results
        /// look up the manifest entry keyed by the first two path segments. When neither yields
        /// bindings, a new RepositoryLocatorList is returned, so the result is never null.
        /// </summary>
        private async Task<IRepositoryBindingSource> GetRepositoryBindings(AONDAVObject davo)
        {
            IRepositoryBindingSource result = null;
            var entry = davo.Collection;
            if (entry != null) result = entry.Replication?.RepositoryBindings;
            else
            {
                IManifestEntry mentry = null;
                if(davo.IsSearchResult && (mentry = await Collections.ManifestCache.GetEntry(davo.Path.Take(2)))!=null)
                {
                    result = mentry.GetContentRepositories();
                }
            }
            result = result ?? new RepositoryLocatorList(); // fake default
            return result;
        }

        /// <summary>
        /// Only files with stats can be read. The stream is opened from the stats through the
        /// repository bindings, and the first manifest transformation that matches the relative
        /// path is applied, or a plain CopyContent when none matches. The returned count is always
        /// 0.
        /// </summary>
        public virtual async Task<int> ReadContent(IDAVObject info, Stream destination)
        {
            var davo = ValidateDAVObject(info);
            if (davo.IsFile == false)
                throw new DAVException(403, "E4339-01: object is not a file.");
            Check(davo.Stats != null, "E4543-10: missing file stats.");
            var bs = await GetRepositoryBindings(davo);

            using (var source = DORLERIAStreamFactory.OpenFile(davo.Stats, bs))
            {
                var rules = davo.Collection?.Manifest?.Transformations;
                IContentTransformation ct;
                IContentTransformation transform;
                if (rules!=null 
                    && (ct = rules.GetContentTransformations(davo.RelativePath).FirstOrDefault()) != null
                    ) transform = ct;
                else transform = new DORLERIA.Publications.Transformations.CopyContent();
                var context = new DAVContentTransformationContext(davo);
                await transform.Transform(context, source, destination);
            }
            return 0;
        }
    }

}
