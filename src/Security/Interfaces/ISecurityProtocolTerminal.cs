/*
 * A disposable party in a security protocol. Parameters are set by key, and Start and Process
 * exchange message objects. Disposition reports the stage reached, such as pending, ready or
 * error, and GetResult reads named outputs.
 */
using System;
namespace Security.Interfaces
{
    public interface ISecurityProtocolTerminal: IDisposable
    {
        object Identifier { get; }
        SecurityProtocolDisposition Disposition { get; }

        void SetParameter( string key, object value );
        object GetResult( string key );
        object Start();
        object Process( object m );
    }

    public enum SecurityProtocolDisposition
    {
        initial, pending, password, activation,
        ready, error, unspecified
    }
}
