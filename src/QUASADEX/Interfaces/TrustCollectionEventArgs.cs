/*
 * Event data that gathers trust statements for a subject and an intent. Handlers call AddResult,
 * which appends in order and keeps duplicates. Readers see them through Results, which is the same
 * list rather than a copy.
 */
#region

using System;
using System.Collections.Generic;

using QUASADEX.Trust;

#endregion

namespace QUASADEX.Interfaces
{
  public class TrustCollectionEventArgs
    : EventArgs
  {
    readonly List<TrustStatement> _results;
    public readonly Subject Subject;

    public readonly dynamic Intent;

    public IEnumerable<TrustStatement> Results => _results;

    public TrustCollectionEventArgs( Subject subject, dynamic intent )
    {
      _results = new List<TrustStatement>();
      Subject  = subject;
      Intent   = intent;
    }


    public void AddResult( TrustStatement s ) => _results.Add( s );
  }
}
