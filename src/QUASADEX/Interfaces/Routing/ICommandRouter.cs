/*
 * Declares the delegate types for command router and router events, plus a routing service monitor
 * that receives an event code.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Routing;

namespace QUASADEX.Interfaces.Routing {
  public delegate void CommandRouterEventHandler( object sender, CommandRouterEventArgs e );

  public delegate void RouterEventHandler( object sender, RouterEventArgs e );

  public delegate void RoutingServiceMonitor( RoutingServiceEvent eventcode );

  /// <summary>
  /// With implicit numbering, Unspecified is 0 and Disconnected is 1.
  /// </summary>
  public enum
  RoutingServiceEvent {
    Unspecified,

    Disconnected,
  }
}
