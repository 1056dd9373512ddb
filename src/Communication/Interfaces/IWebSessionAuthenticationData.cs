namespace Communication.Interfaces
{
    using System;

    /// <summary>
    /// Defines an interface with *public* authentication data included in the web session.   These
    /// elements provide data used to qualify network sessions and validate authentication tokens supplied
    /// to this interface. 
    /// </summary>
    public interface IWebSessionAuthenticationData
    {
        /// <summary>
        /// Origin is untyped and is the one field dropped when the data is cloned for the network.
        /// </summary>
        object Origin { get; }

        /// <summary>
        /// Certificate is the raw encoded certificate bytes, and the other members are plain
        /// strings.
        /// </summary>
        string Format { get; }

        string Realm { get; }

        string UPN { get; }

        string KeyID { get; }

        byte[] Certificate { get; }

        string HostURI { get; }

        string Delegate { get; }

        string UniqueIdentifier { get; }

        string DeviceCID { get; }

        string ServiceName { get; }
    }
}
