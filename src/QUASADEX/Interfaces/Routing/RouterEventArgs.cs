/*
 * Event data whose constructor copies the tags into a new HashSet, dropping duplicates; a null
 * tags argument throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;

namespace QUASADEX.Interfaces.Routing
{
  using Commands.Routing;

  public class RouterEventArgs
      : EventArgs
  {
    public ICollection<RoutingConnectionTag> Tags { get; private set; }

    public RouterEventArgs( IEnumerable<RoutingConnectionTag> tags )
    {
      Tags = new HashSet<RoutingConnectionTag>( tags );
    }
  }
}
