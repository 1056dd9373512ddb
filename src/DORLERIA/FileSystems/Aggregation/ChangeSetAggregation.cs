using System;
using System.Collections.Generic;
using System.Linq;

using Common;

using DORLERIA;
using DORLERIA.Changes;
using DORLERIA.Security;

namespace DORLERIA.FileSystems.Aggregation
{
  /// <summary>
  /// This class holds a recently read change-set records and aggregates them into a tree structure.
  /// </summary>
  internal class ChangeSetAggregation
  {
    private Lazy< ChangeSet > _changeset;
    private HashSet< int > _csidlist;

    public ChangeSet ChangeSet { get => this._changeset.Value; }
    private Tree<Change> Tree { get; }
    private string UserName { get; }
    private DateTime ChangeTime { get; set; }
    /// <summary>
    /// IDs come back sorted, whatever order they were added in.
    /// </summary>
    public IEnumerable<int> ChangeSetIDs { get => this._csidlist.OrderBy( e => e ); }
    public ChangeSetAggregation( string username )
    {
      this.InvalidateChangeSet();

      this.Tree = new Tree<Change>();
      this.UserName = username;
      this._csidlist = new HashSet<int>();
    }
    /// <summary>
    /// Any change invalidates an already built change-set, so ChangeSet always reflects every
    /// change added so far.
    /// </summary>
    public ChangeSetAggregation WithChange( IEnumerable<string> path, Change c )
    {
      this.InvalidateChangeSet();

      // set the change here:
      this.Tree.Set( path, c ); 

      // update the time of the change-set to the latest change:
      this.ChangeTime = this.ChangeTime < c.ChangeTime ? c.ChangeTime ?? default : this.ChangeTime;

      return this;
    }
    public ChangeSetAggregation WithOriginalChangeSet( int changesetid )
    {
      this._csidlist.Add( changesetid );
      return this;
    }
    /// <summary>
    /// Replaces the lazy value only when it is missing or already evaluated, so an unevaluated one
    /// is reused.
    /// </summary>
    private void InvalidateChangeSet()
    {
      if( this._changeset?.IsValueCreated ?? true )
      {
        this._changeset = new Lazy<ChangeSet>( this.ValidateChangeSet );
      }
    }
    /// <summary>
    /// The core of the aggregator: populates the change-set tree and returns the result.
    /// </summary>
    /// <returns>An aggregated change-set belonging to one author to be posted to the publication collection.</returns>
    private ChangeSet ValidateChangeSet()
    {
      var result = ChangeSetFactory.CreateChangeSet().WithAuthor( this.UserName );
      Populate( result, Enumerable.Empty<string>() );

      result.ChangeTime = this.ChangeTime;
      result.IsAggregate = true;

      return result;
    }
    /// <summary>
    /// Walks the tree depth first. Nodes that have no change of their own become placeholder
    /// elements named after their last path element, so the structure of their children is kept.
    /// </summary>
    private void Populate( IChangeContainer result, IEnumerable<string> path )
    {
      foreach( var node in this.Tree.Children( path ) )
      {
        var child = node.Value;
        if( null != child )
        {
          // Clones the change so the tree's instance is never attached to the result.
          child = child.Clone( null );
        }
        else
        {
          child = ChangeSetFactory.Any( node.Path.Last() );
        }
        result.AddElement( child );

        this.Populate( child, path.Append( child.Name ) );
      }
    }
  }
}
// EOF
