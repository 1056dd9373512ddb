/*
 * Computes a SHA-256 checksum for the path given to the "checksum" command and prints it. Parse
 * turns tokens into options and a path. ExecuteAsync looks up the path's stats through a
 * projector. It hashes a file's bytes directly, or, for a directory or collection, hashes a UTF-8
 * text listing built by walking its change-set snapshot recursively. When content checking is on,
 * stream contents met during that walk are queued and read through again after the main checksum.
 * The result is printed in full or as the bare digest, then stored in Result.
 */
using DORLERIA.Changes;
using DORLERIA.Extensions;
using DORLERIA.FileSystems;
using DORLERIA.Repositories;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using DORLERIA.Shell.Data;
using DORLERIA.Streams.IO;
using DORLERIA.Streams.IO.Contexts;
using Common;
using Common.Collections;
using Security.Streams;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DORLERIA.Shell.Model
{
    [CommandName("checksum")]
    public class ChecksumInstruction : InstructionModelAsync
    {
        public PathSpecModel Path { get; set; }

        public bool IncludeDeleted { get; set; }

        public ChecksumFormat Format { get; set; }

        private Queue<IStreamContent> ContentQueue { get; }

        public OrderedSet<IRepositoryLocator> Repositories { get; }

        public ChecksumResult Result { get; private set; }

        public bool ValidateContent { get; set; }

        public ChecksumInstruction()
        {
            ContentQueue = new Queue<IStreamContent>();
            Repositories = new OrderedSet<IRepositoryLocator>();
        }

        /// <summary>
        /// Options may come in any order. "-l" affects only the next path token: it becomes
        /// PathSpecModel's second argument and is then cleared. Only the first non-option token is
        /// taken as the path and later ones are ignored. Any unknown token starting with "-"
        /// throws.
        /// </summary>
        public static ChecksumInstruction Parse(IEnumerable<string> tokens)
        {
            bool f = false;
            ChecksumInstruction m = new ChecksumInstruction();

            foreach (var t in tokens)
            {
                if (t.StartsWith("-"))
                {
                    switch (t)
                    {
                        case "-l":
                            f = true;
                            break;

                        case "-c":
                            {
                                m.Format = ChecksumFormat.Compact;
                                break;
                            }
                        case "-cc":
                        case "--check-content":
                            {
                                m.ValidateContent = true;
                                break;
                            }
                        default:
                            throw new ArgumentException($"E4522-02: option {t.Quote()} was not supported.");
                    }
                }
                else if (m.Path == null)
                {
                    m.Path = new PathSpecModel(t, f);
                    f = false;
                }
            }

            return m;
        }

        public override async Task ExecuteAsync(IInstructionContext ic)
        {
            int streamschecked = 0;

            if (this.Path == null)
                throw new ArgumentException($"E4938-19: path specification required.");

            IFileSystemProjector fs = ic.GetProjector(Path.IsLocal, false);
            string rpath = this.Path.PathString;
            Change stats = fs.Stats(rpath);
            ChecksumResult result;

            // A null stats result counts as deleted, so a missing path and a deleted entry both
            // end in FileNotFoundException.
            switch (stats?.Kind ?? Template.Deleted)
            {
                case Template.File:
                    result = ChecksumFile(fs, rpath);
                    break;

                case Template.Directory:
                case Template.Collection:
                    result = ChecksumDirectory(fs, rpath);
                    break;

                default:
                    throw new FileNotFoundException($"E4520-23: file not found.");
            }

            // The queue is filled only inside ChecksumDirectory when ValidateContent is set. For a
            // single file, or without the option, this loop does nothing and no count is printed.
            while (0 < this.ContentQueue.Count)
            {
                await this.ChecksumContent(this.ContentQueue.Dequeue());

                streamschecked++;
            }

            if (0 < streamschecked && !ic.IsSilent)
                ic.Print($"D5053-08: checked {streamschecked} stream(s).");

            if (!ic.IsSilent)
            {
                switch (this.Format)
                {
                    default:
                        {
                            ic.Print($"D5155-11: checksum result:\n{result.ToDebugString()}");
                            break;
                        }
                    case ChecksumFormat.Compact:
                        {
                            ic.Print(result.Digest.To20String());
                            break;
                        }
                }
            }

            // Result is assigned only after every step above succeeds, so an exception leaves the
            // previous value in place.
            result.WasContentChecked = ValidateContent;
            Result = result;
        }

        private ChecksumResult ChecksumFile(IFileSystemProjector fs, string rpath)
        {
            // The file is opened for reading only, since the stream is only read.
            using (Stream fstream = fs.OpenFile(rpath, FileMode.Open, FileAccess.Read))
            {
                return ChecksumStream(fstream);
            }
        }

        /// <summary>
        /// Hashes by copying the whole stream into a digest-computing write stream. The byte count
        /// comes from the stream's Length, so the stream must support it, and every call reports
        /// exactly one file.
        /// </summary>
        private ChecksumResult ChecksumStream(Stream argument)
        {
            ChecksumResult result = new ChecksumResult();

            using (SHA256DigestWriteStream shastream = new SHA256DigestWriteStream())
            {
                argument.CopyTo(shastream);

                result.Format = "SHA-256";
                result.Digest = shastream.GetDigest();
                result.NumberOfBytes = argument.Length;
                result.NumberOfFiles = 1;
            }

            return result;
        }

        /// <summary>
        /// The digest covers the text listing written by AccumulateCheckData, not the files' bytes.
        /// It therefore changes when a name, kind, stored digest, or the order or nesting of
        /// elements changes. The snapshot is given the repository locations before it is walked.
        /// </summary>
        private ChecksumResult ChecksumDirectory(IFileSystemProjector fs, string rpath)
        {
            ChecksumResult result = new ChecksumResult();
            ChangeSet snap = fs.IO.GetSnapshot(rpath);
            snap.WithRepositories(this.Repositories.Select(r => r.Location));

            Trace(this.Verbose, $"R5156-02: checksum directory change-set:", snap.ToDebugString());

            using (MemoryStream shastream = new MemoryStream())
            {
                // Encoding.UTF8 makes the writer emit a byte-order mark at the start of the empty
                // stream, so the hashed bytes begin with it. leaveOpen keeps the memory stream
                // usable until hashing and logging are done.
                using (StreamWriter writer = new StreamWriter(shastream, Encoding.UTF8, 65536, leaveOpen: true))
                {
                    this.AccumulateCheckData(result, writer, snap);
                    // Without this flush, text still buffered in the writer would be missing from
                    // the digest.
                    writer.Flush();

                    // Rewound so hashing starts at the first byte rather than at the end of the
                    // written data.
                    shastream.Position = 0;

                    result.Format = "SHA-256(U4314-03)";
                    result.Digest = shastream.ToSHA256();

                    if (this.Verbose)
                    {
                        Log.CreateDebug().WithHeader($"M4314-05: checksum directory text-stream:").WithData(Encoding.UTF8.GetString(shastream.ToArray())).Submit();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Writes one line per Change: its kind, its name and, for stream content, the base32
        /// digest. It then writes the children between a "{" line and a "}" line, recursing
        /// depth-first. For example, a directory holding one file yields the directory line, "{",
        /// the file line with its digest and "}", each ending in "\n". A container with no
        /// remaining children gets no braces.
        /// </summary>
        private void AccumulateCheckData(ChecksumResult result, StreamWriter writer, IChangeContainer container)
        {
            string line;

            if (container is Change ci)
            {
                switch (ci.Kind)
                {
                    case Template.File:
                        result.NumberOfFiles++;
                        break;

                    case Template.Directory:
                        result.NumberOfDirectories++;
                        break;
                }

                line = $"{ci.Kind.ToString()} {ci.Name}";

                if (ci.Content is IStreamContent sc)
                {
                    // A missing digest is computed on the spot. If it is still absent, the element
                    // cannot be written into the listing and the whole checksum fails.
                    if (sc.OriginalDigest == null)
                    {
                        sc.CalculateDigest();

                        if (sc.OriginalDigest == null)
                        {
                            throw new ArgumentException($"E2135-14: encountered stream with no digest, element {ci.Name.Quote()}.");
                        }
                    }

                    line = $"{line} {sc.OriginalDigest.ToBase32()}";

                    // Sizes are added only for stream contents that report one, so NumberOfBytes
                    // can be lower than the real total.
                    if (sc.FileSize.HasValue)
                    {
                        result.NumberOfBytes += sc.FileSize.Value;
                    }

                    if (this.ValidateContent)
                    {
                        this.ContentQueue.Enqueue(sc);
                    }
                }

                writer.Write(line);
                writer.Write("\n");
            }

            IEnumerable<Change> enumerable = container.Elements;

            // Deleted elements are dropped unless IncludeDeleted is set. Parse never sets it, so
            // from the command line they are left out.
            if (!this.IncludeDeleted)
            {
                enumerable = enumerable.Where(i => i.Kind != Template.Deleted);
            }

            if (enumerable.Any())
            {
                writer.Write("{\n");

                foreach (var h in enumerable)
                {
                    this.AccumulateCheckData(result, writer, h);
                }

                writer.Write("}\n");
            }
        }

        /// <summary>
        /// Hashes a queued content stream the same way as a plain file, while a read context
        /// carrying the repositories is open. The work runs synchronously.
        /// </summary>
        private async Task<ChecksumResult> ChecksumContent(IStreamContent content)
        {
            ChecksumResult result;

            using (RepositoryReadContext rrc = new RepositoryReadContext(null).WithRepositories(this.Repositories))
            {
                using (Stream fstream = content.GetContent())
                {
                    result = ChecksumStream(fstream);
                }
            }

            return await Task.FromResult(result);
        }
    }
}
