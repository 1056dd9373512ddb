using Common;
using System.Collections.Generic;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Catalog.Results;
using System;
using System.Linq;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Publication.Elements;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Converter;
using QUASADEX.Diagnostics;
using QUASADEX.ContentTypes.Applications;

namespace QUASADEX.Catalog.Keywords
{
    /// <summary>
    /// In-memory view of a loaded keyword index: keyword digest mapped to descriptors, with results
    /// scored by qualifier matches.
    /// </summary>
    internal class KeywordIndexObject : IKeywordIndexObject
    {

        #region - - - - - - - Construction - - - - - - -

        /// <summary>
        /// Initializes a new instance of the KeywordIndexObject object.
        /// </summary>
        /// <param name="container">The containing catalog item.</param>
        /// /// <param name="map">The digest mapping table.</param>
        public KeywordIndexObject(CatalogResultItem container, SortedList<byte[], List<PublicationDescriptor>> map)
        {
            // Entries is not checked, and the trace below calls First() on it, so an empty map
            // throws InvalidOperationException.
            Container = container ?? throw new ArgumentNullException();
            Entries = map;
            Trace("keyword index object " + container.PublicationKey?.Data?.To7String() + " range " + Entries.First().Key.To7String() + " to " + Entries.Last().Key.To7String() + " constructed.");
        }

        #endregion
        #region - - - - - - - Common Properties- - - - - - - 

        protected CatalogResultItem Container { get; }
        protected SortedList<byte[], List<PublicationDescriptor>> Entries { get; }

        /// <summary>
        /// Checked on every call so trace settings can change at runtime.
        /// </summary>
        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(CatalogKeywordIndexTraceFlag));

        #endregion
        #region - - - - - - - Overrides - - - - - - - 

        public override string ToString()
        {
            return GetType().Name + "(" + Container.ContentKey + ")";
        }

        #endregion
        #region - - - - - - - Common Methods - - - - - - - 

        protected void Trace(string message)
        {
            if (Verbose)
            {
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit();
            }
        }

        #endregion
        #region - - - - - - - IKeywordIndexObject- - - - - - - 

        /// <summary>
        /// Searches the index for the specified <paramref name="arguments"/> and returns a collection of <see cref="CatalogResultItem"/> objects.
        /// </summary>
        /// <param name="arguments">The search arguments.</param>
        /// <returns>The catalog result item collection.</returns>
        /// <exception cref="ArgumentException">A argument type is not supported.</exception>
        public IEnumerable<CatalogResultItem> Search(params object[] arguments)
        {
            // Lazy: nothing is validated and no lookup happens until the caller enumerates. A bad
            // argument throws during enumeration. Result order follows the scoring dictionary, not
            // the score.
            foreach (var pair in SearchDescriptors(arguments))
            {
                yield return Convert(pair.Value, pair.Key);
            }
        }

        // Decide if the argument is a keyword or a digest and return the permitted types.
        private IEnumerable<byte[]> ValidateSearchArguments(IEnumerable<object> arguments)
        {
            // Strings are hashed exactly as the generator hashes keywords. Byte arrays are taken
            // as digests already and are not checked for length.
            foreach (var item in arguments)
            {
                if (item is string keyword)
                {
                    yield return keyword.ToLowerInvariant().ToSHA256();
                }
                else if (item is byte[] bytes)
                {
                    yield return bytes;
                }
                else
                {
                    throw new ArgumentException("E3406-03: keyword index search argument [" + item + "] was not supported.");
                }
            }
        }

        /// <summary>
        /// Times and signatures are copied from the index container, because a descriptor carries
        /// none of its own.
        /// </summary>
        private CatalogResultItem Convert(double score, PublicationDescriptor descriptor)
        {
            var item = new CatalogResultItem
            {
                IsPublication = true,
                Descriptor = descriptor,
                PublicationKey = ExtractPublicationKey(descriptor),
                InsertTime = Container.InsertTime,
                UpdateTime = Container.UpdateTime,
                ContentType = new EncodedPublicationContentType(),
                Signatures = Container.Signatures,
                Score = score
            };
            // ContentKey is the same object as PublicationKey.
            item.ContentKey = item.PublicationKey;
            //
            if (Verbose)
            {
                Log.CreateDebug()
                    .WithHeader("M3406-12: catalog result item {0} from keyword index:", item.ContentKey.Data.To7String())
                    .WithData(ObjectFactory.CreateInstance<IDebugJsonSerializer>().Serialize(item))
                    .Submit();
            }
            //
            return item;
        }

