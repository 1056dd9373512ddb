/*
 * Defines an exception type that carries only a text message and adds no data of its own beyond
 * System.Exception.
 */
using System;

namespace BRIVOTEC.Network.Exceptions
{
/// <summary>
/// Only a message constructor exists, so an inner exception cannot be attached when raising this
/// type.
/// </summary>
public class ServicePublicationException : Exception
{
    /*****************************************************************************************************************/
    
    public ServicePublicationException(string message) : base(message) {}
    
    /*****************************************************************************************************************/
}
}
