/*
 * Shared base for keyword index readers and writers, holding the binary record formats and a
 * lazily built serializer. Keyword entries are fixed 40-byte records, and publication entries are
 * length-prefixed and gzip-compressed when written. The serializer is created on first use from a
 * type collection that is built once per process and shared by every instance.
 */
namespace QUASADEX.Catalog.Abstract
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;

    using Common;
    using QUASADEX.Configuration.CommandTypeSets;
    using QUASADEX.Serialization;

    public abstract class KeywordIndexBase
    {
        /// <summary>
        /// Deferred so that a CRSerializer is only built if a derived class actually uses
        /// Serializer.
        /// </summary>
        private readonly Lazy<CRSerializer> _serializer;

        protected CRSerializer Serializer { get => _serializer.Value; }

        protected SerializationTypeCollection TypeCollection { get => _typecollection.Value; }

        public KeywordIndexBase()
        {
            _serializer = new Lazy<CRSerializer>(() => new CRSerializer(TypeCollection));
        }

        protected virtual bool Verbose { get => false; }

        /// <summary>
        /// Logs nothing unless a derived class overrides Verbose to return true; the type name is
        /// left-aligned in a 30-character column.
        /// </summary>
        protected void Trace(string message, params object[] data)
        {
            if (Verbose)
            {
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", GetType().Name, message)
                    .WithData(data)
                    .Submit();
            }
        }

        #region Keyword Entries (dictionary)

        /// <summary>
        /// On disk this is Digest (32 bytes), then NumberOfPublications and then Offset as 4 bytes
        /// each, so 40 bytes per record; PublicationOffsets is never written or read.
        /// </summary>
        protected struct KeywordEntry
        {
            public byte[] Digest;
            public int NumberOfPublications;
            public int Offset;

            public int[] PublicationOffsets;
        }

        /// <summary>
        /// Digest is written as given, but the reader always takes 32 bytes, so a digest of any
        /// other length shifts every record after it.
        /// </summary>
        protected void WriteKeywordEntry(Stream output, KeywordEntry entry)
        {
            output.Write(entry.Digest);
            output.Write(BitConverter.GetBytes(entry.NumberOfPublications));
            output.Write(BitConverter.GetBytes(entry.Offset));
        }

        /// <summary>
        /// BitConverter follows machine byte order, so the file must be read on hardware with the
        /// same endianness it was written with.
        /// </summary>
        protected KeywordEntry ReadKeywordEntry(Stream input)
        {
            return new KeywordEntry
            {
                Digest = input.ReadBuffer(32),
                NumberOfPublications = BitConverter.ToInt32(input.ReadBuffer(4), 0),
                Offset = BitConverter.ToInt32(input.ReadBuffer(4), 0)
            };
        }

        #endregion

        #region Publication Index Entries

        protected struct PublicationEntry
        {
            public byte[] ContentKey;
            public int Format;
            public byte[] Content;
        }

        /// <summary>
        /// The content is always compressed and bit 0 of the format is always set; for example,
        /// Format 4 is stored as 5.
        /// </summary>
        protected void WritePublicationEntry(Stream output, PublicationEntry entry)
        {
            using var ms = new MemoryStream();
            var format = entry.Format;

            // The GZipStream must be disposed before ms.ToArray, because only disposal flushes the
            // final compressed block.
            using (var gz = new GZipStream(ms, CompressionLevel.Optimal))
            {
                gz.Write(entry.Content);
            }

            format |= 1; // GZIP

            output.WriteVarBuffer(entry.ContentKey);
            output.WriteVarInteger(format);
            output.WriteVarBuffer(ms.ToArray());
        }

        /// <summary>
        /// Bit 0 stays set in the returned Format, so a round trip of Format 4 comes back as 5.
        /// </summary>
        protected PublicationEntry ReadPublicationEntry(Stream input)
        {
            var entry = new PublicationEntry();

            entry.ContentKey = input.ReadVarBuffer();
            entry.Format = input.ReadVarInt32();

            // A clear bit 0 means the content bytes were stored as they are, with no compression.
            if ((entry.Format & 1) == 0)
            {
                entry.Content = input.ReadVarBuffer();
            }
            else
            {
                var buffer = input.ReadVarBuffer();

                using (var ms = new MemoryStream(buffer))
                using (var cs = new MemoryStream())
                {
                    using (var gz = new GZipStream(ms, CompressionMode.Decompress))
                    {
                        gz.CopyTo(cs);
                    }

                    entry.Content = cs.ToArray();
                }
            }

            return entry;
        }
        #endregion

        private static SerializationTypeCollection CreateSerializationTypeCollection()
        {
            return new SerializationTypeCollection(new PublicationElementTypeSet());
        }

        /// <summary>
        /// A static initializer, so it is set before any constructor runs even though it is
        /// declared last.
        /// </summary>
        private static readonly Lazy<SerializationTypeCollection> _typecollection = new Lazy<SerializationTypeCollection>(() => CreateSerializationTypeCollection());
    }
}
