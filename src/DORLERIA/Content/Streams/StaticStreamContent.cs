/*
 * Holds content metadata fixed at construction (digest, size, source and aggregation flag) with no
 * stream of its own. Content is reached only through a ContentSource attached by
 * WithContentSource, which returns the same instance so calls can be chained.
 * StaticStreamContentFactory collects a digest, size and source and builds instances with
 * IsAggregated left false.
 */
using DORLERIA.Interfaces;
using Common;
using System.Collections.Generic;

namespace DORLERIA.Content.Streams
{
    public sealed class StaticStreamContent : StreamContentBase, IStaticStreamContent
    {
        public override byte[] OriginalDigest { get; }
        public override long? FileSize { get; }
        public override string Source { get; }
        public override bool IsAggregated { get; }
        public StaticStreamContent (byte[] d, long? size, string source = null, bool isaggregated = false)
        {
            OriginalDigest = d; IsAggregated = isaggregated; FileSize = size; Source = source;
        }
        /// <summary>
        /// Copies the four metadata values only; the other content's ContentSource and selected
        /// repository are not carried over.
        /// </summary>
        public StaticStreamContent(IStaticStreamContent other)
        {
            OriginalDigest = other.OriginalDigest; IsAggregated = other.IsAggregated; FileSize = other.FileSize; Source = other.Source;
        }
        public StaticStreamContent WithContentSource(IDynamicContentSource contentsource)
        { ContentSource = contentsource; return this; }
        public override string ToString()
        {
            var ea = new List<string>();
            ea.Add(ID.ToString());
            if (OriginalDigest != null) ea.Add(DigestFormatter.To7String(OriginalDigest));
            // Source is cut to its first 10 characters, so a 25-character path shows only those
            // 10.
            if (Source != null) ea.Add(Source.Length < 10 ? Source : Source.Substring(0, 10));
            if (SelectedRepository != null) ea.Add(SelectedRepository.ToString());
            return GetType().Name + "(" + ea.ToSeparatorList() + ")";
        }
    }

    public class StaticStreamContentFactory
    {
        byte[] _digest; long? _filesize; string _source;
        public StaticStreamContentFactory(byte[] digest) { _digest = digest; }
        public StaticStreamContentFactory WithFileSize(long? size) { _filesize = size; return this; }
        public StaticStreamContentFactory WithSource(string source) { _source = source; return this; }
        public IStreamContent Create() { return new StaticStreamContent(_digest, _filesize, _source); }
    }
}
