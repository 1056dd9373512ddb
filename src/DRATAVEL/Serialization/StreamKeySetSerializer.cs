/*
 * Reads and writes sets of 32-byte stream keys. The static pair uses a bare concatenation of keys
 * with no count, so Deserialize reads keys until the stream ends or the requested count is
 * reached. The IBinarySerializerMethod pair, used inside a tag-mapped record, writes a
 * variable-length count before the same concatenated keys and reads exactly that many back. Every
 * key written must be exactly 32 bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Common;
using DRATAVEL.Data;
using Serialization.S4450;
using TagMap = Serialization.S4450.TagMap;

namespace DRATAVEL.Serialization
{
    public class StreamKeySetSerializer : IBinarySerializerMethod
    {
        const int KeyLength = 256 / 8;

        public static void Serialize( StreamKeySet argument, Stream stream )
        {
            // leaveOpen true keeps the caller's stream open when the writer is disposed; the
            // encoding would only matter for strings, and none are written here.
            using( var writer = new BinaryWriter( stream, System.Text.Encoding.UTF8, true ) )
            {
                SerializeKeys( writer, argument.StreamKeys );
            }
        }


        static void SerializeKeys( BinaryWriter writer, List<byte[]> argument )
        {
            // Keys are checked one by one while writing, so a bad key midway leaves the earlier
            // keys already written.
            foreach( var key in argument )
            {
                if( KeyLength != key.Length )
                {
                    throw new ArgumentException( "E4296-06: invalid digest size." );
                }

                writer.Write( key );
            }
        }


        public static StreamKeySet Deserialize( Stream stream, int count = int.MaxValue )
        {
            var result = new StreamKeySet();

            result.StreamKeys = new List<byte[]>();

            var buffer = new byte[ 4096 ];

            // offset counts the leftover bytes of a partial key, carried to the front of the
            // buffer from the previous read.
            for( int offset = 0; ( result.StreamKeys.Count < count ); )
            {
                // Requests no more than fits in the buffer and no more than the remaining keys
                // need. With count 3 and nothing pending it asks for min(4096, 96) = 96 bytes. The
                // long cast avoids overflow when count is the default int.MaxValue.
                int read = stream.Read( buffer, offset, (int)Math.Min( buffer.Length - offset, (long)( count - result.StreamKeys.Count ) * KeyLength - offset ) );

                if( 0 == read )
                {
                    // End of stream is valid only on a key boundary; a 40-byte stream, for
                    // example, leaves offset 8 and throws here.
                    Check( 0 == offset, "E4296-09: key-set encoding error, " + offset + " bytes remaining." );
                    break;
                }
                else if( 0 > read )
                {
                    throw new ApplicationException( "E4296-06: stream reading error." );
                }

                // From here, read counts all valid bytes in the buffer, including the carried-over
                // prefix.
                read += offset;

                int p = 0;

                for( ; ( p + KeyLength <= read ); p += KeyLength )
                {
                    result.StreamKeys.Add( buffer.Extract( p, KeyLength ) );
                }

                // Moves the incomplete tail, 0 to 31 bytes, to the front of the buffer for the
                // next read.
                offset = read - p;

                Array.Copy( buffer, p, buffer, 0, offset );
            }

            return result;
        }


        static void Check( bool condition, string message = null )
        {
            if( !condition )
            {
                throw new ApplicationException( message ?? "M4296-07: DORLERIA stream key check." );

            }
        }


        #region IBinarySerializerMethod method implementations

        void IBinarySerializerMethod.Serialize( SerializationContext context, TagMap.Element e, object value )
        {
            if( value is List<byte[]> v )
            {
                // The count prefix lets Deserialize read exactly this many keys without an end
                // marker.
                context.Writer.WriteVarInt32( v.Count );
                SerializeKeys( context.Writer, v );
            }
            else if( null != value )
            {
                // A non-null value of another type is rejected; null is accepted only for an
                // optional element, and then nothing is written.
                throw new ArgumentException( "E4452-08: serializer argument was not accepted." );
            }
            else if( !e.Optional )
            {
                throw new Exceptions.DataElementRequiredException( "E4452-09: element required." );
            }
        }


        object IBinarySerializerMethod.Deserialize( SerializationContext context, TagMap.Element element )
        {
            // The count comes from the varint written by Serialize; a zero count yields an empty
            // list.
            int count = context.Reader.ReadVarInt32();
            var result = new List<byte[]>();

            while( 0 < count-- )
            {
                result.Add( context.Reader.ReadBytes( KeyLength ) ); 
            }

            return result;
        }

        #endregion
    }
}
