using Common;

namespace Security.ECAP
{
    /// <summary>
    /// Class that handles serialization and deserialization of protocol messages.
    /// </summary>
    internal class ECAPMessageBERSerializer : ECAPBERSerializer
    {
        /// <summary>
        /// Serialize the supplied message.
        /// </summary>
        /// <param name="m">Message to serialize.</param>
        /// <returns>Octet string.</returns>
        public override byte[] Serialize(object m)
        {
            byte[] b = base.Serialize(m);

            // The hex dump is built only when tracing is enabled for this type. The returned bytes
            // are the same either way.
            if (ClassTrace.IsTraceEnabled(GetType()))
            {
                Log
                    .CreateDebug()
                    .WithHeader("[ECAPBERSerializer] serialized [{0}] {1} bytes:", m.GetType().Name, b.Length)
                    .WithData(HexDump.Convert(b, 16))
                    .Submit();
            }

            return b;
        }
    }
}
