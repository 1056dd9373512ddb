/*
 * Holds a stream's digest, size, source and aggregation flag, all fixed at construction. Content
 * is opened through an optional content source attached by WithContentSource.
 */
using DORLERIA.Interfaces;
using Common;
using System.Collections.Generic;

namespace DORLERIA.Content.Streams;

public sealed class StaticStreamContent : StreamContentBase, IStaticStreamContent
{
    public override byte[] OriginalDigest { get; }
    public override long? FileSize { get; }
    public override string Source { get; }
    public override bool IsAggregated { get; }

    public StaticStreamContent(byte[] d, long? size, string source = null, bool isaggregated = false)
    {
        this.OriginalDigest = d;
        this.IsAggregated = isaggregated;
        this.FileSize = size;
        this.Source = source;
    }

    /// <summary>
    /// Copies only the four values. ContentSource, the selected repository and pins are not carried
    /// over, and the copy gets a new ID from the base constructor.
    /// </summary>
    public StaticStreamContent(IStaticStreamContent other)
    {
        this.OriginalDigest = other.OriginalDigest;
        this.IsAggregated = other.IsAggregated;
        this.FileSize = other.FileSize;
        this.Source = other.Source;
    }

    /// <summary>
    /// Sets the source on this instance and returns it, so it changes this object rather than
    /// making a copy.
    /// </summary>
    public StaticStreamContent WithContentSource(IDynamicContentSource contentsource)
    {
        this.ContentSource = contentsource;
        return this;
    }

    /// <summary>
    /// Joins the ID, a short digest form, at most the first 10 characters of Source and the
    /// selected repository, leaving out any that are null.
    /// </summary>
    public override string ToString()
    {
        List<string> items = new List<string>();

        items.Add(this.ID.ToString() ?? "");
        if (OriginalDigest != null) items.Add(OriginalDigest.To7String());
        if (Source != null) items.Add(Source.Length < 10 ? Source : Source.Substring(0, 10));
        if (SelectedRepository != null) items.Add(SelectedRepository.ToString());

        return GetType().Name + "(" + items.ToSeparatorList() + ")";
    }
}
