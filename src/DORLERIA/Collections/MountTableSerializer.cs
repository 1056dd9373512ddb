/*
 * Reads and writes a mount table as UTF-8 text, one entry per line. Load trims each line and skips
 * blank ones. Lines starting with # go to the table as comments, and every other line becomes a
 * record through ParseRecord. Lines that fail to parse, or that the table rejects with an
 * ArgumentException, are logged and skipped. EncodeRecord writes the same path, URI, -u and -r
 * form that ParseRecord reads back. Save writes the table's Lines in order, so comments and
 * records come out as the table holds them.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.IO;

using Common;
using DORLERIA.Collections.Data;

namespace DORLERIA.Collections
{
    public class MountTableSerializer
    {
        public MountTable Load(Stream content)
        {
            string line;

            var result = new MountTable();

            // The final true leaves the caller's stream open after the reader is disposed, and the
            // byte order mark flag lets a BOM in the content override UTF-8.
            using (var reader = new StreamReader(content, Encoding.UTF8, true, 4096, true))
            {
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();

                    if (0 < line.Length)
                    {
                        if (line.StartsWith("#"))
                        {
                            result.LoadComment(line);
                        }
                        else
                        {
                            var temp = ParseRecord(line);

                            if (temp != null)
                            {
                                // A rejected record costs only its own line; loading continues
                                // with the next one.
                                try
                                {
                                    result.LoadRecord(temp);
                                }
                                catch (ArgumentException e)
                                {
                                    Log.CreateWarning().WithHeader("W4372-15: DORLERIA mount table parsing error ignored: " + e.Message).WithExceptionData(e).Submit();
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        public void Save(MountTable table, Stream content)
        {
            // leaveOpen is true here as well: disposing the writer flushes it but leaves the
            // stream for the caller to close.
            using (var writer = new StreamWriter(content, Encoding.UTF8, 4096, true))
            {
                foreach (string line in table.Lines)
                {
                    writer.WriteLine(line);
                }
            }
        }

        public static string EncodeRecord(MountTableRecord record)
        {
            string result;

            string mountpath = MountTable.ValidateMountPath(record.MountPath);

            // Only the mount path and the user name are quoted, and only when they contain a
            // space; the URI and repository values are written as they are. Example: path /mnt,
            // URI u, user x and repositories r1, r2 give "/mnt u -u x -r r1 -r r2".
            result = QuoteIfNecessary(mountpath) + " " + record.CollectionURI;

            if (record.UserName != null)
            {
                result += " -u " + QuoteIfNecessary(record.UserName);
            }

            if (record.Repositories is { } repos)
            {
                result += " " + repos
                    .Select(u => "-r " + u)
                    .ToSeparatorList(" ");
            }

            return result;
        }

        private static string QuoteIfNecessary(string argument)
        {
            return argument.Contains(' ') ? argument.Quote() : argument;
        }

        private MountTableRecord? ParseRecord(string line)
        {
            MountTableRecord? result;

            try
            {
                var split = new CommandTokenizer().Split(line);

                result = new MountTableRecord();
                // With fewer than two tokens, the missing path or URI is left null here.
                result.MountPath = split.FirstOrDefault();
                result.CollectionURI = split.Skip(1).FirstOrDefault();

                // State 1 expects an option, 2 the value for -r, and 3 the value for -u. Example:
                // tokens [/mnt, u, -r, r1, -u, x] add r1 to Repositories and set UserName to x. A
                // repeated -u keeps the last value, and an option with no value at the end of the
                // line is dropped.
                var state = 1;

                for (int i = 2; i < split.Length; i++)
                {
                    var token = split[i];

                    switch (state)
                    {
                        case 1:
                            switch (token)
                            {
                                case "-r": state = 2; break;
                                case "-u": state = 3; break;
                                default:
                                    throw new ArgumentException($"E4372-16: DORLERIA mount record argument {token.Quote()}.");
                            }
                            break;
                        case 2:
                            result.Repositories = result.Repositories ?? new List<string>();
                            result.Repositories.Add(token); state = 1;
                            break;
                        case 3:
                            result.UserName = token; state = 1;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including an unknown option, is logged and gives null, which Load
                // skips.
                Log.CreateWarning().WithHeader($"W4372-15: DORLERIA mount table parsing error ignored: " + e.Message).WithExceptionData(e).Submit();
                result = null;
            }           

            return result;
        }
    }
}
