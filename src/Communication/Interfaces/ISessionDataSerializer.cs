/*
 * Turns a session object into a content type plus a byte array, and turns that pair back into an
 * object.
 */
namespace Communication.Interfaces
{
    using global::Common;

    using System;

    [ObjectFactory]
    public interface ISessionDataSerializer
    {
        string  GetContentType(Object purpose);

        /// <summary>
        /// Both results come back through out parameters rather than a return value.
        /// </summary>
        void Serialize (Object sessionobject, out string contenttype, out byte[] content);

        Object Deserialize(string contenttype, byte[] content);
    }
}