        /// <summary>
        /// Uses the last PublicationKeyElement. A byte array becomes a SessionIdentifier and a
        /// string is hashed and then checked again. The loop ends only on a BinaryIdentifier or by
        /// throwing.
        /// </summary>
        private BinaryIdentifier ExtractPublicationKey(PublicationDescriptor descriptor)
        {
            object key = descriptor.Items.OfType<PublicationKeyElement>().LastOrDefault()?.Identifier;
            BinaryIdentifier result = null;
            while (result == null)
            {
                if (key == null)
                {
                    throw new ArgumentException("E3406-08: keyword index publication key required.");
                }
                else if (key is BinaryIdentifier identifier)
                {
                    result = identifier;
                }
                else if (key is byte[] bytes)
                {
                    key = new SessionIdentifier(bytes, false);
                }
                else if (key is string text)
                {
                    // The result of ToSHA256 is retyped in the next pass, so this terminates only
                    // if that type is one of the handled ones.
                    key = text.ToSHA256();
                }
                else
                {
                    throw new NotSupportedException("E3406-09: keyword index publication key argument [" + key + "] was not supported.");
                }
            }
            return result;
        }

        #endregion
        #region - - - - - - - Support Methods - - - - - - - 

        /// <summary>
        /// Searches the index for the specified <paramref name="arguments"/> and a mapping of eac <see cref="CatalogResultItem"/> objects and scores.
        /// </summary>
        /// <param name="arguments">The search arguments.</param>
        /// <returns>The catalog result item collection.</returns>
        /// <exception cref="ArgumentException">A argument type is not supported.</exception>
        private IEnumerable<KeyValuePair<PublicationDescriptor, double>> SearchDescriptors(params object[] arguments)
        {
            var scoring = new Dictionary<PublicationDescriptor, double>();
            //
            // Search the indexes for each digest.
            //
            var digests = ValidateSearchArguments(arguments);
            // A repeated argument is counted again, so a keyword given twice scores twice.
            foreach (byte[] digest in digests)
            {
                if (Entries.TryGetValue(digest, out var collection))
                {
                    Trace("digest " + digest.To7String() + " found " + collection.Count + " publication(s) ...");
                    //
                    // Compute the score for each item and append it to the scoring dictionary so that multiple scores are accumulated 
                    // for entries that appear in multiple searches.
                    //
                    foreach (var pd in collection)
                    {
                        var cost = ComputeKeywordScore(pd, digest);
                        // Scores add up across digests. Two keywords each with score 1 give a
                        // total of 2.
                        if (!scoring.TryGetValue(pd, out var jcost)) jcost = 0;
                        scoring[pd] = jcost + cost;
                    }
                }
                else
                {
                    Trace("digest " + digest.To7String() + " found no publication(s) ...");
                }
            }
            //
            return scoring;
        }

        /// <summary>
        /// Calculates a score that reflects the specifity of a publication descriptor in relation to the search digest.
        /// </summary>
        /// <param name="descriptor">The publication descriptor.</param>
        /// <param name="digest">The search digest.</param>
        /// <returns>The score.</returns>
        private double ComputeKeywordScore(PublicationDescriptor descriptor, byte[] digest)
        {
            // The base score is 1, and it doubles for every qualifier digest equal to the search
            // digest. Two matches give 4.
            double precision = 1;
            //
            // Check for qualifiers in the publication descriptor...
            //
            var qualifiers = descriptor.Items.OfType<IQualifier>();
            foreach (var qualifier in qualifiers)
            {
                // Converts each qualifier to digests so it can be compared with hashed keywords.
                var content = QualifierConverter.ConvertToDigestCollection(null, qualifier);
                foreach (var d in content.Digests)
                {
                    if (ByteArrayComparer.CompareS(digest, d) == 0)
                    {
                        precision *= 2;
                    }
                }
            }
            return precision;
        }

        #endregion
    }
}
