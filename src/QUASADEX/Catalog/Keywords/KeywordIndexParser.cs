/*
 * Reads a keyword index back into a sorted digest-to-publications table and wraps it in a
 * KeywordIndexObject bound to the container set through WithCatalogContainer. The header is read
 * first, then the keyword entries that fill the index section. Next come each entry's varint
 * offsets in the map section, and each offset is resolved to a descriptor deserialized from the
 * publications section. Descriptors are cached by absolute offset, so a publication listed under
 * several keywords becomes one shared instance. The container must be set before Load, because
 * KeywordIndexObject rejects a null one.
 */
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Interfaces;
using QUASADEX.Serialization;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using QUASADEX.Catalog.Abstract;
using QUASADEX.Commands.Catalog.Results;

namespace QUASADEX.Catalog.Keywords
{
    using static LogMessageExtensions;

    public class KeywordIndexParser : KeywordIndexBase
    {

        #region - - - - - - - Declarations - - - - - - -

        /// <summary>
        /// Cache of descriptors by absolute stream offset, shared by all keywords. It is cleared
        /// at the start of each Load call, so it only holds descriptors of the current index.
        /// </summary>
        private readonly Dictionary<long, PublicationDescriptor> _publications;

        #endregion
        #region - - - - - - - Construction - - - - - - -

        public KeywordIndexParser()
        {
            _publications = new Dictionary<long, PublicationDescriptor>();
        }

        #endregion
        #region - - - - - - - Common Properties- - - - - - - 

        protected CatalogResultItem Container { get; private set; }

        #endregion
        #region - - - - - - - Common Methods - - - - - - - 

        ///<summary>
        ///Assigns the container that is used to search for the indexes.
        ///</summary>
        ///<param name="item">The container item.</param>
        public KeywordIndexParser WithCatalogContainer(CatalogResultItem item)
        {
            Container = item;
            return this;
        }

        #endregion
        #region - - - - - - - Methods - - - - - - - 

        /// <summary>
        /// Loads the index from the encoded publication in <paramref name="item"/>.
        /// </summary>
        /// <param name="item">The catalog result item.</param>
        /// <returns>The digest and keyword lookup tables.</returns>
        public IKeywordIndexObject Load(CatalogResultItem item)
        {
            byte[] encoded;
            // Only the first application content element is used; when there is none, or its
            // content isn't binary, the method throws ArgumentException.
            var ae = item.Descriptor.Items.OfType<ApplicationContentElement>().Select(e => e.Content).FirstOrDefault();
            if (ae is BinaryContentSpecifier specifier)
            {
                encoded = specifier.Data;
            }
            else
            {
                throw new ArgumentException("E3404-06: keyword index content required.");
            }
            return Load(encoded);
        }

        /// <summary>
        /// Loads the index from the encoded byte array <paramref name="encoded"/>.
        /// </summary>
        /// <param name="encoded">The byte array.</param>
        /// <returns>The digest and keyword lookup tables.</returns>
        public IKeywordIndexObject Load(byte[] encoded)
        {
            Trace("U3404-05: keyword index loading content " + encoded.To7String() + ":", encoded.Convert(16));
            // A MemoryStream over the array is seekable, and disposing it afterwards is harmless
            // because ReadMap materializes every descriptor before Load returns.
            using (var stream = new MemoryStream(encoded))
            {
                return Load(stream);
            }
        }

        /// <summary>
        /// Loads the index from the encoded byte <paramref name="stream"/>.
        /// </summary>
        /// <param name="stream">The byte array.</param>
        /// <returns>The digest and keyword lookup tables.</returns>
        public IKeywordIndexObject Load(Stream stream)
        {
            // ReadMap moves by setting Position, so a stream that can't seek is refused. Reading
            // starts at the stream's current position, not at zero. An index with no keywords
            // still fails, because KeywordIndexObject reads the first and last entries of the
            // table.
            if (!stream.CanSeek) throw new ArgumentException("E3404-03: keyword index requires seekable stream.");
            _publications.Clear();
            //
            var header = ReadIndexHeader(stream);
            var entries = ReadIndexEntries(stream, header);
            var mapping = ReadMap(stream, header, entries);
            var result = new KeywordIndexObject(Container, mapping);
            //
            return result;
        }

