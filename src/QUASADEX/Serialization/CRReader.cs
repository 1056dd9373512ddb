/*
 * Adapter that forwards number and buffer reads to an inner INBReader and hands object reads to
 * the parent CRSerializer.
 */
using QUASADEX.Serialization.Binary;
using Common;

namespace QUASADEX.Serialization
{
    class CRReader
        : ISerializationReader, INBReader
    {
        public CRReader( CRSerializer parent, INBReader reader )
        {
            _parent = parent;
            _reader = reader;
        }

        public object ReadObject()
        {
            return ReadObject(ReadNumber());
        }

        /// <summary>
        /// The id is narrowed to int before the SyntaxIdentifier cast; the parameterless overload
        /// first reads this id as the next number.
        /// </summary>
        public object ReadObject(long id)
        {
            return _parent.ReadObject( (QUASADEX.Attributes.SyntaxIdentifier)(int)id );
        }

        public long ReadNumber()
        {
            return _reader.ReadNumber();
        }

        public byte[] ReadBuffer(long bytelength)
        {
            return _reader.ReadBuffer(bytelength);
        }

        CRSerializer _parent;
        INBReader _reader;
    }
}
