using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;

using DORLERIA.Changes;
using DORLERIA.Content;
using DORLERIA.Content.Streams;
using DORLERIA.Database.Abstract;
using DORLERIA.Database.Results;
using DORLERIA.Diagnostics;
using DORLERIA.Extensions;
using DORLERIA.Interfaces;
using DORLERIA.Namespaces;
using DORLERIA.Security;
using DORLERIA.Serialization;

using Common;
using Common.Data;
using Common.Diagnostics;

using Security.Context;

namespace DORLERIA.Database;

/// <summary>
/// A class skeleton for a database configured namespace implementation with per-context
/// database setting.
/// </summary>
public abstract class DB4183Namespace:
AONDBObject,
INamespaceWithSecurity,
INamespaceWithDatabase
{

  /// <summary>
  /// Select and return a connection for a new call context.
  /// </summary>
  public abstract IDbConnection GetConnection();

  /// <summary>
  /// Set up communication with the indicated namespace repository and return
  /// the stream for data access on the repository.
  /// </summary>
  /// <param name="argument">The content argument.</param>
  public abstract Stream GetContent (IStreamContent argument);

  #region INamespace impl.

  /// <summary>
  /// The namespace's label.
  /// </summary>
  public string Label => "R4188-05:"+ this.URI;

  /// <summary>
  /// Repository is a virtual construct in DORLERIA, even if complex change-set
  /// data primarily resides in a database cache.
  /// </summary>
  public IStreamRepository Repository => this._repository.Value;
  /// <summary>
  /// Created on first use so that subclasses can override ValidateRepository and GetConnection
  /// before it runs.
  /// </summary>
  private readonly Lazy<IStreamRepository> _repository;
  object INamespaceWithRepository.Repository => this.Repository;

  /// <summary>
  /// The URI naming the collection DORLERIA projects from the 
  /// physical database.
  /// </summary>
  public string URI { get; }

  #endregion

  #region INamespaceWithSecurity impl.

  /// <summary>
  /// Username (scalar), as controlled under security context.
  /// (Exclude the case where security contexts are used to control
  /// repository access.)
  /// </summary>
  public string UserName => this.Security.GetUserName();

  /// <summary>
  /// Back reference to the security context (if any). Null obligation.
  /// </summary>
  public virtual ISecurityContext Security => null;

  #endregion

  #region IClient<ProgressReportEventArgs>

  /// <summary>
  /// Report progress on current "document write" operation. Disposers must unregister.
  /// </summary>
  public event ProgressReportEventHandler Progress;

  #endregion

  #region Object Initialization

  /// <summary>
  /// A generic constructor, taking sufficient arguments to instantantiate
  /// a database client namespace instance.
  /// </summary>
  /// <param name="uri">The collection URI/namespace URI, resolved to.</param>
  public DB4183Namespace (string uri)
  { this.URI = uri ?? throw new ArgumentNullException(nameof(uri));
    // The ValidateRepository delegate is bound here, but called only on first access.
    this._repository = new (this.ValidateRepository);
  }

  #endregion

  protected virtual bool ShowIO => ClassTrace.IsTraceEnabled(typeof(AONDBIOTraceFlag));

  protected virtual bool ShowReadResult => ClassTrace.IsTraceEnabled(typeof(AONDBReadTraceFlag));

  protected void TraceChangeSetIO (ChangeSet cset, Exception error, string message)
  { if (this.ShowIO)
    { Log.Create(error != null ? LogSeverity.Warning : LogSeverity.Verbose)
          .WithHeader("[{0,-30}] {1}", this, message)
          .WithData(cset.ToDebugString())
          .WithExceptionData(error)
          .WithFormattedData(new {cset.Author, cset.IsAggregate, cset.Repository, cset.Origin, cset.Source})
          .WithStackTrace()
          .Submit();
    }
  } // TraceChangeSetIO ()

  /// <summary>
  /// Each cache operation asks for a new connection through GetConnection.
  /// </summary>
  protected virtual IStreamRepository ValidateRepository() => new AONDBCacheRepository(this.GetConnection);

  /// <summary>
  /// A fresh writer on every call; OriginalRepository is left unset unless the caller assigns it.
  /// </summary>
  private DORLERIADatabaseWriter CreateWriter() =>
    new()
    { UserName = this.UserName,
      DefaultRepository = this.Repository
    };

  #region IAONDestructService impl.

  /// <summary>
  /// Validate the namespace's database state:
  /// Install collection if not yet present, then return the collection name.
  /// </summary>
  public RegistrationResult Setup()
  {
    // Setup creates the collection with no change-set data and no display name.
    using (var db = new DbCommandContext(this.GetConnection(), true))
    { 
      var writer = this.CreateWriter();
      return writer.SetupCollection(db, this.URI);
    }
  } // Setup()

  /// <summary>
  /// Return change entries from the source, subject to query constraints.
  /// </summary>
  public ChangeSet Read (ReadOptions query = null)
  {
    ChangeSet result = null;
    // Copies the options so that AdjustQuery's depth change does not alter the caller's instance.
    query = new (query);
    bool includeroot, rootonly;
    // A null query path is treated as empty, which means the root.
    var path = query.Path ?? new string[0];
    query = this.AdjustQuery(query, out includeroot, out rootonly);
    query = this.OnReadBefore(query);

    // When only the root is wanted, the database is not queried and result stays null.
    if (!rootonly) // If could use reader we would pick this branch
    {
      using (var db = new DbCommandContext(this.GetConnection(), true))
      { result = new DORLERIADatabaseReader()
              .WithRepositoryResolver(this.ResolveRepository)
              .Read(db, this.URI, query);
      }
    }

    // The synthetic root wraps whatever was read; with rootonly it has no elements.
    if (includeroot)
    {
      // The root dir containing the layers otherwise is a special case
      // which will not get incarnated when it has no name.
      var rootdir = query.CollectionName ?? "$";
      // "$" stands in when no collection name is given, because an unnamed root would not be
      // incarnated.
      var container = ChangeSetFactory.Change(rootdir, new ChangeRadical(Template.Collection))
                          .WithElements(result?.Elements);
      result = ChangeSetFactory.CreateChangeSet()
          .WithElement(container);
    } // if (includeroot)

    // OnReadAfter may receive the reader's result as is, and with no root included it may be null.
    result = this.OnReadAfter(result);
    this.Trace(this.ShowReadResult, "M4185-09: C-READ changeset read result:",
      result.ToDebugString());

    return result;
  } // Read ()

  /// <summary>
  /// Write the indicated change-set to the source.
  /// </summary>
  /// <remarks>
  /// During this operation content pinning is required. See <see cref="IStreamContent"/>
  /// for more on the pin/pinch paradigm.
  /// </remarks>
  public ChangeSet Write (ChangeSet cset, WriteOptions options=null)
  {
    // Transfers are collected in a first pass so that all content is pinned and digested before
    // any database write starts.
    List<TransferContext> transferlist = new();
    var progress = new ProgressReporter(this, "write");
    Exception x = null;
    this.Trace(this.ShowIO, LogSeverity.Verbose, "M4967-03: DORLERIA write change-set ["+ cset.ID +"]"+ (cset.IsAggregate ? " aggregate" : "") +" ...",
      cset.ToDebugString(), Log.GetStackTrace());
    try
    { 
      var writer = this.CreateWriter();
      // Only an origin that implements IRepository is used; any other origin leaves this null.
      writer.OriginalRepository = options?.Origin as IRepository;
      // Consistency: if change-time is not set, set it.
      cset = cset.ChangeTime == null ? cset.WithChangeTimeRightNow() : cset;
      cset = cset.WithRepository(writer.OriginalRepository);

      var security = this.Security;
      // The author is taken from the security context only if none is set, because the writer's
      // UserName prefers the author.
      if (security != null && cset.Author == null)
      { cset = cset.WithAuthor(security.UserName);
      }

      // First run through to get all content downloaded, digested and placed on sidelist.
      cset.Filter(e =>
      { var wc = TryTransferRequired(e.Change);
        // Null when the content is not a stream or is already stored; nothing is pinned then.
        if (wc != null)
        {  transferlist.Add(wc);
        }
        return true;
      });

      // Run through sidelist to write content from data gathered in earlier filter run.
      foreach (var tc in transferlist)
      { this.WriteContent(tc);
      }

      // Content is written first so that changes carry the stored digests when they are
      // registered.
      using (var db = new DbCommandContext(this.GetConnection(), true))
      { cset = writer.Write(db, this.URI, cset);
      }
      // Runs after the database write, since it needs CollectionID and UserContext set by that
      // write.
      this.WriteChangeSet(cset, writer.OriginalRepository);
      this.OnChangeSetInserted(cset);
    }
    catch (Exception e)
    { x = e;
      // Kept for the trace in the finally block.
      throw e.PreserveStackTrace();
    }
    finally
    { // Release the pins on the original content.
      // Every content pinned in the first pass is released, even when a later step fails.
      foreach (var dc in transferlist)
      { dc.OriginalContent.UnPin(this); // transfer on write.
      }
      // Null values for cset are not guarded here; a null argument would already have failed
      // above.
      this.TraceChangeSetIO(cset, x, 
        "M4264-16: DORLERIA write change-set ["+ cset.ID +"]"+ (cset.IsAggregate ? " aggregate" : "") + (x == null ? ":" : ": "+ x.Message));
      // Sends the Stop progress event, paired with the Start event raised in the constructor.
      progress.Dispose();
    }
    return cset;
  } // Write ()

  #endregion

  #region Implementation utilities

  /// <summary>
  /// Select or create the repository object for indicated by URI argument.
  /// </summary>
  /// <param name="uri">The literal repository location.</param>
  /// <remarks>
  /// Overload for (cascade) repositories that are <i>not</i> answered by the
  /// default repository instance.
  /// </remarks>
  protected virtual object ResolveRepository (string uri)
  { if (uri == null || uri == ".")
      return this.Repository;
    else
      throw new NotSupportedException("R4188-04: TODO: select repository by URI.");
  } // ResolveRepository

  /// <summary>
  /// Normalize and/or alter query from formal argument after validation,
  /// but prior to actual database interaction.
  /// </summary>
  /// <param name="query">The query/read instruction.</param>
  protected virtual ReadOptions OnReadBefore (ReadOptions query) => query;

  /// <summary>
  /// Normalize and/or alter change-set, from formal initial reading, prior
  /// to release to client.
  /// </summary>
  /// <param name="cset">The change-set instance.</param>
  /// <remarks>
  /// Overloadable method for the vendor namespace to alter change-sets before delivery
  /// to client. NOTE: This will likewise presently not include the stream component!
  /// </remarks>
  protected virtual ChangeSet OnReadAfter (ChangeSet cset) => cset;

  /// <summary>
  /// Post-process the change-set, if relevant. Called when changeset is fully
  /// recorded in repository, including DB registration elements such as incarnation
  /// and change time (timestamp).
  /// </summary>
  /// <param name="cset">The change-set instance, after write to database.</param>
  protected virtual void OnChangeSetInserted (ChangeSet cset) { }

  #region D E S T R U C T inner impl.
  /// <summary>
  /// Adjust query to yield all, except root, when that is what the
  /// user wants.
  /// </summary>
  /// <param name="query">The basic query/read instruction.</param>
  /// <param name="includeroot">Responds <see langword="true"/> when
  /// the origin of the indicated tree should be mounted in the result.
  /// </param>
  /// <param name="rootonly">Responds <see langword="true"/> when the
  /// result should exclude the specified origin and subtree, but
  /// furnish a minimal tree with collection identification, if any.
  /// </param>
  private ReadOptions AdjustQuery (ReadOptions query, out bool includeroot, out bool rootonly)
  {
    // Read always supplies a non-null path before calling this.
    Check(query.Path != null);
    rootonly = false;
    // The root is added only for an empty path with IncludeSelf set.
    includeroot = query.Path.Length == 0 && query.IncludeSelf;

    // The synthetic root takes up one level. For example, depth 2 becomes 1 for the database read,
    // and depth 0 means the root alone.
    if (includeroot && query.MaximumDepth.HasValue)
    { if (0 < query.MaximumDepth.Value)
        query.MaximumDepth -= 1;
      else
        rootonly = true;
    }
    return query;
  } // AdjustQuery ()

  /// <summary>
  /// Determine whether the content of a change needs to be transferred on write,
  /// and if so, pin and digest it.
  /// </summary>
  /// <param name="change">The change instance.</param>
  /// <remarks>
  /// Like other instance field operations for the I-O class, overloadable
  /// by inheriting client compatibility modules.
  /// </remarks>
  private TransferContext TryTransferRequired (Change change)
  {
    TransferContext result = null;
    if (change.Content is IStreamContent sc)
    {
      // Content that already has both a repository and a source is not transferred again.
      if (!this.IsAlreadyStored(sc))
      { sc.Pin(this); // Until change-set is entirely written to database.
        // Computed while pinned, so the data being digested cannot be released under it.
        sc.CalculateDigest();
        result = new TransferContext(change, sc);
      }
    }
    return result;
  } // TryTransferRequired ()

  private bool IsAlreadyStored (IStreamContent sc)
  {
    // Both must be set; a repository without a source still counts as not stored.
    return sc.SelectedRepository != null && sc.Source != null;
  }

  private void WriteContent (TransferContext tc)
  { this.Trace(this.ShowWrite, "M4928-11: DORLERIA database WRITE content ["+ tc.OriginalContent +"] ...");

    IStreamContent sc;
    var original = tc.OriginalContent;
    // Aggregated content already has its data stored, so the instance is reused as it is.
    if (original.IsAggregated)
    { // Already written as part of writing aggregate.
      sc = original;
    }
    else if (original is IStaticStreamContent ssc)
    { // Nice! Got an "AsStatic-ified" stream, can de facto ignore old instance, and reuse
      // most of its properties in the copied instance.
      sc = new StaticStreamContent(ssc);
    }
    else
    { // A "standard" ephemeral content stream from a live repository,
      // thus a repository read-write cycle to ensure eternal survival.
      sc = this.WriteDynamicContent(tc.OriginalContent);
    }
    // Every transferred content ends up pointing at this namespace's default repository.
    sc.SetSelectedRepository(this.Repository);
    tc.SetCompleted(sc);
  } // WriteContent

  /// <summary>
  /// Puts the content into this namespace's repository. The locator is "d " followed by the base-32
  /// digest.
  /// </summary>
  protected virtual IStreamContent WriteDynamicContent (IStreamContent argument)
  {
    // The source stream is disposed as soon as the Put call returns.
    using (var source = this.GetContent(argument))
    { var digest = this.Repository.Put(source);
      // The digest returned by Put becomes both the content key and, in base-32, part of the
      // locator.
      return new StaticStreamContent(digest, argument.FileSize, "d "+ digest.ToBase32(), false);
    }
  } // WriteDynamicContent ()

  /// <summary>
  /// Write a change-set serialization record or entry in the database as the end to an DORLERIA
  /// <see cref="docs://Concept:-Intake"/>-<see cref="docs://Concept:-Destruct"/>-cycle.
  /// </summary>
  /// <param name="cset">The change-set instance.</param>
  /// <param name="repository">The current repository, if different from the namespace default.</param>
  /// <remarks>
  /// Overloadable for database namespace clients.
  /// </remarks>
  protected virtual void WriteChangeSet (ChangeSet cset, IRepository repository)
  { repository ??= this.Repository;
    // Compared by reference; any other instance counts as non-default, even at the same location.
    if (repository != this.Repository)
    { this.Warning(this.Verbose, "W5016-03: write change-set using non-default repository "+ repository.Location.Quote() +":",
        new { this.Repository.Location, cset.Source, cset.Origin, cset.ID }.ToDebugString(),
        Log.GetStackTrace()
        );
    }

    IStreamContent manifest;
    using (var serial = new MemoryStream())
    { var serializer = new DORLERIA.Serialization.XmlChangeSetSerializer();
      // The serialization runs before the stream content wraps it; the memory stream is disposed
      // after the Put.
      serializer.Write(cset, serial);
      var content = new AdHocStreamContent(serial, false);
      // The manifest goes into the default repository even when a different repository was passed
      // in; only the warning reflects that.
      manifest = this.WriteDynamicContent(content);
    }

    // Registered with a fresh connection, separate from the one used for the change write.
    using (var db = new DbCommandContext(this.GetConnection(), true))
    { this.CreateWriter()
            .RegisterContent(db, manifest.OriginalDigest, manifest.Source,
                cset.CollectionID, ".",
                manifest.FileSize.GetValueOrDefault(), (int)cset.UserContext, (int)ContentClass.Serialization, cset.IsAggregate);
    }
  } // WriteChangeSet ()

  /// <summary>
  /// Helper structure to ferry information calculated for content from the Write filter lambda
  /// to the successive main part Write part.
  /// </summary>
  protected class TransferContext
  { public TransferContext (Change change, IStreamContent originalcontent)
    {
      // Change may be null, but then SetCompleted would fail.
      this.Change = change;
      this.OriginalContent = originalcontent ?? throw new ArgumentNullException();
    }

    /// <summary>
    /// The change for a given piece of content.
    /// </summary>
    public Change Change { get; }

    /// <summary>
    /// The original content.
    /// </summary>
    public IStreamContent OriginalContent { get; }

    /// <summary>
    /// The stored content (once known and set).
    /// </summary>
    public IStreamContent StoredContent {get; private set; }

    /// <summary>
    /// Transfer operation completed. Update the main change instance.
    /// </summary>
    /// <param name="storedcontent">The stored content.</param>
    public void SetCompleted (IStreamContent storedcontent)
    {
      this.StoredContent = storedcontent;
      // Replaces the change's content with the stored version, so the later write registers the
      // stored digest.
      this.Change.WithContent(storedcontent);
    }
  } // protected class TransferContext
  #endregion

  /// <summary>
  /// Raises Start when constructed and Stop when disposed, both with the same operation ID.
  /// </summary>
  protected class ProgressReporter: IDisposable
  { 
    public ProgressReporter (DB4183Namespace parent, string label)
    {
      this.Parent = parent;
      // Operation ID's are unique across all DORLERIA namespace instances.
      this.OperationID = Interlocked.Increment(ref _opidseed);
      // Subscribers are read when the event is raised; one added after Start will get only the
      // Stop.
      this.Handler?.Invoke(this.Parent, ProgressReportEventArgs.Start(this.OperationID, label));
    }

    private DB4183Namespace Parent { get; }

    public ProgressReportEventHandler Handler => this.Parent.Progress;

    /// <summary>
    /// Never assigned, so it is always 0; OperationID is the identifier actually used.
    /// </summary>
    public int ID { get; }

    public long OperationID { get; }

    #region IDisposable Support
    #pragma warning disable IDE1006 // Naming Rules

    public void Dispose()
    {
      this.Handler?.Invoke(this.Parent, ProgressReportEventArgs.Stop(this.OperationID));
    } // Dispose()

    #pragma warning restore IDE1006 // Naming Rules
    #endregion

    #pragma warning disable IDE1006 // Naming Rules
    /// <summary>
    /// Static and incremented with Interlocked, so IDs stay unique across instances and threads,
    /// starting at 1.
    /// </summary>
    private static long _opidseed;
    #pragma warning restore IDE1006 // Naming Rules

  } // protected class ProgressReporter : IDisposable

  #endregion

} // public abstract class DB4183Namespace

// eof (DB4183Namespace.cs)
