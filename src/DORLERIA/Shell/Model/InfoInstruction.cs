/*
 * Implements info. Parse collects paths and tags each with the locality set by the options before
 * it. Execute builds an InfoRecord for each path and prints it as a debug string. GetInfo reads
 * stats through the projector that matches the path's locality, adds the collection URI for
 * non-local paths and the file system times for local ones. ExecutePath prints a more detailed
 * report, with stream locators and collection details, and throws when the object has no stats.
 */
using DORLERIA.Changes;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using Common;
using System;
using System.Collections.Generic;
using System.IO;

namespace DORLERIA.Shell.Model
{
    [CommandName("info")]
    public class InfoInstruction : InstructionModel
    {
        public List<PathSpecModel> PathList { get; }

        public static InfoInstruction Parse(IEnumerable<string> tokens)
        {
            // Locality is sticky: -l or --local marks every following path local until -l- turns
            // it off. Example: a -l b c -l- d makes b and c local and leaves a and d non-local.
            var local = false;

            var obj = new InfoInstruction();
            foreach (var token in tokens)
            {
                if (token.StartsWith("-"))
                {
                    switch (token)
                    {
                        case "-l":
                        case "--local":
                            local = true;
                            break;

                        case "-l-":
                            local = false;
                            break;

                        default:
                            // Any other token starting with a dash is rejected, so a path given
                            // here cannot begin with one.
                            throw new ArgumentException("E5261-07: option " + token.Quote() + " was not supported.");
                    }
                }
                else
                {
                    obj.PathList.Add(new PathSpecModel(token, local));
                }
            }
            return obj;
        }

        public InfoInstruction()
        {
            PathList = new List<PathSpecModel>();
        }

        public override void Execute(IInstructionContext ic)
        {
            foreach (var path in PathList)
            {
                var data = GetInfo(ic, path);

                // GetInfo always returns a record, so every path is printed, even one with no
                // stats.
                if (data != null)
                {
                    ic.Print("D5261-08: Object Information " + path.PathString.Quote() + ":\n" + data.ToDebugString());
                }
            }
        }

        private InfoRecord GetInfo(IInstructionContext ic, PathSpecModel path)
        {
            var obj = new InfoRecord();
            // The projector and the collection lookup both follow the path's locality flag.
            var fs = ic.GetProjector(path.IsLocal);
            Collections.ICollectionManagerEntry collection = null;

            if (!path.IsLocal)
            {
                // Non-local paths also open their collection from the path segments so that its
                // URI can be reported.
                collection = ic.Collections.OpenCollection(path.Segments, true);
            }

            obj.Path = path.PathString;
            // Stats may return null. In that case only Path and, for local paths, the file times
            // are filled, and the nullable fields stay null.
            var change = fs.Stats(path.PathString);
            if (change != null)
            {
                obj.IncarnationTime = change.Incarnation;
                obj.ChangeTime = change.ChangeTime;
                obj.Kind = change.Kind;
                // A file size is known only when the content is stream content.
                if (change.Content is IStreamContent stream)
                {
                    obj.FileSize = stream.FileSize;
                }
            }

            if (collection != null)
            {
                obj.CollectionURI = collection.CollectionURI;
            }

            if (path.IsLocal)
            {
                // Local paths also read creation and last-write times through FileInfo. For a
                // missing file these come back as FileInfo's placeholder times rather than as an
                // exception.
                var fileInfo = new FileInfo(path.PathString);
                obj.CreationTime = fileInfo.CreationTime;
                obj.LastWriteTime = fileInfo.LastWriteTime;
            }
            return obj;
        }

        private void ExecutePath(IInstructionContext ic, PathSpecModel path)
        {
            var filePath = path.PathString;
            Collections.ICollectionManagerEntry collection = null;
            var fs = ic.GetProjector(path.IsLocal);

            if (!path.IsLocal)
            {
                collection = ic.Collections.OpenCollection(path.Segments, true);
            }

            // Unlike GetInfo, a null stats result here is an error, thrown below as
            // FileNotFoundException.
            var change = fs.Stats(filePath);

            if (change != null)
            {
                var stream = change.Content as IStreamContent;

                ic.Print("-- object information " + filePath.Quote() + ":");
                ic.Print(new
                {
                    change.Kind,
                    change.Name,
                    stream?.FileSize,
                    FileSystem = fs.ToString()
                }.ToDebugString());

                // When a stream source is present, it is resolved against the repository at "."
                // and, if that yields a locator, the locator and every repository stream it
                // enumerates are printed.
                var location = stream?.Source;

                if (location != null)
                {
                    var loc = Streams.LocatorFormatter.FromSourceString(location, ic.GetRepository("."));

                    if (loc != null)
                    {
                        ic.Print(loc.ToDebugString());
                        foreach (var info in new Streams.LocatorEnumerator().WithLocator(loc).GetRepositoryStreams())
                        {
                            ic.Print(info.ToDebugString());
                        }
                    }
                }

                if (collection != null)
                {
                    // Collection details include a SHA-256 digest of the URI next to the URI
                    // itself, plus the projector type name and the master repository location when
                    // one exists.
                    ic.Print(new
                    {
                        Projector = fs.GetType().Name,
                        RepositoryLocation = collection.MasterRepository?.Location,
                        CollectionURI = collection.CollectionURI,
                        CollectionURIDigest = collection.CollectionURI.ToSHA256(),
                        ToString = collection.ToString(),
                        FileName = collection.FileName,
                        collection.IsWritable
                    }.ToDebugString());
                }
            }
            else
            {
                throw new FileNotFoundException("E4275-10: object " + filePath.Quote() + " was not found.");
            }
        }

        /// <summary>
        /// Flat holder whose public fields are printed by ToDebugString. The nullable fields stay
        /// null when no stats are found, and the two plain DateTime fields keep default(DateTime)
        /// for non-local paths.
        /// </summary>
        private class InfoRecord
        {
            public DateTime? IncarnationTime;
            public DateTime? ChangeTime;
            public Template Kind;
            public DateTime LastWriteTime;
            public DateTime CreationTime;
            public long? FileSize;
            public string Path;
            public string CollectionURI;
        }
    }
}
