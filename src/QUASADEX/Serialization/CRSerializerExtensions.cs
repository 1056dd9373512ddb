using System.IO;
using QUASADEX.Converter;
using QUASADEX.Interfaces;

namespace QUASADEX.Serialization
{
    public static class CRSerializerExtensions
    {
        /// <summary>
        /// Write the argument to the stream.
        /// </summary>
        /// <param name="cr"></param>
        /// <param name="o"></param>
        /// <param name="s"></param>
        public static void SerializeToStream(this CRSerializer cr, object o, Stream s, bool canonical = false)
        {
            // The stream is left open; the caller owns it.
            cr.Serialize(o, new QUASADEXWriter(s) { Canonical = canonical });
        }

        /// <summary>
        /// Serialize to byte array.
        /// </summary>
        /// <param name="cr"></param>
        /// <param name="o"></param>
        /// <returns></returns>
        public static byte[] SerializeToByteArray(this CRSerializer cr, object o, bool canonical = false)
        {
            byte[] bytes;
            using (var s = new MemoryStream())
            {
                cr.Serialize(o, new QUASADEXWriter(s) { Canonical = canonical });
                // ToArray runs after Serialize has returned, so everything it wrote is in the
                // buffer.
                bytes = s.ToArray();
            }
            return bytes;
        }

        /// <summary>
        /// Deserialize the specified bytes.
        /// </summary>
        /// <param name="cr"></param>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static object DeserializeFromByteArray(this CRSerializer cr, byte[] bytes)
        {
            // A null byte array makes the MemoryStream constructor throw.
            return cr.DeserializeFromStream(new MemoryStream(bytes));
        }

        /// <summary>
        /// Deserialize the object from a stream.
        /// </summary>
        /// <param name="cr"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        public static object DeserializeFromStream(this CRSerializer cr, Stream s)
        {
            var reader = new QUASADEXReader(s);
            // The header is read here, so Deserialize finds reader.Current set and does not read
            // it again.
            reader.ReadHeader();
            var result = cr.Deserialize(reader);
            return result;
        }


        /// <summary>
        /// Create a 'regular' CRS
        /// </summary>
        /// <param name="et"></param>
        /// <returns></returns>
        public static CRSerializer CreateSerializer(this IExecutionTarget et)
        {
            // Throws InvalidCastException when the target does not implement
            // IExecutionTargetCommands.
            var cr = (IExecutionTargetCommands)et;
            var cs = new CRSerializer(cr.GetCommands());
            return cs;
        }
    }
}
