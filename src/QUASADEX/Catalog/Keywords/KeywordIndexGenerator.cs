/*
 * Builds the binary keyword index: each keyword is lowercased and hashed with SHA-256, the digests
 * are sorted, and each digest lists the distinct publications of all keywords that share it.
 * GenerateContent fills three scratch sections, namely keyword entries, varint lists of
 * publication offsets, and serialized publication descriptors. It then joins them behind a tag, a
 * version and the three section lengths. WithIndex must be called before the first Encode, because
 * the content is generated lazily once and then reused.
 */
using QUASADEX.Catalog.Abstract;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Publication;
using QUASADEX.ContentTypes.Applications;
using QUASADEX.Interfaces;
using QUASADEX.Serialization;
using Common;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Catalog.Keywords
{
    using static LogMessageExtensions;

    public class KeywordIndexGenerator : KeywordIndexBase
    {
        #region - - - - - - - Declarations - - - - - - -

        private readonly Lazy<Stream> _content;

        #endregion
        #region - - - - - - - Construction - - - - - - -

        public KeywordIndexGenerator()
        {
            // Lazy runs GenerateContent on the first Content read only, so Items assigned
            // afterwards don't change the stream, and every Encode wraps that same stream
            // instance.
            _content = new Lazy<Stream>(GenerateContent);
        }

        #endregion
        #region - - - - - - - Common Properties- - - - - - - -

        protected IReadOnlyDictionary<string, IKeywordPublications> Items { get; private set; }
        protected Stream Content => _content.Value;

        #endregion
        #region - - - - - - - Common Methods - - - - - - - 

        /// <summary>
        /// Assigns the index input.
        /// </summary>
        /// <param name="items">The keyword dictionary.</param>
        public KeywordIndexGenerator WithIndex(IReadOnlyDictionary<string, IKeywordPublications> items)
        {
            Items = items;
            return this;
        }

        #endregion
        #region - - - - - - - Methods - - - - - - - 

        public BinaryContentSpecifier Encode()
        {
            var encoded = new BinaryContentSpecifier(Content, new KeywordIndexContentType());
            return encoded;
        }

        private Stream GenerateContent()
        {
            //
            var target = new MemoryStream();
            //
            // Generate the sorted list of keywords.
            //
            var mapping = new SortedList<byte[], List<IKeywordPublications>>(comparer: new ByteArrayComparer());
            var eattrib = new Dictionary<IPublicationIndexInformation, long>();
            var serializer = new CRSerializer(TypeCollection);
            foreach (var x in Items)
            {
                // Lowercasing with the invariant culture before hashing makes the index
                // case-insensitive; KeywordIndexObject hashes string search arguments the same way
                // before looking them up.
                var bostr = x.Key.ToLowerInvariant().ToSHA256();
                // Keys with the same digest, for example "Tag" and "tag" both present in Items,
                // share one entry.
                if (!mapping.TryGetValue(bostr, out var group))
                {
                    group = new List<IKeywordPublications>();
                    mapping.Add(bostr, group);
                }
                group.Add(x.Value);
            }
            //
            // Create the scratch streams...
            //
            using (var index = new MemoryStream())
            using (var mapping_ = new MemoryStream())
            using (var publications = new MemoryStream())
            {
                // SortedList enumerates in ByteArrayComparer order, so keyword entries are written
                // to the index section sorted by digest.
                foreach (var entry in mapping)
                {
                    //
                    var plist = entry.Value.SelectMany(p => p.Publications).Distinct().ToArray();
                    //
                    // Add the index entry...
                    //
                    var indexentry = new KeywordIndexBase.KeywordEntry();
                    indexentry.Digest = entry.Key;
                    indexentry.NumberOfPublications = plist.Length;
                    // Offset is the byte position in the map section where this keyword's
                    // publication offsets begin, and NumberOfPublications tells the reader how
                    // many varints to read there.
                    indexentry.Offset = (int)mapping_.Position;
                    WriteKeywordEntry(index, indexentry);
                    //
                    // Then the map entries.
                    //
                    foreach (var publication in plist)
                    {
                        //
                        // Eliminate duplicates.
                        //
                        if (!eattrib.TryGetValue(publication, out var poffset))
                        {
                            // Each distinct publication is serialized only once, and later
                            // keywords reuse its stored offset. For example, keyword A with P1 and
                            // P2 writes P1 at publications offset 0 and P2 at the length of P1's
                            // entry; keyword B with only P2 then writes that second offset into
                            // the map again.
                            poffset = publications.Position;
                            //
                            var kpdescriptor = new PublicationDescriptor(publication.Items);
                            //
                            var encoded = new KeywordIndexBase.PublicationEntry();
                            encoded.Content = serializer.SerializeToByteArray(kpdescriptor, true);
                            // The content key is the SHA-256 digest of the serialized descriptor
                            // bytes.
                            encoded.ContentKey = encoded.Content.ToSHA256();
                            encoded.Format = 0;
                            //
                            WritePublicationEntry(publications, encoded);
                            //
                            eattrib.Add(publication, poffset);
                            //
                            Trace($"M3409-02: offset {poffset} included {publication}:", encoded.Content.Convert(16), kpdescriptor.Items.ToSeparatorList("\n"));
                        }
                        //
                        mapping_.WriteVarInteger(poffset);
                    }
                    Trace("keyword " + DigestFormatter.To20String(entry.Key) + " has " + plist.Length + " publication(s).");
                }
                //
                // Copy the data into the content type.
                //
                index.Position = 0;
                // All three scratch streams are rewound before copying, since CopyTo reads from
                // the current position onward.
                publications.Position = 0;
                mapping_.Position = 0;
                //
                target.Write(new byte[] { 0x69, 0x63, 0x66, 0x73 });
                //
                target.WriteVarInteger(1); // version
                // The section lengths follow the version in the order index, map, publications,
                // which matches the order of the copies below; the reader uses these lengths to
                // locate each section.
                target.WriteVarInteger(index.Length);
                target.WriteVarInteger(mapping_.Length);
                target.WriteVarInteger(publications.Length);
                //
                index.CopyTo(target);
                mapping_.CopyTo(target);
                publications.CopyTo(target);
            }
            // Rewound so that the caller reads the content from its start.
            target.Position = 0;
            return target;
        }

        #endregion
    }
}
