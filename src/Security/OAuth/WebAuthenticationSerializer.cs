/*
 * Converts an AccessToken to and from a compact binary record of tagged elements closed by an end
 * tag. Each element is a one-byte ElementTag followed by its value as BinaryWriter writes it: a
 * length-prefixed UTF-8 string for the token text, and a four-byte integer for expires_in. Only
 * access_token and expires_in are carried; token_type and refresh_token are not.
 */
using System;
using System.IO;
using System.Text;

namespace Security.OAuth
{
    public class WebAuthenticationSerializer
    {
        public byte[] SerializeToken(AccessToken token)
        {
            byte[] data;
            using(var stream = new MemoryStream()) {
                using(var writer = new BinaryWriter(stream,Encoding.UTF8)) {
                    SerializeToken(writer,token);
                    data = stream.ToArray();
                }
            }
            return data;
        }
        public AccessToken DeserializeToken(Stream source)
        {
            AccessToken token = new AccessToken();
            using(var reader = new BinaryReader(source,Encoding.UTF8)) {
                // Reads tags until EndOfRecord; an unknown tag throws, and a stream that ends
                // before the end tag fails inside ReadByte.
                for(ElementTag tag;ElementTag.EndOfRecord != (tag = ReadTag(reader));) {
                    switch(tag) {
                    case ElementTag.Token: token.access_token = reader.ReadString();  break;
                    case ElementTag.ExpiresIn: token.expires_in = reader.ReadInt32();  break;
                    default: throw new NotSupportedException("E4286-13: element tag "+tag+" was not accepted.");
                    }
                }
            }
            return token;
        }
        private void SerializeToken(BinaryWriter writer,AccessToken token)
        {
            // A null token text and a zero lifetime are left out, and reading leaves those fields
            // at the same defaults, so they round-trip.
            if(token.access_token != null) {
                WriteTag(writer,ElementTag.Token);
                writer.Write(token.access_token);
            }
            if(token.expires_in != 0) {
                WriteTag(writer,ElementTag.ExpiresIn);
                writer.Write(token.expires_in);
            }
            WriteTag(writer,ElementTag.EndOfRecord);
        }
        private void WriteTag(BinaryWriter writer,ElementTag tag)
        {
            writer.Write((byte)tag);
        }
        private ElementTag ReadTag(BinaryReader reader)
        {
            return (ElementTag)reader.ReadByte();
        }
        /// <summary>
        /// The values 0, 1 and 2 are the bytes written to the stream, so reordering the members
        /// changes the format.
        /// </summary>
        enum ElementTag
        {
            EndOfRecord,
            Token,
            ExpiresIn,
        }
    }
}
