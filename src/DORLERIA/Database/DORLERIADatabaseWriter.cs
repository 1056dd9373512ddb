using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;

using DORLERIA.Changes;
using DORLERIA.Database.Abstract;
using DORLERIA.Database.Results;
using DORLERIA.Diagnostics;
using DORLERIA.Extensions;

using Common;
using Common.Data;
using Common.Diagnostics;

using R = Common.Data.IDbDataReaderExtensions;

namespace DORLERIA.Database;

/// <summary>
/// A "write" context on the DORLERIA database.
/// Once instantiated, this state offers all of the functionality associated with the
/// DORLERIA <see cref="docs://Concept:-Intake"/> and (integrated) 
/// <see cref="docs://Concept:-Destruct"/> operation phases.
/// </summary>
public class DORLERIADatabaseWriter:
  AONDBObject
{
  #region Configuration

  /// <summary>
  /// The repository used for stream content when no other repository applies.
  /// </summary>
  public IRepository DefaultRepository { get; set; }

  /// <summary>
  /// An original source repository (if any).
  /// </summary>
  public IRepository OriginalRepository { get; set; }

  /// <summary>
  /// The default username for write operations.
  /// </summary>
  public string UserName { get; set; }

  #endregion

  #region Operation Phases

  /// <summary>
  /// Write a given change-set to the DORLERIA database and return the change-set instance
  /// with modifications digested from the write operation.
  /// </summary>
  /// <param name="db">The database command context.</param>
  /// <param name="colluri">The collection URI.</param>
  /// <param name="changeset">The change-set instance.</param>
  /// <returns>The annotated change-set.</returns>
  public ChangeSet Write (DbCommandContext db, string colluri, ChangeSet changeset)
  { AONDBObject.CheckArgument(
      AONDBObject.ValidateCollectionURI(colluri),
      "E4185-07: collection URI missing or malformed."
      );

    // Prepare the write context instance.
    // Changeset will get parameterized with result registration information.
    using (var wc = new WriteContext(this, colluri, changeset))
    {
      // UserName is resolved from the change-set author first and falls back to the writer's
      // UserName, so a null here means neither was set.
      AONDBObject.CheckArgument(wc.UserName != null, "E4185-06: username argument required.");

      // 1. Determine /and merge/ registration data from collection and change-set level.
      wc.CollectionRegistration = this.RegisterCollection(db, wc);

      // Needs CollectionRegistration already assigned: RegisterChangeSet checks it and reads
      // CollectionID from it, so this must follow step 1.
      wc.ChangeSetRegistration = this.RegisterChangeSet(db, wc, changeset);

      // 3. Traverse any change and make the recursive descent to calculate changeset digest.
      changeset.Filter(
        e => this.WriteChange(db, wc, e),
        true
        );

      // These are read only after the whole filter pass, so every change has been registered
      // against the same collection and change-set IDs.
      changeset.CollectionID = wc.CollectionID;
      // UserContext carries the database change-set ID; the namespace later casts it to int when
      // registering the serialized change-set.
      changeset.UserContext = wc.ChangeSetID;
    }

    // Traced after the write context is disposed; the change-set already holds the
    // database-assigned incarnation and change times.
    this.Trace(this.ShowWrite, "M4185-12: DORLERIA collection "+ colluri.Quote() +" write:",
      changeset.ToDebugString(), Log.GetStackTrace()
      );

    // The same change-set instance that was passed in, now annotated in place.
    return changeset;
  } // Write (db, collectionuri, changeset)

  /// <summary>
  /// Setup a new DORLERIA database collection with an initial, empty change-set.
  /// </summary>
  /// <param name="db">The database command context.</param>
  /// <param name="collectionuri">The URI of the collection to be established.</param>
  /// <param name="displayname">A UI-appropriate display name.</param>
  public RegistrationResult SetupCollection (DbCommandContext db, string collectionuri, string displayname = null)
    => this.RegisterCollection(db, this.UserName, collectionuri, displayname);
  #endregion

  #region Private methods
  /// <summary>
  /// Handle a change element as affected by a write operation.
  /// </summary>
  /// <param name="db">The database accessor context.</param>
  /// <param name="wc">The write operation state tracking instance.</param>
  /// <param name="e">The change-set filter argument instance.</param>
  /// <remarks>
  /// Validates any indicated stream content.
  /// </remarks>
  private bool WriteChange (DbCommandContext db, WriteContext wc, ChangeSetFilterArgs e)
  {
    // Deal with any stream content.
    var content = e.Change.Content;
    // Only stream content, or no content at all, is accepted; any other content kind fails the
    // whole write.
    if (content is IStreamContent sc)
    { var digest = sc.OriginalDigest;
      // Without an original digest there is no content key, so the stream is not registered,
      // although the change itself still is.
      if (digest != null)
      // Got content with transfer. 
      { var repo = this.WriteRepositorySelect(wc, sc);
        // Null only when no original, selected or default repository is set; the change is then
        // written without a stream row.
        if (repo != null)
        { if (repo.Location != ".")
          { this.Warning(this.ShowWarnings, "W5016-13: @WriteChange non-default repository "+ repo.Location +".");
          }
          // The content class is always 0 here; serialized change-sets are registered elsewhere
          // with their own class.
          this.RegisterContent(db, digest, sc.Source, wc.CollectionID, repo.Location, sc.FileSize.GetValueOrDefault(), wc.ChangeSetID, 0, wc.ChangeSetOriginal.IsAggregate);
        }
        else this.Warning(true, "W4262-05: content ["+ content +"] repository unspecified, stream registration omitted.");
      }
      else this.Warning(true, "W4262-06: original digest was missing on ["+ sc +"].");
    }
    else if (content is null)
    { if (e.Change.Kind == Template.File)
      { this.Warning(this.ShowWarnings, "W4272-05: file change did not have content.", e.Change.ToDebugString(0));
      }
    }
    else throw new NotSupportedException("E4338-06: content ["+ content +"] was not supported.");

    // Determine basic registration data
    var containertime = e.Ancestors.FirstOrDefault()?.Incarnation;
    // The first ancestor is taken as the container; a null incarnation marks a stand-alone root.
    this.RegisterChange(db, wc, e.Path, e.Change, containertime);
    // Returning true keeps the filter descending into every element.
    return true;
  } // WriteChange ()

  /// <summary>
  /// Select a repository for writing stream content.
  /// </summary>
  /// <param name="wc">The write context.</param>
  /// <param name="sc">The stream content.</param>
  private IRepository WriteRepositorySelect (WriteContext wc, IStreamContent sc)
  {
    // Priority order: the writer's original repository, then the one the content selected, then
    // the default.
    return wc.OriginalRepository
      ?? sc.SelectedRepository as IRepository
      ?? this.DefaultRepository;
  } // WriteRepositorySelect ()

  /// <summary>
  /// Register the current collection (and log identity determination) with the
  /// database, if it wasn't already.
  /// </summary>
  /// <param name="db">The database command context instance.</param>
  /// <param name="wc">The write context.</param>
  /// <returns>The registration result.</returns>
  private RegistrationResult RegisterCollection (DbCommandContext db, WriteContext wc)
  {
    // No display name is passed from a write; only SetupCollection supplies one.
    return this.RegisterCollection(db, wc.UserName, wc.CollectionURI);
  } // RegisterCollection ()
  //
  // Overlaod to permit registering collection without writing data, (in the setup operation
  // phase).
  private RegistrationResult RegisterCollection (
      DbCommandContext db,
      string username,
      string collectionuri = null,
      string displayname = null
      )
  {
    // Parameters must be added after PrepareProcedure, which is assumed to reset the command,
    // since one context is reused for each call.
    db.PrepareProcedure("DORLERIA_P_CollectionRegister");
    db.AddParameter("UserName", username);
    db.AddParameter("CollectionURI", collectionuri);
    db.AddParameter("DisplayName", displayname);
    // Taken once so that the IncarnationTime parameter and the time encoded in the instance key
    // match exactly.
    var incarnationtime = UniqueTimeSource.GetUniqueTime();
    db.AddDateTimeParameter("IncarnationTime", incarnationtime);
    //! The instance key is used to distinguish between two instances with otherwise
    //  same user and collection URI's, diambiguating between the reboot of a
    //  namespace, and a local (login based) editing session. Compared to a server
    //  wide process ID, this has much lower likelihood of false negatives, as
    //  there might be many users with complex "logon storms" happening all
    //  the time, while there are way fewer concurrently active editors, and
    //  server restarts/reboots, (mostly for software updates requirements).
    var instancekeybytes = ("dorleria:4271:" + username + ":" + collectionuri + ":" + incarnationtime.EncodeBase36()).ToSHA256();
    // The SHA-256 over user, URI and base-36 time gives a fixed-size key; the "dorleria:4271:"
    // prefix separates it from other hashed inputs.
    db.AddParameter("InstanceKey", instancekeybytes);
    // Shares the fixed result-column layout read by ExecuteRegistration.
    return this.ExecuteRegistration(db);
  } // RegisterCollection ()

  /// <summary>
  /// Register the current change-set with the database, if it wasn't already.
  /// </summary>
  /// <param name="db">The database command context instance.</param>
  /// <param name="wc">The write context.</param>
  /// <param name="changeset">The change-set instance.</param>
  /// <returns>The registration result.</returns>
  private RegistrationResult RegisterChangeSet (DbCommandContext db, WriteContext wc, ChangeSet changeset)
  {
    // Collection registration must come first; CollectionID below dereferences it.
    Check(wc.CollectionRegistration != null);

    db.PrepareProcedure("DORLERIA_P_ChangeSetWrite");
    db.AddParameter("UserName", wc.UserName);
    db.AddDateTimeParameter("Timestamp", wc.Timestamp);
    db.AddParameter("CollectionID", wc.CollectionID);
    db.AddParameter("ChangeSetIdentifier", changeset.ID);
    // Uses the local helper so a null change time is sent as DBNull rather than failing.
    this.AddDateTimeParameter(db, "ChangeSetTime", changeset.ChangeTime);
    // Computed lazily from the URI, user name and original change-set, and cached for the rest of
    // the write.
    db.AddParameter("ChangeSetKey", wc.ChangeSetKey);
    db.AddParameter("OriginalRepositoryURI", wc.OriginalRepositoryURI);
    // Booleans are passed as 0 or 1 integers.
    db.AddParameter("IsAggregate", changeset.IsAggregate ? 1 : 0);
    var result = this.ExecuteRegistration(db);
    return result;
  } // RegisterChangeSet (record)

  /// <summary>
  /// Ensure that change data from the change-set argument is stored in the database.
  /// </summary>
  /// <param name="db">The database command context instance.</param>
  /// <param name="wc">The write context.</param>
  /// <param name="path">The item path for the change, with identifier as final segment.</param>
  /// <param name="change">The change instance.</param>
  /// <param name="containertime">The incarnation time for the container (if any).</param>
  /// <returns>The registration result.</returns>
  private RegistrationResult RegisterChange (DbCommandContext db, WriteContext wc, IEnumerable<string> path,
    Change change, DateTime? containertime)
  {
    // Change rows reference ChangeSetID, so the change-set must already be registered.
    Check(wc.ChangeSetRegistration != null);

    // The path is assumed non-empty; Last() throws on an empty path.
    var itemname = path.Last();
    // Drops the final segment. For example, ["a","b","c"] gives the container path from ["a","b"]
    // and the item name "c".
    var containerpath = path.Reverse().Skip(1).Reverse().ToPath();
    db.PrepareProcedure("DORLERIA_P_ChangeWrite");
    db.AddParameter("UserName", wc.UserName);
    db.AddDateTimeParameter("Timestamp", wc.Timestamp);
    db.AddParameter("CollectionID", wc.CollectionID);
    db.AddParameter("ChangeSet", wc.ChangeSetID); // Collection and index determined by context
    this.AddDateTimeParameter(db, "ContainerTime", containertime); // NULL is "stand-alone root"
    db.AddParameter("ContainerPath", containerpath);
    db.AddParameter("ItemName", itemname);
    // Depth is zero-based: a single-segment path has depth 0.
    db.AddParameter("Depth", path.Count()-1);
    db.AddParameter("Kind", (int)change.R.Kind);
    // A missing incarnation or change time falls back to the original change-set's change time.
    this.AddDateTimeParameter(db, "IncarnationTime", change.R.Incarnation ?? wc.ChangeSetOriginal.ChangeTime);
    this.AddDateTimeParameter(db, "ChangeTime", change.R.ChangeTime ?? wc.ChangeSetOriginal.ChangeTime);
    var stream = change.Content as IStreamContent;
    // Without stream content, ContentKey and FileSize are not added at all, so the procedure must
    // tolerate them being absent.
    if (stream != null)
    {
      db.AddParameter("ContentKey", stream.OriginalDigest);
      db.AddParameter("FileSize", stream.FileSize);
    }
    else if (change.Content != null)
    { throw new NotSupportedException("E4186-06: change content ["+ change.Content +"] was not accepted.");
    }

    // Registration may find an existing row; the returned times are the stored ones.
    var described = this.ExecuteRegistration(db);
    this.Trace(this.ShowWrite,
      "M4185-15: DORLERIA collection "+ wc.CollectionURI.Quote() +" "+ described.Disposition.ToString().PadRight(16) +" "+ path.ToPath().Quote() +":",
      db.ToDebugString()
      );
    // Writes the database times back onto the change, so callers see what was actually stored.
    change.WithIncarnation(described.IncarnationTime)
          .WithChangeTime(described.ChangeTime);

    return described;
  } // RegisterChange (path, change, containertime)


  /// <summary>
  /// Register a content entry in the database.
  /// </summary>
  /// <param name="db">The database command context instance.</param>
  /// <param name="contentkey">The key for the repository content.</param>
  /// <param name="streamlocator">An addressing string (typically a URI) for the content.</param>
  /// <param name="collectionid">The collection ID.</param>
  /// <param name="repositoryuri">The URI of the repository where the indicated content resides.</param>
  /// <param name="contentlength">The length, in bytes, of the content data.</param>
  /// <param name="changesetid">The changeset ID (if known) to associate content with.</param>
  /// <param name="contentclass">The content classification value.</param>
  internal RegistrationResult RegisterContent (DbCommandContext db, byte[] contentkey,
    string streamlocator, int collectionid, string repositoryuri, long contentlength=0, int changesetid=0, int contentclass=0, bool isaggregated=false)
  {
    // Each content row gets its own unique time, independent of the write context's timestamp.
    var timestamp = UniqueTimeSource.GetUniqueTime();
    var locatorbytes = streamlocator.ToUTF8();
    // The locator is stored as UTF-8 bytes along with their SHA-256, giving a fixed-length value
    // for lookup.
    var locatordigest = locatorbytes.ToSHA256();

    db.PrepareProcedure("DORLERIA_P_StreamWrite");
    db.AddDateTimeParameter("Timestamp", timestamp); // Assert DB server agrees as near as possible
    db.AddParameter("CollectionID", collectionid);
    db.AddParameter("RepositoryURI", repositoryuri);
    db.AddParameter("ContentKey", contentkey);
    db.AddParameter("ContentLength", contentlength);
    db.AddParameter("StreamLocator", locatorbytes);
    db.AddParameter("LocatorDigest", locatordigest);
    // 0 is passed when no change-set is known.
    db.AddParameter("ChangeSet", changesetid);
    db.AddParameter("ContentClass", contentclass);
    db.AddParameter("IsAggregated", isaggregated ? 1 : 0);

    var described = this.ExecuteRegistration(db);
    return described;
  } // RegisterContent()

  /// <summary>
  /// Save some code by providing not just the conditional DateTime2 setter, but create
  /// and add the parameter in one go.
  /// </summary>
  /// <param name="db">The database command context instance.</param>
  /// <param name="name">The parameter name.</param>
  /// <param name="value">The value, if any.</param>
  private IDbDataParameter AddDateTimeParameter (DbCommandContext db, string name, DateTime? value)
  {
    // Created untyped and then forced to DateTime2, so the full .NET precision is kept instead of
    // being rounded to legacy DateTime.
    var param = db.AddParameter(name, null);
    param.DbType = System.Data.DbType.DateTime2;
    // A null value becomes DBNull, because ADO.NET does not send a null parameter value as SQL
    // NULL.
    param.Value = value.HasValue ? value.Value : DBNull.Value;
    return param;
  } // AddDateTimeParameter()

  /// <summary>
  /// Submit the registration command and read the required result values.
  /// </summary>
  /// <param name="db">The database command context instance.</param>
  /// <remarks>
  /// Since for most cases all of this will run just through a call to the DORLERIA_File_GET procedure,
  /// which will run through rather than spawn (sub) record sets or set the NOCOUNT, the
  /// result value indices are fixed rather than column-named. This yields a more succinct
  /// code, although it means we have to keep the procedure code consistent with this method.
  /// (Which really shouldn't change, ... unless we use auxiliary data interleaved reads.)
  /// If you are dealing with timeouts, it might be absolutely essential to eliminate any code path
  /// that through an auxiliary query or complex join, resulted in a re-scan of the entire
  /// database. E.g., selecting based on content identifier, then joining the primary
  /// (indefinitely sized) files table, might yield no way to defuse time-outs on
  /// retrieving a single entry from the file.
  /// </remarks>
  public RegistrationResult ExecuteRegistration (DbCommandContext db)
  { Exception x = null;
    // Definitely assigned on every path that reaches the return, since the else branch throws.
    RegistrationResult result;
    try
    {
      using (var rdr = db.Command.ExecuteReader())
      { if (rdr.Read())
        { result = new();
          // Columns are read by position: 0 tag, 1 ID, 2 disposition, and optionally 3 and 4 for
          // the times. The procedures must keep this order.
          result.Tag = rdr.GetInt32(0);
          result.ID = rdr.GetInt32(1);
          // A NULL disposition maps to the enum's zero value.
          result.Disposition = (RegistrationDisposition)(rdr.IsDBNull(2) ? 0 : rdr.GetInt32(2));
          // Times are read only when the procedure returns at least five columns; otherwise they
          // stay default(DateTime).
          if (5 <= rdr.FieldCount)
          { result.IncarnationTime = rdr.GetDateTime(3);
            result.ChangeTime = rdr.GetDateTime(4);
          }
        }
        else // Won't ever get NULL result.
          throw new InvalidOperationException("E4183-06: DORLERIA procedure "+ db.Command.CommandText.Quote() +" failed to deliver a result record.");
      } // using (rdr)
    }
    catch (Exception e)
    { x = e;
      // The exception is kept so the finally-block trace can report it.
      throw e.PreserveStackTrace();
    }
    finally
    { this.TraceSP(db, x);
    }
    // Only the first record is read; any further rows are ignored.
    return result;
  } // ExecuteRegistration ()

  #endregion

  #region Supporting types

  /// <summary>
  /// A tracking structure to transfer content identification across the call frame boundary.
  /// </summary>
  protected class WriteContext: IDisposable
  { public WriteContext (DORLERIADatabaseWriter parent, string colluri, ChangeSet cset)
    { this.Parent = parent;
      // Fails early, before the lazy key below could capture a null URI.
      this.CollectionURI = colluri ?? throw new ArgumentNullException(nameof(colluri));
      this.ChangeSetOriginal = cset;
      // Lazy, because UserName depends on the change-set author and parent, which must be settled
      // before first use.
      this._changesetkey = new (()=> DORLERIADatabaseComputations.ComputeChangeSetKey(this.CollectionURI, this.UserName, this.ChangeSetOriginal));
      // Lazy so that every registration in one write shares a single timestamp.
      this._timestamp = new (()=> UniqueTimeSource.GetUniqueTime());
    } // ctor()

    /// <summary>
    /// The original changeset instance.
    /// </summary>
    public ChangeSet ChangeSetOriginal { get; }

    /// <summary>
    /// An original source repository (if any).
    /// </summary>
    public IRepository OriginalRepository => this.Parent.OriginalRepository;

    /// <summary>
    /// An original source repository URI (if any).
    /// </summary>
    public string OriginalRepositoryURI => this.OriginalRepository?.Location;

    /// <summary>
    /// Regisration information for the collection.
    /// </summary>
    public RegistrationResult CollectionRegistration;

    /// <summary>
    /// The collection URI with which the context is set up.
    /// </summary>
    public string CollectionURI { get; }

    /// <summary>
    /// The committing user's username (per context and the origin of the instance).
    /// </summary>
    public string UserName => this.ChangeSetOriginal.Author as string ?? this.Parent.UserName;

    /// <summary>
    /// A change set instance that identifies changes to parameterize in the store.
    /// </summary>
    public RegistrationResult ChangeSetRegistration;

    /// <summary>
    /// The timestamp for the write operation.
    /// </summary>
    public DateTime Timestamp => this._timestamp.Value;

    /// <summary>
    /// The change-set's registration key.
    /// </summary>
    public byte[] ChangeSetKey => this._changesetkey.Value;
    /// <summary>
    /// The key is computed once and the same array is returned on every access.
    /// </summary>
    private readonly Lazy<byte[]> _changesetkey;
    private readonly Lazy<DateTime> _timestamp;

    /// <summary>
    /// The ID of the originating DORLERIA collection (unique across all 
    /// namespace origins/URI).
    /// </summary>
    public int CollectionID => this.CollectionRegistration.ID;

    /// <summary>
    /// The ID of the committing changeset with which the write operation processes.
    /// </summary>
    public int ChangeSetID => this.ChangeSetRegistration.ID;

    /// <summary>
    /// A back-reference to the database context.
    /// </summary>
    protected DORLERIADatabaseWriter Parent { get; }

    #region IDisposable Support
    #pragma warning disable IDE1006 // Naming Rules

    /// <summary>
    /// Disposal.
    /// </summary>
    public void Dispose()
    {}
    #pragma warning restore IDE1006 // Naming Rules
    #endregion

  } // protected class WriteContext

  #endregion

} // public class DORLERIADatabaseWriter

// eof (DORLERIADatabaseWriter.cs)
