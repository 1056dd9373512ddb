using Common;

namespace QUASADEX.Serialization
{
    /// <summary>
    /// This class is necessary because the binder code in reader/writer is otherwise tightly
    /// bound to the top level serialization binder. There could be a superclass the implements the
    /// interfaces, but then is overridden by CRSerialization to do the type closure. Since both
    /// XO and JSON mapping are optional...
    /// </summary>
    internal class CRWriter : ISerializationWriter,
        INBWriter
    {
        private CRSerializer _parent;
        /// <summary>
        /// This is either the record writer or the writer one level down. Numbers and buffers pass
        /// down the chain to the record writer.
        /// </summary>
        private INBWriter _writer;

        public CRWriter(CRSerializer parent, INBWriter writer)
        {
            _parent = parent;
            _writer = writer;
        }

        /// <summary>
        /// Write the object by its suitable method.
        /// </summary>
        /// <param name="obj"></param>
        public void WriteObject(object obj)
        {
            // Nested values go back through the serializer, so they get the same dispatch as
            // top-level values and a deeper writer stack.
            _parent.WriteObject(obj);
        }

        /// <summary>
        /// Write length
        /// </summary>
        /// <param name="number"></param>
        public void WriteNumber(long number)
        {
            _writer.WriteNumber(number);

        }

        public void WriteBuffer(byte[] buffer)
        {
            _writer.WriteBuffer(buffer);
        }
    }
}