        private SortedList<byte[], List<PublicationDescriptor>> ReadMap(Stream stream, IndexHeader header, List<KeywordEntry> entries)
        {
            // The table is keyed by digest under ByteArrayComparer, and Add throws
            // ArgumentException if two entries carry the same digest.
            SortedList<byte[], List<PublicationDescriptor>> result = new SortedList<byte[], List<PublicationDescriptor>>(comparer: new ByteArrayComparer());
            //
            var publicationbase = header.BaseOffset + header.IndexLength;
            var keywordbase = header.BaseOffset + header.IndexLength + header.MapLength;
            //
            foreach (var entry in entries)
            {
                // With the figures above, an entry Offset of 3 seeks to 93, and
                // NumberOfPublications varints are read from there.
                stream.Position = publicationbase + entry.Offset;
                var poset = new int[entry.NumberOfPublications];
                for (int i = 0; i < entry.NumberOfPublications; i++)
                {
                    poset[i] = stream.ReadVarInt32();
                }
                // ToList reads every descriptor now; a lazy sequence would otherwise run only
                // after the stream had moved on to the next entry or been disposed.
                var collection = ReadPublications(stream, keywordbase, poset).ToList();
                //
                result.Add(entry.Digest, collection);
            }
            return result;
        }

        private IEnumerable<PublicationDescriptor> ReadPublications(Stream stream, long publicationbase, int[] poset)
        {
            foreach (int offset in poset)
            {
                // Map values are relative to the publications section, so a value of 40 becomes
                // absolute position 136 when that section starts at 96.
                yield return ReadPublication(stream, publicationbase + offset);
            }
        }

        private PublicationDescriptor ReadPublication(Stream stream, long offset)
        {
            // The cache key is the absolute position; a hit skips both the seek and the
            // deserialization and returns the instance created earlier.
            if (!_publications.TryGetValue(offset, out var result))
            {
                stream.Position = offset;
                var entry = ReadPublicationEntry(stream);
                // Content that doesn't deserialize to a PublicationDescriptor is rejected with
                // ArgumentException and isn't cached.
                var data = Serializer.DeserializeFromByteArray(entry.Content);
                if (data is PublicationDescriptor descriptor)
                {
                    result = descriptor;
                    _publications.Add(offset, result);
                }
                else
                {
                    throw new ArgumentException("E3404-06: keyword index content [" + data + "] was not accepted.");
                }
            }
            return result;
        }

        private List<KeywordEntry> ReadIndexEntries(Stream stream, IndexHeader header)
        {
            var result = new List<KeywordEntry>();
            // The loop stops once the position reaches or passes the end of the index section, so
            // IndexLength decides how many entries are read.
            while (stream.Position < header.BaseOffset + header.IndexLength)
            {
                result.Add(ReadKeywordEntry(stream));
            }
            return result;
        }

        private IndexHeader ReadIndexHeader(Stream stream)
        {
            var header = new IndexHeader();
            // All header fields are read before the tag and version are checked; BaseOffset is
            // then the position just after the header, and every section position is computed from
            // it.
            header.Tag = Encoding.UTF8.GetString(stream.ReadBuffer(4));
            header.Version = stream.ReadVarInt32();
            header.IndexLength = stream.ReadVarInt32();
            header.MapLength = stream.ReadVarInt32();
            header.BodyLength = stream.ReadVarInt32();
            if (header.Tag != "icfs") throw new ArgumentException("E3404-01: keyword index tag not matched.");
            // Only version 1 is accepted; any other value throws ArgumentException.
            if (!(header.Version == 1)) throw new ArgumentException("E3404-02: keyword index bad version.");
            header.BaseOffset = stream.Position;
            return header;
        }

        #endregion

        /// <summary>
        /// Holds the header values as ReadIndexHeader reads them, with BaseOffset marking where the
        /// index section begins in the stream.
        /// </summary>
        private class IndexHeader
        {
            public string Tag;
            public int Version;
            public int IndexLength;
            public int MapLength;
            public int BodyLength;
            public long BaseOffset;
        };
    }
}
