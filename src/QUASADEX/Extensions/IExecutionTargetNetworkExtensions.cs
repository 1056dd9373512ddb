/*
 * Each extension sends one parameterless command through ExecuteExtract and returns the network
 * manager or default command router it yields.
 */
using QUASADEX.Commands.Network;
using QUASADEX.Commands.Routing;
using QUASADEX.Interfaces;

namespace QUASADEX.Extensions
{
  public static class IExecutionTargetNetworkExtensions
  {
    public static INetworkManager GetNetworkManager( this IExecutionTarget et ) => 
      et.ExecuteExtract<INetworkManager>( new NetworkManagerAcquireCommand() );
    public static IRouter GetCommandRouter( this IExecutionTarget et ) =>
      et.ExecuteExtract<IRouter>( new RouterGetDefaultCommand() );
  }
}
