/*
 * Converts session-related objects to and from UTF-8 JSON bytes tagged with a content type.
 * Subclasses supply the content type for each of four purposes through GetContentType.
 * TrySerialize picks the purpose from the object's runtime type, and Deserialize picks the target
 * type by comparing the given content type with those same four values. The Serialize overloads
 * turn an unsupported object into an ArgumentException.
 */
using System;
using System.IO;
using System.Text;
using Common;
using Communication.Interfaces;
using Newtonsoft.Json;

namespace Communication.Server.HTTP
{
    public abstract class SessionDataSerializer : ISessionDataSerializer
    {
        public abstract string GetContentType(object purpose);

        /// <summary>
        /// Each read calls GetContentType again, so the subclass is consulted on every serialize
        /// and deserialize.
        /// </summary>
        private string _sessioncontenttype { get { return GetContentType("session"); } }
        private string _servercontenttype { get { return GetContentType("server"); } }
        private string _sessionauthenticationdata { get { return GetContentType("authentication-data"); } }
        private string _sharedsession { get { return GetContentType("shared-session"); } }

        public bool TrySerialize(object sessionobject, out string contenttype, out byte[] content)
        {
            bool success = true;

            switch (sessionobject)
            {
                case SessionManifest sm:
                    contenttype = _sessioncontenttype;
                    content = SerializeJSON(sm);
                    break;
                case ServerManifest sg:
                    contenttype = _servercontenttype;
                    content = SerializeJSON(sg);
                    break;
                case SessionAuthenticationData sa:
                    {
                        // Origin is cleared while serializing so it is left out of the JSON, and
                        // the finally block puts it back even if serialization throws.
                        object origin = sa.Origin;
                        try
                        {
                            sa.Origin = null;

                            contenttype = _sessionauthenticationdata;
                            content = SerializeJSON(sa);
                        }
                        finally
                        {
                            sa.Origin = origin;
                        }
                        break;
                    }
                case SharedSessionDescriptor sh:
                    contenttype = _sharedsession;
                    content = SerializeJSON(sh);
                    break;
                default:
                    // Unsupported types, including null, return false with both outputs null.
                    contenttype = null;
                    content = null;
                    success = false;
                    break;
            }

            return success;
        }

        public void Serialize(object sessionobject, out string contenttype, out byte[] content)
        {
            if (false == this.TrySerialize(sessionobject, out contenttype, out content))
                throw new ArgumentException("E2200-03: session data serialization object [" + sessionobject + "] not possible.");
        }

        public byte[] Serialize(object sessionobject)
        {
            byte[] result;
            string contenttype;

            // The content type is discarded, so callers that need it use the three-argument
            // overload.
            this.Serialize(sessionobject, out contenttype, out result);
            return result;
        }

        public object Deserialize(string contenttype, byte[] content)
        {
            object result = null;

            // Comparisons run in this order with string equality, so if a subclass returned the
            // same type for two purposes, the earlier branch wins.
            if (contenttype == _sessioncontenttype)
            {
                string raw = Encoding.UTF8.GetString(content);
                SessionManifest sm = JsonConvert.DeserializeObject<SessionManifest>(raw);
                // JSON text "null" deserializes to null and is rejected here.
                if (null == sm)
                    throw new ArgumentException("E2163-24: session manifest parsing error.");
                result = sm;
            }
            else if (contenttype == _servercontenttype)
            {
                result = DeserializeJSON<ServerManifest>(content);
            }
            else if (contenttype == _sessionauthenticationdata)
            {
                result = DeserializeJSON<SessionAuthenticationData>(content);
            }
            else if (contenttype == _sharedsession)
            {
                result = DeserializeJSON<SharedSessionDescriptor>(content);
            }
            else
            {
                // Any content type matching none of the four purposes throws
                // NotSupportedException.
                throw new NotSupportedException("E2163-23: session content type " + (contenttype.Quote() ?? "unspecified") + " is not supported.");
            }

            return result;
        }

        private byte[] SerializeJSON<T>(T argument)
        {
            // Output is indented JSON, then encoded as UTF-8 without a byte-order mark.
            string raw = JsonConvert.SerializeObject(argument, Formatting.Indented);

            using (var stream = new MemoryStream())
            {
                stream.Write(Encoding.UTF8.GetBytes(raw));
                return stream.ToArray();
            }
        }

        private T DeserializeJSON<T>(byte[] content)
        {
            string raw = Encoding.UTF8.GetString(content);
            T result = JsonConvert.DeserializeObject<T>(raw);
            // Same null check as the session branch, applied to the other three types.
            if (null == result)
                throw new ArgumentException("session manifest parsing error.");
            return result;
        }
    }
}
