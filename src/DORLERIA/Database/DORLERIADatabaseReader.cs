/*
 * Rebuilds the stored state of one collection into a tree of Change objects under a ChangeSet.
 * Read turns ReadOptions into QueryParameters and confirms through CanTraverse that each level of
 * the requested path exists. It then loads repository bindings and streams rows from
 * DORLERIA_P_CollectionRead, attaching each row under its parent with a stack of open entries,
 * root first. ReadChangeRecord decodes the rows, and ParseChange turns them into changes with
 * stream content and a resolved repository. Rows with stream content need RepositoryResolver set
 * through WithRepositoryResolver first, because AssociateRepository calls it directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Common;
using Common.Data;
using Common.Collections;

using DORLERIA.Diagnostics;
using DORLERIA.Changes;
using DORLERIA.Content;
using DORLERIA.Content.Streams;
using DORLERIA.Database.Abstract;
using DORLERIA.Database.Results;
using DORLERIA.Extensions;
using DORLERIA.Interfaces;

namespace DORLERIA.Database
{
    public class DORLERIADatabaseReader : AONDBObject
    {
        /// <summary>
        /// Maps a repository URI taken from a row to a repository object; AssociateRepository
        /// applies any non-null result to that row's stream content.
        /// </summary>
        protected Func<string,object> RepositoryResolver { get; private set; }

        public DORLERIADatabaseReader() {}

        /// <summary>
        /// Read tracing follows the AONDBReadTraceFlag switch; subclasses can override either
        /// property to turn read tracing or SQL logging on.
        /// </summary>
        protected virtual bool ShowReading => ClassTrace.IsTraceEnabled(typeof(AONDBReadTraceFlag));
        protected virtual bool ShowReadSQL => false;

        /// <summary>
        /// Writes one row with its container time, incarnation, change time, kind and path; Read
        /// passes "|" for raw rows and "*" for the change built from a row.
        /// </summary>
        private void TraceRecord(ChangeRecord record, string kind, object data)
        {
            Trace(ShowReading,
                "M4298-10: DORLERIA database READ "
                + kind + " "
                + record.ContainerTime.ToString("O") + " "
                + record.Incarnation.ToString("O") + " "
                + record.ChangeTime.ToString("O") + " "
                + record.Kind.ToString().PadRight(12) + " "
                + record.ItemPath?.ToPath()
                , data);
        }

        /// <summary>
        /// Returns this so the resolver can be chained onto construction before calling Read.
        /// </summary>
        public DORLERIADatabaseReader WithRepositoryResolver(Func<string,object> resolver)
        {
            this.RepositoryResolver = resolver;
            return this;
        }

        /// <summary>
        /// Returns an empty ChangeSet when the path cannot be traversed; otherwise the tree holds
        /// every row the stack matching accepted, minus Delete changes unless IncludeDeleted is
        /// set.
        /// </summary>
        public ChangeSet Read(DbCommandContext db, string colluri, ReadOptions query)
        {
            query = query ?? new ReadOptions();
            var qp = TranslateQuery(query);

            // We build the result in pieces, starting with an empty ChangeSet.
            var result = ChangeSetFactory.CreateChangeSet();

            if (!CanTraverse(db, qp, colluri))
            {
                // This happends if the path does not exists in some past.
                return result;
            }

            // This is null when the collection has no binding rows, see ReadRepositoryBindings.
            result.BindingSource = ReadRepositoryBindings(db, colluri);

            db.PrepareProcedure("DORLERIA_P_CollectionRead");
            db.AddParameter("CollectionURI", colluri);
            db.AddParameter("ItemPathPrefix", qp.ItemPathPrefix);
            db.AddParameter("IncludeDeleted", qp.IncludeDeleted);
            db.AddParameter("MinDepth", qp.MinDepth);
            db.AddParameter("MaxDepth", qp.MaxDepth);
            db.AddParameter("TrimLength", qp.TrimLength);

            TraceSP(ShowReading, db, null, "("+colluri+", "+qp.ItemPathPrefix+")");

            using(var reader = db.Command.ExecuteReader())
            {
                // stack[0] is the ChangeSet root and stack[1 + i] holds the change for
                // ItemPath[i], so the stack mirrors the path of the last attached row.
                var stack = new List<StackEntry>();
                stack.Add(new ChangeSetEntry(result));

                // Every result set the procedure returns goes through the same matching, and the
                // stack is kept across result sets.
                do {
                while(reader.Read())
                {
                    var record = ReadChangeRecord(reader);
                    TraceRecord(record, "|", record.ToDebugString());

                    int recordDepth = record.ItemPath.Count;
                    // A row with a NULL path gets an empty path from ReadPath and fails this
                    // check.
                    Check(0 < recordDepth);

                    // d counts the leading segments this row shares with the stack; for example, a
                    // stack of $, a, b and a row path a/c give d = 1, because "a" matches and "c"
                    // differs from "b".
                    int d = 0;
                    for (; d < recordDepth && (1 + d) < stack.Count; d++)
                    {
                        if (record.ItemPath[d] != stack[1 + d].Name)
                        {
                            break;
                        }
                    }

                    // The branch below accepts only a row whose parent is on the stack (d = depth
                    // - 1) or that repeats the stack top (d = depth). A row two or more levels
                    // below the matched prefix is skipped, so parents must be read before their
                    // children.
                    Check(d <= recordDepth);

                    // This is the maximum stack depth, like if the ChangeSet is the current, i.e.,
                    // if /$/a/b/c, $ is the depth=0, end d=3 is the maximum allowed.

                    if (! (d + 1 < recordDepth))
                    {
                        // Pops the entries past the shared prefix; in the example, $, a, b becomes
                        // $, a and top is a.
                        stack = stack.Take(1 + d).ToList();
                        var top = stack.Last();

                        // Here d = depth - 1, so only the last segment of the row's path is new.
                        if (d < recordDepth)
                        {
                            // A parent with an incarnation is extended only by rows whose
                            // ContainerTime equals it; rows for another incarnation of the same
                            // parent path are skipped.
                            if (top.Container is Change change && change.Incarnation is DateTime incarnation && incarnation != record.ContainerTime)
                            {
                                continue;
                            }

                            // Because of the branch conditions this holds exactly one name, so the
                            // loop builds one Change and pushes one entry.
                            var suffixNames = record.ItemPath.Skip(d);

                            Change suffix = null;
                            List<Change> intermediates = new List<Change>();

                            foreach (string name in suffixNames.Reverse())
                            {
                                if (suffix == null)
                                {
                                    suffix = ParseChange(record, name, query.ContentSource);
                                }
                                else
                                {
                                    suffix = suffix.PrependPath(name);
                                }

                                intermediates.Insert(0, suffix);
                            }

                            TraceRecord(record, "*", suffix.ToDebugString(0));

                            // The new change is attached to its parent and then pushed, so the
                            // next row can match it as the stack top.
                            top.Container.AddElement(suffix);

                            foreach(var item in intermediates)
                            {
                                stack.Add(new ChangeEntry(item));
                            }

                            // Records the row's repository on the newly pushed change;
                            // AddRepository ignores the value ".".
                            stack.Last().AddRepository(record.RepositoryURI);
                        }
                        else
                        {
                            // Rows that reach this branch repeat an already attached path, and
                            // IncludeHistory is rejected here. A repeat with the same incarnation
                            // and change time only adds its repository to the existing change; any
                            // other repeat row is dropped.
                            Check(! query.IncludeHistory, "E4188-02: TODO: implement DORLERIA history reading.");

                            // An inner node which is already in the stack.

                            if (top is ChangeEntry ent && ent.Change is Change ch && ch.Incarnation == record.Incarnation && ch.ChangeTime == record.ChangeTime)
                            {
                                // Add the repository because we're re-using the stack change with extra information.
                                top.AddRepository(record.RepositoryURI);
                            }
                        }

                        // After each accepted row, the stack names below the root spell that row's
                        // path; rows skipped by the incarnation test never reach this check.
                        Check((stack.Skip(1).Select(e => e.Name)).ToPath() == record.ItemPath.ToPath());
                    }
                } // while

                } while(reader.NextResult());
            }

            // Removes DORLERIADelete changes from the built tree when deleted items were not
            // requested.
            if (! query.IncludeDeleted)
            {
                result = result.Filter(e => e.Change.Kind != Template.DORLERIADelete, false);
            }

            // Logs the query, the command and the resulting tree when any of the verbosity
            // switches is on.
            if (Verbose || ShowReading || ShowReadSQL)
            {
                Log.CreateDebug()
                .WithHeader("["+this.ToString().PadRight(30)+"] M4184-10: DORLERIA collection SQL " + (colluri + "/" + qp.Path.ToPath()).Quote() + ":")
                    .WithFormattedData(query)
                    .WithData(db.ToDebugString())
                    .WithData(result.ToDebugString())
                    .Submit();
            }

            return result;
        }

        /// <summary>
        /// Returns null rather than an empty set when the collection has no binding rows; only
        /// column 1 of each row is used.
        /// </summary>
        private OrderedSet<string> ReadRepositoryBindings(DbCommandContext db, string colluri)
        {
            OrderedSet<string> result = null;

            db.PrepareProcedure("DORLERIA_P_CollectionBindings");
            db.AddParameter("CollectionURI", colluri);
            
            TraceSP(ShowReading, db, null, "("+colluri+")");

            using(var reader = db.Command.ExecuteReader())
            {
                while(reader.Read())
                {
                    string path = reader.ReadString(1);

                    result = result ?? new OrderedSet<string>();
                    result.Add(path);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true without querying when the path has zero or one segment. Otherwise it
        /// queries each prefix in turn, passing the container time returned for the previous level.
        /// For a/b it asks for a with the default DateTime, then for a/b with the time read for a.
        /// The first missing prefix stops the loop and returns false.
        /// </summary>
        private bool CanTraverse(DbCommandContext db, QueryParameters qp, string colluri)
        {
            bool canTraverse = true;

            if (1 < qp.Path.Length)
            {
                // Verify that the container exists at in present.
                // We assume that restoring to containers that are not
                // present is impossible because we do not store the
                // necessary parent-child relationship.

                var time = default(DateTime);
                foreach(var len in Enumerable.Range(1, qp.Path.Length))
                {
                    var path = qp.Path.Take(len).ToPath();

                    db.PrepareProcedure("DORLERIA_P_CollectionTraverse");
                    db.AddParameter("CollectionURI", colluri);
                    db.AddDateTimeParameter("ContainerTime", time);
                    db.AddParameter("ItemPath", path);

                    TraceSP(false, db, null, "("+colluri+", "+path+")");

                    using(var reader = db.Command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            time = reader.ReadDateTime(0);
                        }
                        else
                        {
                            Warning(ShowWarnings, "B4967-11: traverse path " + path.Quote() + " not found.", Log.GetStackTrace());
                            canTraverse = false;
                            break; // Not found in present.
                        }
                    }
                }
            }

            return canTraverse;
        }

        /// <summary>
        /// MinDepth is the path length, or one less with IncludeSelf, and never below 0. TrimLength
        /// is the string length of the path text of the first MinDepth segments with IncludeSelf,
        /// or of the whole path otherwise.
        /// </summary>
        private QueryParameters TranslateQuery(ReadOptions options)
        {
            options = options ?? new ReadOptions();

            var qp = new QueryParameters();
            qp.Path = options.Path ?? EmptyPath;
            qp.ItemPathPrefix = qp.Path.ToPath();
            qp.IncludeDeleted = options.IncludeDeleted ? 1 : 0;

            int fromdepth = qp.Path.Length;
            
            // Technically, we can start at mindepth=0, but in that case we'll
            // wind up returning the *container metadata* in the XML document.
            // This is defensible, as with GIT project, but we don't want it.

            qp.MinDepth = options.IncludeSelf ? fromdepth - 1 : fromdepth;
            qp.MinDepth = Math.Max(0, qp.MinDepth);

            qp.TrimLength = (options.IncludeSelf
                ? qp.Path.Take(qp.MinDepth).ToPath()
                : qp.Path.ToPath()).Length;

            // A missing MaximumDepth means int.MaxValue, and clamping it to 256 keeps MinDepth +
            // reldepth from overflowing. For example, path a/b without IncludeSelf and
            // MaximumDepth 1 gives MinDepth 2 and MaxDepth 3; with no MaximumDepth, MaxDepth is
            // 258.
            int reldepth = options.MaximumDepth.GetValueOrDefault(int.MaxValue);
            reldepth = Math.Min(reldepth, 256);
            qp.MaxDepth = qp.MinDepth + reldepth;

            return qp;
        }

        /// <summary>
        /// Holds the values passed as procedure parameters, with IncludeDeleted as 0 or 1; Path
        /// also drives CanTraverse and the debug header.
        /// </summary>
        private class QueryParameters
        {
            public string[] Path;
            public string ItemPathPrefix;
            public int IncludeDeleted;
            public int MinDepth;
            public int MaxDepth;
            public int TrimLength;
        }

        /// <summary>
        /// Name is the path segment the entry stands for ("$" for the root) and is compared with
        /// row paths in Read; Container receives the child changes and repositories.
        /// </summary>
        private abstract class StackEntry {
            public readonly string Name;
            public IChangeContainer Container { get; private set; }

            public StackEntry(IChangeContainer cset, string name)
            {
                this.Container = cset;
                this.Name = name;
            }

            public override string ToString()
            {
                return GetType().Name + "(" + Name + ")";
            }

            public void AddRepository(string argument)
            {
                if ("." != argument)
                {
                    // Add the repository argument to the descriptor.
                    Container.WithRepository(argument);
                }
            }
        };

        private class ChangeSetEntry : StackEntry {
            public ChangeSetEntry(ChangeSet cset) : base(cset, "$") { }
        };

        /// <summary>
        /// Keeps the typed Change so a repeated row can compare its incarnation and change time.
        /// </summary>
        private class ChangeEntry : StackEntry {
            public Change Change { get; }
            public ChangeEntry(Change change) : base(change, change.Name)
            {
                this.Change = change;
            }
        }

        /// <summary>
        /// Column map: 1 path, 2 kind, 3 incarnation, 4 change time, 5 original digest, 6
        /// repository URI, 7 stream locator, 8 author, 9 file size, 10 container time, 11 RTS, 12
        /// depth, 13 aggregated flag. Column 0 is not read, and NULL digest, repository, locator or
        /// size become null.
        /// </summary>
        public static ChangeRecord ReadChangeRecord(IDataReader reader)
        {
            var row = new ChangeRecord();
            row.Kind = ReadKind(reader, 2);
            row.ItemPath = ReadPath(reader, 1).ToList();
            row.Incarnation = reader.ReadDateTime(3);
            row.ChangeTime = reader.ReadDateTime(4);
            row.OriginalDigest = reader.IsDBNull(5) ? null : reader.ReadBinary(5);
            row.RepositoryURI = reader.IsDBNull(6) ? null : reader.ReadString(6);
            row.StreamLocator = reader.IsDBNull(7) ? null : reader.ReadBinary(7);
            row.Author = reader.ReadString(8);
            row.FileSize = reader.IsDBNull(9) ? null : new long?(reader.GetInt64(9));
            row.ContainerTime = reader.ReadDateTime(10, true);
            row.RTS = reader.ReadDateTime(11);
            row.Depth = reader.ReadInt32(12, true);
            row.IsAggregated = reader.ReadInt32(13, true) != 0;
            return row;
        }

        /// <summary>
        /// A NULL kind yields the default Template value.
        /// </summary>
        private static Template ReadKind(IDataReader reader, int colindex)
        {
            return reader.IsDBNull(colindex) ? default(Template) : (Template) reader.ReadInt32(2);
        }

        /// <summary>
        /// Parses the path text into segments; a NULL path gives an empty sequence.
        /// </summary>
        private static IEnumerable<string> ReadPath(IDataReader reader, int colindex)
        {
            if (! reader.IsDBNull(colindex))
            {
                string path = reader.ReadString(colindex);
                return Common.PathBuilder.Parse(path);
            }
            
            return new string[] {};
        }

        /// <summary>
        /// Content is built only when the row has both an original digest and a stream locator, and
        /// the repository resolved from the row's URI is then attached to it; otherwise the change
        /// has no content.
        /// </summary>
        private Change ParseChange(ChangeRecord record, string name, IDynamicContentSource source)
        {
            IStreamContent content = null;

            if (record.OriginalDigest != null && ParseStreamLocator(record, source) is IStreamContent locator)
            {
                content = AssociateRepository(locator, record.RepositoryURI);
            }

            var change = ParseChange(record, name, content);

            return change;
        }

        /// <summary>
        /// RTS is carried into the change as ticks.
        /// </summary>
        public static Change ParseChange(ChangeRecord record, string name, IStreamContent content)
        {

            var radical = new ChangeRadical(

                kind: record.Kind,
                incarnation: record.Incarnation,
                change: record.ChangeTime,
                content: content,
                author: record.Author,
                rts: record.RTS.Ticks);

            return ChangeSetFactory.Change(name, radical);
        }

        /// <summary>
        /// A null result from the resolver leaves the content without a selected repository.
        /// </summary>
        private IStreamContent AssociateRepository(IStreamContent content, string uri)
        {
            object repo = this.RepositoryResolver(uri);

            if (repo != null)
            {
                content.SetSelectedRepository(repo);
            }

            return content;
        }
        
        public static IStreamContent ParseStreamLocator(ChangeRecord record, IDynamicContentSource source = null)
        {
            return ParseStreamLocator(
                digest: record.OriginalDigest,
                filesize: record.FileSize,
                locator: record.StreamLocator,
                isaggregate: record.IsAggregated,
                source: source);
        }

        /// <summary>
        /// The locator bytes are decoded as UTF-8 into a URI; a null locator yields null content
        /// whatever the digest.
        /// </summary>
        public static IStreamContent ParseStreamLocator(byte[] digest, long? filesize, byte[] locator, bool isaggregate, IDynamicContentSource source)
        {
            IStreamContent content = null;

            if (locator != null)
            {
                string uri = Encoding.UTF8.GetString(locator);

                content = new StaticStreamContent(digest, filesize, uri, isaggregate)
                    .WithContentSource(source);
            }

            return content;
        }
    }
}
