/*
 * Exception types for the network layer, covering missing or unknown addresses, refused
 * broadcasts, connection and protocol errors, unavailable bindings and routes, service lookup,
 * name and status errors, session identifier and integrity errors, and transmission failures. Most
 * pass the caller's text straight to Exception, and those declared without a modifier are internal
 * to the assembly. ServiceStatusException and TransmissionErrorException instead build their
 * message from a fixed prefix, the status code's string form and the caller's text.
 */
using BRIVOTEC.Network.Logical.Data;
using System;

namespace BRIVOTEC.Network.Exceptions
{
    public class NetworkAddressRequiredException : Exception
    {
        public NetworkAddressRequiredException(string message)
            : base(message)
        {

        }
    }
    class NetworkAddressUnknownException : Exception
    {
        public NetworkAddressUnknownException(string message)
            : base(message)
        {

        }
    }
    class NetworkBroadcastNotAllowedException : Exception
    {
        public NetworkBroadcastNotAllowedException(string message)
            : base(message)
        {

        }
    }
    public class NetworkConnectionException : Exception
    {
        /// <summary>
        /// The parameterless form leaves the base class's default message in place.
        /// </summary>
        public NetworkConnectionException()
        {
        }
        public NetworkConnectionException(string message)
            : base(message)
        {
        }
    }
    class ProtocolErrorException : Exception
    {
        public ProtocolErrorException(string message)
            : base(message)
        {

        }
    }
    public class PublicBindingsUnavailableException : Exception
    {
        public PublicBindingsUnavailableException(string message)
            : base(message)
        {

        }
    }
    public class RouteUnavailableException : Exception
    {
        public RouteUnavailableException(string message)
            : base(message)
        {

        }
    }
    public class ServiceLookupException : Exception
    {
        public ServiceLookupException(string message)
            : base(message)
        {

        }
    }
    public class ServiceNameException : Exception
    {
        public ServiceNameException(string message)
            : base(message)
        {

        }
    }
    public class ServiceStatusException : Exception
    {
        /// <summary>
        /// Example: code X with text "t" yields the prefix followed by "[X]: t". The code appears
        /// only in the message text and is not kept in a property.
        /// </summary>
        public ServiceStatusException(ServiceStatusCode code, string message)
            : base("E4062-11: service status [" + code + "]: " + message)
        {

        }
    }
    public class SessionIdentifierException : Exception
    {
        public SessionIdentifierException()
        {
        }


        public SessionIdentifierException(string message)
            : base(message)
        {
        }
    }
    public class SessionIntegrityException : Exception
    {
        public SessionIntegrityException()
        {
        }


        public SessionIntegrityException(string message)
            : base(message)
        {
        }
    }
    public class TransmissionErrorException : Exception
    {
        /// <summary>
        /// The status code appears only in parentheses inside the message text, and no property
        /// keeps it.
        /// </summary>
        public TransmissionErrorException(TransmissionStatusCode statuscode, string message)
            : base("E4062-07: CUBE network transmission status (" + statuscode + "): " + message)
        {

        }
    }
}
