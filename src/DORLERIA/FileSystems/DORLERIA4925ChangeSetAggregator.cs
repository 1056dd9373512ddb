using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Common.Data;
using Common.Segmentation;
using Common.Stateful;

using DORLERIA;
using DORLERIA.Changes;
using DORLERIA.Manifest;
using DORLERIA.Content;
using DORLERIA.Database;
using DORLERIA.Database.Results;
using DORLERIA.Streams;
using DORLERIA.Streams.Abstract;
using DORLERIA.Diagnostics;
using DORLERIA.Extensions;
using DORLERIA.Publications;
using DORLERIA.Security;
using DORLERIA.FileSystems.Aggregation;
using DORLERIA.Streams.Data;

namespace DORLERIA.FileSystems
{
  /// <summary>
  /// Aggregates pending change-sets into new change-sets, one for each
  /// author, and compacts eligible local streams into aggregate containers.
  /// </summary>
  public class DORLERIA4925ChangeSetAggregator : StatefulObject
  {
    public INamespaceWithDatabase IO { get; }
    public ILocalStreamRepository LSR { get; }
    public int MaximumNumberOfChangeSets { get; set; }

    public DORLERIA4925ChangeSetAggregator( INamespaceWithDatabase io, ILocalStreamRepository lsr )
    {
      this.IO = io;
      this.LSR = lsr;

      this.MaximumNumberOfChangeSets = 100;
    }

    /// <summary>
    /// Returns true of trace of DORLERIA SQL commands is enabled.
    /// </summary>
    /// <returns>True if trace is enabled, false otherwise.</returns>
    protected bool ShowSQL
    {
      get { return ClassTrace.IsTraceEnabled( typeof( AONDBSQLTraceFlag ) ); }
    }
    /// <summary>
    /// Returns true of trace is enabled for DORLERIA aggregate operations.
    /// </summary>
    /// <returns>True if trace is enabled, false otherwise.</returns>
    protected bool Verbose
    {
      get { return ClassTrace.IsTraceEnabled( typeof( DORLERIAAggregationVerboseTraceFlag ) ); }
    }
    protected void Check( bool condition, string message = null )
    {
      if( false == condition )
      {
        throw new ApplicationException( message ?? "E4930-03: aggregator check error." );
      }
    }
    /// <summary>
    /// Trace DORLERIA database command strings if the SQL trace flag is
    /// enabled, and always trace DORLERIA database commands in an exception
    /// is thrown as reported by the 'error' prameter.
    /// </summary>
    /// <param name="db">The DORLERIA database command context.</param>
    /// <param name="message">An DORLERIA trace message.</param>
    /// <param name="error">An exception.</param>
    /// <param name="data">The data elements.</param>
    protected void TraceSQL( DbCommandContext db, string message, Exception error = null, params object[] data )
    {
      if( ShowSQL || null != error ) // always record SQL exceptions
      {
        var elements = new object[] { db.ToDebugString(), error }.Concat( data ).ToArray();

        this.Trace( true, message, elements );
      }
    }

    /// <summary>
    /// Opens one database command context for the whole run and disposes it before returning, so
    /// every batch reads and discards on the same connection.
    /// </summary>
    public IEnumerable<ChangeSet> AggregateCollection( string colluri )
    {
      IEnumerable<ChangeSet> result;

      using( var db = new DbCommandContext( this.IO.GetConnection(), true ) )
      {
        result = this.AggregateWork( db, colluri );
      }

      return result;
    }

    private IEnumerable<ChangeSet> AggregateWork( DbCommandContext db, string colluri )
    {
      // The cursor for ReadPendingChangeSets; zero asks for pending change-sets from the start,
      // and each batch moves it to the last ID read.
      var csid = 0; // start at zero;

      var result = new List< ChangeSet >();

      // The loop runs in batches of at most MaximumNumberOfChangeSets and stops only when a read
      // returns no rows, so the cursor has to advance on every non-empty batch.
      while( true )
      {
        var csinfolist = ReadPendingChangeSets( db, colluri, ref csid );
        if( false == csinfolist.Any() )
        {
          if( 0 < result.Count )
          {
            this.Trace( this.Verbose, "M4930-06: DORLERIA aggregation completed with " + result.Count.ToString() + " change-set(s)." );
          }
          break;
        }
        this.Trace( this.Verbose, "M4925-13: DORLERIA aggregation found " + csinfolist.Count.ToString() + " change-sets to be aggregated ...", csinfolist.ToDebugString() );

        // Changes are grouped by author, so one batch yields one aggregated change-set for each
        // distinct user name in it.
        var aggresult = ReadChanges( db, csinfolist, colluri );
        foreach( var aggregation in aggresult.Map.Values )
        {
          this.Trace( this.Verbose, "M4926-03: DORLERIA aggregating change-set ..." );
          var cs = aggregation.ChangeSet;
          this.Check( cs.IsAggregate );
          this.Trace( this.Verbose, "M4926-03: DORLERIA aggregated changeset, writing ...", cs.ToDebugString(), cs.ToXml() );

          // The written change-set must carry its new database ID in UserContext; the originals
          // are discarded against that ID.
          cs = this.IO.Write( cs, null );
          var newcsid = (int)cs.UserContext;
          this.Check( 0 < newcsid );

          // Originals are marked only after the aggregate is written, so a failed write leaves
          // them pending for the next run.
          DiscardChangeSets( db, colluri, aggregation, newcsid );
          this.Trace( this.Verbose, "M4926-03: DORLERIA aggregating completed:", cs.ToDebugString() );

          result.Add( cs );
        }
      }
      return result;
    }
    /// <summary>
    /// Returns a list of change-set identifiers from the database.
    /// The change-set identifier numbers must be in strictly ascending
    /// order. 
    /// </summary>
    /// <param name="db">The DORLERIA database command context.</param>
    /// <param name="colluri">The DORLERIA collection URI.</param>
    /// <param name="csid">The starting ordinal change-set identifier. Input output parameter.</param>
    /// <returns>A list of change-set identifiers.</returns>
    private List<ChangeSetInfo> ReadPendingChangeSets( DbCommandContext db, string colluri, ref int csid )
    {
      var result = new List< ChangeSetInfo >();

      db.PrepareProcedure( "DORLERIA_P_ChangeSetAggregate" );
      db.AddParameter( "Action", "read-pending" );
      db.AddParameter( "CollectionURI", colluri );
      db.AddParameter( "ChangeSetID", csid );
      db.AddParameter( "LimitOfRecords", this.MaximumNumberOfChangeSets );
      TraceSQL( db, "M4930-04: DORLERIA procedure [" + db.Command.CommandText + "] ..." );

      using( var reader = db.Command.ExecuteReader() )
      {
        while( reader.Read() )
        {
          result.Add( new ChangeSetInfo()
          {
            ID = reader.ReadInt32( 0 ),
            UserName = reader.ReadString( 1 ),
          } );
        }
      }

      // Relies on the rows arriving in ascending ID order; with IDs 5, 8, 12 the next call starts
      // after 12.
      csid = result.LastOrDefault()?.ID ?? csid;

      return result;
    }

