/*
 * Copies the file changes that a namespace's Read returns into a new ZIP archive written to a
 * caller-supplied stream, and counts the files and bytes copied. Each file change becomes one
 * archive entry whose bytes come from DORLERIAStreamFactory.OpenFile.
 */
using DORLERIA.Changes;
using DORLERIA.Extensions;
using DORLERIA.Interfaces;
using DORLERIA.Streams;
using Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using static DORLERIA.Extensions.ChangeExtensions;

namespace DORLERIA.Namespaces
{
    public class ZipBuilderResult
    {
        public int NumberOfFiles;

        public long NumberOfBytes;

        public TimeSpan Duration;
    }

    public class ZipFileBuilder
    {
        static bool Verbose => false;

        /// <summary>
        /// Logs only when condition is true. Verbose is fixed to false, so the per-file trace in
        /// WriteToZip is never submitted.
        /// </summary>
        static void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
            {
                Log.Create(severity).WithHeader("[{0,-30}] {1}", "ZipFileBuilder", message).WithData(data).Submit();
            }
        }

        public static ZipBuilderResult WriteToZip(INamespaceIO ns, Stream destination)
        {
            var result = new ZipBuilderResult();
            var cset = ns.Read();
            // This ZipArchive constructor does not leave the stream open, so disposing the archive
            // writes the central directory and also closes destination. The output is complete
            // only once this block ends.
            using (var archive = new ZipArchive(destination, ZipArchiveMode.Create))
            {
                cset.Filter(
                    c =>
                    {
                        // Changes that are not files get no entry of their own, so a directory
                        // appears only through the paths of the files inside it.
                        if (c.Change.IsFile())
                        {
                            var path = c.Path.ToPath();
                            Trace(Verbose, LogSeverity.Debug, $"M4833-17: ZIP builder including {path.Quote()} ...");
                            var archiveEntry = archive.CreateEntry(path);
                            using (var source = DORLERIAStreamFactory.OpenFile(c.Change))
                            using (var destinationStream = archiveEntry.Open())
                            {
                                source.CopyTo(destinationStream);
                                ++result.NumberOfFiles;
                                // Adds the source length, not the compressed size. For example,
                                // files of 100 and 50 bytes give 150, however well they compress.
                                result.NumberOfBytes += source.Length;
                            }
                        }

                        return true;
                    });
            }

            return result;
        }
    }
}
