/*
 * Wraps a manifest entry with the facts the trust cache compares: the publication identifier, a
 * publication time and the trust relation implied by the manifest template. The time and the
 * relation are computed lazily on first read. Create is the only way to build an instance, and it
 * looks up the publication entry when the manifest came from the publication cache.
 */
using System;

namespace DORLERIA.Security.Trust;

using DORLERIA.Publications;

internal class TrustPidInfo {
  private readonly Lazy<DateTime> _publicationtime;
  private readonly Lazy<TrustRelation> _trustrelation;

  public string? PID => this.Manifest.PublicationIdentifier;
  public PublicationEntry? Publication { get; }
  public DateTime PublicationTime => _publicationtime.Value;
  public IPublicationManifest Manifest { get; }
  public Manifest.IManifestEntry Entry { get; }
  public TrustRelation Relation => _trustrelation.Value;

  private TrustPidInfo(Manifest.IManifestEntry entry, PublicationEntry? pentry) {
    this.Entry = entry;
    this.Manifest = entry.Manifest ?? throw new ArgumentNullException();
    this.Publication = pentry;
    _publicationtime = new(this.ValidatePublicationTime);
    _trustrelation = new(this.ValidateTrustRelation);
  }

  public override string ToString() => $"{this.GetType().Name}({this.PID}, {this.PublicationTime.ToString("O")})";

  /// <summary>
  /// Prefers the publication header's time and falls back to the entry's change time. Either
  /// missing value becomes default(DateTime), which any later time outranks in TrustPivot.Add.
  /// </summary>
  private DateTime ValidatePublicationTime() {
    DateTime result;
    if (this.Publication != null)
      result = this.Publication.Header?.PublicationTime ?? default;
    else
      result = this.Entry.Self.ChangeTime.GetValueOrDefault();
    return result;
  }

  /// <summary>
  /// Templates other than User and Publication map to Unknown, which TrustPidEntry.Add accepts but
  /// Search rejects.
  /// </summary>
  private TrustRelation ValidateTrustRelation() {
    TrustRelation result;
    switch (this.Manifest.Template) {
    case DORLERIA.Manifest.ManifestKind.User:
      result = TrustRelation.User;
      break;
    case DORLERIA.Manifest.ManifestKind.Publication:
      result = TrustRelation.Publication;
      break;
    default:
      result = TrustRelation.Unknown;
      break;
    }
    return result;
  }

  /// <summary>
  /// Throws ArgumentException when the entry has no manifest or the manifest has no publication
  /// identifier, so every created instance has a PID.
  /// </summary>
  public static TrustPidInfo Create(Manifest.IManifestEntry mentry) {
    TrustPidInfo result;
    var manifest = mentry.Manifest;
    if (manifest != null) {
      if (manifest.PublicationIdentifier == null)
        throw new ArgumentException("E4518-15: publication identifier missing.");
      var source = mentry.Source as PublicationCacheManifestSource;
      var pentry = source?.GetPublicationEntry(mentry.Path);
      result = new Trust.TrustPidInfo(mentry, pentry);
    } else
      throw new ArgumentException("E4516-10: manifest required.");
    return result;
  }
}
