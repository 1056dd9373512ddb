/*
 * Declares a fluent builder for an IExecutionTarget. Each of its six With methods takes a loosely
 * typed object and returns the builder so calls can chain, and Execute produces the target.
 */
using Common;

namespace QUASADEX.Interfaces.Operations {
  [ ObjectFactory ]
  public interface IExecutionTargetCreateOperation {
    IExecutionTargetCreateOperation WithFactory( object argument );

    IExecutionTargetCreateOperation WithIdentity( object argument );

    IExecutionTargetCreateOperation WithPlatform( object argument );

    IExecutionTargetCreateOperation WithInitializer( object argument );

    IExecutionTargetCreateOperation WithWorkingDirectory( object argument );

    IExecutionTargetCreateOperation WithNetworkSession( object argument );

    IExecutionTarget Execute();
  }
}