    /// <summary>
    /// This function is the core of this aggregator, it reads changes to aggregate change sets.
    /// </summary>
    /// <param name="db">The database command context.</param>
    /// <param name="csinfos">The change set information list.</param>
    /// <returns>The list of aggregated change-sets.</returns>
    private AggregateResult ReadChanges( DbCommandContext db, List< ChangeSetInfo > csinfos, string colluri )
    {
      var result = new AggregateResult();
      foreach( var info in csinfos )
      {
        db.PrepareProcedure( "DORLERIA_P_ChangeSetAggregate" );
        db.AddParameter( "Action", "read-changes" );
        db.AddParameter( "CollectionURI", colluri );
        db.AddParameter( "ChangeSetID", info.ID );
        TraceSQL( db, "M4930-04: DORLERIA procedure [" + db.Command.CommandText + "] ..." );

        using( var reader = db.Command.ExecuteReader() )
        {
          while( reader.Read() )
          {
            var cr = DORLERIADatabaseReader.ReadChangeRecord( reader );
            // The item name is taken from the last path element below, so an empty path must fail
            // here.
            this.Check( 0 < cr.ItemPath.Count );

            var sc = DORLERIADatabaseReader.ParseStreamLocator( cr, null );
            // Only content that is present and not yet aggregated is offered to the container.
            if( null != sc && false == sc.IsAggregated )
            {
              var locator = LocatorFormatter.FromSourceString( sc.Source, null );
              if( null != locator && IsEligibleLocator( locator ) )
              {
                // Containers are created lazily, so a batch with no eligible stream never creates
                // one.
                result.Streams = result.Streams ?? new StreamContentAggregate( LSR );
                sc = result.Streams.AddContent( sc );
              }
            }
            //else otherwise the stream content is null, or was already aggregated, do nothing.
            
            var path = cr.ItemPath; var end = path.Count; var name = path[ end - 1 ];

            var change = DORLERIADatabaseReader.ParseChange( cr, name, sc );

            // A change-set ID read several times is recorded once, because the ID list is a set.
            result.GetAggregation( info.UserName )
              .WithOriginalChangeSet( info.ID ) // add change-set id from which this change came to the change-set ID list.
              .WithChange( cr.ItemPath, change );
          }
        }
      }
      return result;
    }
    /// <summary>
    /// Marks every merged original as absorbed by newcsid, one procedure call for each ID, in
    /// ascending ID order.
    /// </summary>
    private void DiscardChangeSets( DbCommandContext db, string colluri, ChangeSetAggregation csagg, int newcsid )
    {
      foreach( var csid in csagg.ChangeSetIDs )
      {
        db.PrepareProcedure( "DORLERIA_P_ChangeSetAggregate" );
        db.AddParameter( "Action", "discard-change-set" );
        db.AddParameter( "CollectionURI", colluri );
        db.AddParameter( "ChangeSetID", csid );
        db.AddParameter( "AggregatedBy", newcsid );
        TraceSQL( db, "M4930-04: DORLERIA procedure [" + db.Command.CommandText + "] ..." );

        db.Command.ExecuteNonQuery();
      }
    }
    /// <summary>
    /// Eligible means one segment in raw format; AddContent also requires the segment to start at
    /// offset zero.
    /// </summary>
    private bool IsEligibleLocator( IStreamLocator locator )
    {
      var result = 1 == locator.Segments.SegmentCount
        && SegmentFormat.Raw == locator.Segments.Segments.First().Format
        ;

      return result;
    }
    private class ChangeSetInfo
    {
      public int ID;
      public string UserName;
    }
    /// <summary>
    /// Holds the per-author aggregations of one batch plus the shared stream containers; the map is
    /// keyed by user name.
    /// </summary>
    private class AggregateResult
    {
      public StreamContentAggregate Streams;
      public Dictionary<string, ChangeSetAggregation> Map { get; }

      public AggregateResult()
      {
        this.Map = new Dictionary<string, ChangeSetAggregation>();
      }
      public ChangeSetAggregation GetAggregation( string username )
      {
        if( false == this.Map.TryGetValue( username, out var result ) )
        {
          result = new ChangeSetAggregation( username );
          this.Map.Add( username, result );
        }
        return result;
      }

    }
  }
}
// EOF
