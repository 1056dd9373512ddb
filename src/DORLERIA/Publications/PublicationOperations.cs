/*
 * Static helpers that derive SHA-256 anchor keys and URNs from user names, repository locators and
 * participant lists. They also convert search records and manifest headers into PublicationResult
 * objects, and work out what earlier results remain after a new publication. Because everything is
 * hashed, the same inputs always give the same key. Collection and publication identifiers built
 * from a new GUID differ on every call. All GetSuperseeded overloads end in the one that compares
 * results with MatchHeader and MatchBinding.
 */
using DORLERIA.Converters;
using DORLERIA.Manifest;
using DORLERIA.Publications.Data;
using DORLERIA.Replication;
using DORLERIA.Repositories.Data;
using Common;
using Security.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DORLERIA.Publications
{
    public static class PublicationOperations
    {
        /// <summary>
        /// Wraps current in a one-element array so that the comparison lives in a single overload.
        /// </summary>
        public static IEnumerable<PublicationResult> GetSuperseeded(
            IEnumerable<PublicationResult> previous, PublicationResult current)
        {
            return GetSuperseeded(previous, new[] { current });
        }

        /// <summary>
        /// Walks previous lazily. An entry with no matching header is yielded unchanged. A matched
        /// entry yields a new result that keeps only the bindings the match does not redeclare, and
        /// nothing if every binding is covered. For example, if the old bindings are repositories A
        /// and B and the new result rebinds A, only B is yielded.
        /// </summary>
        public static IEnumerable<PublicationResult> GetSuperseeded(
            IEnumerable<PublicationResult> previous, IEnumerable<PublicationResult> published)
        {
            foreach (var header in previous)
            {
                // Only the first match is used; bindings on later published results with the same
                // header are not considered.
                var result = published.Where(e => MatchHeader(header, e)).FirstOrDefault();
                if (result != null)
                {
                    // remove declared bindings
                    var r = new PublicationResult()
                    {
                        ContentKey = header.ContentKey,
                        ContentType = header.ContentType,
                        Index = header.Index,
                    };
                    // A binding is kept unless the match has one with the same anchor key and
                    // repository URI. A null Bindings list on either side throws.
                    foreach (var b in header.Bindings)
                    {
                        if (result.Bindings.Any(e => MatchBinding(e, b)) == false)
                        {
                            // The list is created lazily, so it stays null when every binding is
                            // superseded, and the check below then drops the entry.
                            r.Bindings = r.Bindings ?? new List<PublicationBinding>();
                            r.Bindings.Add(b);
                        }
                    }
                    if (r.Bindings != null)
                        yield return r;
                }
                else yield return header;
            }
        }

        /// <summary>
        /// Search records become results with one Found binding each before the comparison.
        /// </summary>
        public static IEnumerable<PublicationResult> GetSuperseeded(
            PublicationSearchResult psr, PublicationResult result)
        {
            return GetSuperseeded(ConvertSearchResult(psr), result);
        }

        /// <summary>
        /// Yields up to three SHA-256 anchors in a fixed order: the location URI itself, one from
        /// the base32 storage key, and one from the host name. The last two appear only when a
        /// storage key is given and a host name is found.
        /// </summary>
        public static IEnumerable<byte[]> GetRepositoryAnchors(
            IRepositoryLocator locator, byte[] storagekey = null)
        {
            var uri = locator.Location;
            // The range-and-switch only fixes the yield order; each case runs once.
            foreach (var i in Enumerable.Range(1, 3))
            {
                switch (i)
                {
                    case 1:
                        yield return uri.ToSHA256();
                        break;
                    case 2:
                        if (storagekey != null)
                        {
                            yield return $"quasadex:repository:Storage:{storagekey.ToBase32()}".ToSHA256();
                        }
                        break;
                    case 3:
                        var hostname = UriDiscriminator.GetHostName(uri);
                        if (hostname != null)
                        {
                            yield return $"quasadex:repository:Host:{hostname}".ToSHA256();
                        }
                        break;
                }
            }
        }

        public static IEnumerable<string> GetUserManifestKeywords(ISecurityContext security)
        {
            yield return security.UserName;
        }

        /// <summary>
        /// Joins the non-null parts with colons, so a null discriminator is dropped rather than
        /// leaving an empty segment. For example "alice" with defaults gives
        /// "quasadex:certificate:alice".
        /// </summary>
        public static string GetUserAnchorURI(
           string username, string anchorkind = null, string discriminator = null)
        {
            // A null kind becomes certificate. GetChannelURI passes notification as its own
            // default.
            anchorkind = anchorkind ?? "certificate";
            return new[] { "quasadex", anchorkind, username, discriminator }.OfType<string>().ToSeparatorList(":");
        }

        /// <summary>
        /// The key is the SHA-256 of the anchor URI, so the same arguments always give the same
        /// key.
        /// </summary>
        public static byte[] GetUserAnchorKey(
           string username, string anchorkind = null, string discriminator = null)
        {
            return GetUserAnchorURI(username, anchorkind, discriminator).ToSHA256();
        }

        /// <summary>
        /// A null search result or a null Publications array gives an empty list rather than null.
        /// </summary>
        public static IEnumerable<PublicationResult> ConvertSearchResult(PublicationSearchResult sresult)
        {
            return sresult?.Publications?
                .Select(p => ConvertPublicationRecordToResult(sresult, p)).ToList() ??
                new List<PublicationResult>(0);
        }

        private static PublicationResult ConvertPublicationRecordToResult(PublicationSearchResult sresult, PublicationRecord p)
        {
            var r = new PublicationResult
            {
                ContentKey = p.ContentKey,
                ContentType = p.ContentType,
                Index = p.ContentIndex,
                Bindings = new[]
                {
                    new PublicationBinding { AnchorKey = p.AnchorKey, RepositoryURI = p.RepositoryLocation, Disposition = PublicationBindingDisposition.Found, },
                }.ToList(),
                Signatures = p.Signatures,
            };
            return r;
        }

        /// <summary>
        /// Draws 16 bytes from a cryptographic random generator and base32-encodes them.
        /// </summary>
        public static string CreateRandomFileName()
        {
            byte[] b = new byte[16];
            System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(b);
            var s = b.ToBase32();
            return s;
        }

        /// <summary>
        /// Unlike a search record, this binding is marked Published and points at the given
        /// repository. Type, index and anchor come from header.Record, which must not be null.
        /// </summary>
        public static PublicationResult ConvertPublicationHeaderToResult(PublicationManifestHeader header, IRepositoryLocator repository)
        {
            var r = new PublicationResult
            {
                ContentKey = header.ContentKey,
                ContentType = header.Record.ContentType,
                Index = header.Record.ContentIndex,
            };
            r.Bindings = new List<PublicationBinding>();
            r.Bindings.Add(new PublicationBinding
            {
                AnchorKey = header.Record.AnchorKey,
                Disposition = PublicationBindingDisposition.Published,
                RepositoryURI = repository.Location
            });
            return r;
        }
       
        /// <summary>
        /// Requires a scheme (a letter, then letters, digits, "+", "." or "-"), then a colon and at
        /// least one non-whitespace character, e.g. "quasadex:tag:x". A null argument throws.
        /// </summary>
        public static bool IsValidPublicationIdentifier(string argument)
        {
            return Regex.IsMatch(argument, "^(?:[a-zA-Z][a-zA-Z0-9+.-]*:[^\\s]+)$");
        }

        /// <summary>
        /// False for a null manifest, a null Repositories list or an empty one.
        /// </summary>
        public static bool IsPublished(this IPublicationManifest manifest)
        {
            return manifest?.Repositories?.Any() == true;
        }

        /// <summary>
        /// Names are de-duplicated and sorted with the invariant culture, so any order of the same
        /// set gives the same URI. For example, discriminator "d" with names b, a, b hashes
        /// "d:a:b".
        /// </summary>
        public static string BuildConversationURI(string discriminator, IEnumerable<string> upnlist)
        {
            var s = upnlist.Distinct().OrderBy(e => e, StringComparer.InvariantCulture).ToSeparatorList(":");
            var d = new[] { discriminator, s }.ToSeparatorList(":").ToSHA256().ToBase32();
            var urn = $"quasadex:conversation:{d}";
            return urn;
        }

        /// <summary>
        /// The path is the kind's default container plus a hash of the collection URI, so equal
        /// URIs always map to the same path. Unspecified falls back to Conversation.
        /// </summary>
        public static string BuildConversationMountPath(string colluri, ManifestKind kind = ManifestKind.Unspecified)
        {
            kind = kind == ManifestKind.Unspecified ? ManifestKind.Conversation : kind;
            colluri = colluri?? throw new ArgumentNullException(nameof(colluri));
            // For example, kind Shared combines "/Shared" with this hash string.
            var dis = colluri.ToSHA256().To20String();
            // container path is default path for repsective kind
            var rooturi = kind.GetDefaultContainerPath();
            var scopeuri = PathBuilder.Combine(new[] { rooturi, dis });
            return scopeuri;
        }

        public static string CreateCollectionURI()
        {
            // creates a guid collection identifier 
            return $"quasadex:collection:{Guid.NewGuid().ToString("D")}";
        }

        /// <summary>
        /// Only Conversation derives a repeatable URI from the participants. Every other kind
        /// ignores upnlist and gets a fresh GUID collection URI.
        /// </summary>
        public static string CreateCollectionURI(ManifestKind kind, string[] upnlist, string discriminator = null)
        {
            switch (kind)
            {
                case ManifestKind.Conversation: return BuildConversationURI(discriminator, upnlist);
                default: return CreateCollectionURI();
            }
        }

        /// <summary>
        /// The queue identifier acts as the discriminator, so each queue of a user gets its own
        /// URI. Security must not be null.
        /// </summary>
        public static string GetChannelURI(this ChannelParameters cp)
        {
            const string kind = "notification";
            return GetUserAnchorURI(cp.Security.UserName, cp.AnchorKind ?? kind, cp.QueueIdentifier);
        }

        public static string CreatePublicationIdentifier(ManifestKind kind)
        {
            // Unknown becomes Tag; the kind name is lowercased, e.g. "quasadex:tag:<guid>".
            kind = kind == ManifestKind.Unspecified ? ManifestKind.Tag : kind;
            return $"quasadex:{kind.ToString().ToLower()}:{Guid.NewGuid().ToString("D")}";
        }

        /// <summary>
        /// Repository and UserMessage get their own content types; every other kind shares the
        /// publication content type.
        /// </summary>
        public static string GetManifestRepositoryContentType(this ManifestKind kind)
        {
            switch (kind)
            {
                case ManifestKind.Repository:
                    return ReplicationIdentifiers.RepositoryManifestContentType;
                case ManifestKind.UserMessage:
                    return ReplicationIdentifiers.UserMessageContentType;
                default:
                    return ReplicationIdentifiers.PublicationContentType;
            }
        }

        /// <summary>
        /// Returns null for a null manifest. Template supplies the kind, References stays unset,
        /// and Actor is null when no context is given.
        /// </summary>
        public static PublicationReportParameters GetReportParameters(this IPublicationManifest manifest, ISecurityContext actor = null)
        {
            return manifest is null ? null : new PublicationReportParameters
            {
                Actor = actor?.UserName,
                Author = manifest.Author,
                PublicationResults = manifest.Publications?.ToList(),
                Timestamp = manifest.PublicationDate,
                ManifestKind = manifest.Template,
                DisplayName = manifest.DisplayName,
                Description = manifest.Description,
            };
        }

        /// <summary>
        /// Bindings match when ByteArrayComparer.CompareS finds the anchor keys equal and the
        /// repository URIs are equal as ordinal strings.
        /// </summary>
        private static bool MatchBinding(PublicationBinding q, PublicationBinding p)
        {
            return ByteArrayComparer.CompareS(q.AnchorKey, p.AnchorKey) == 0 &&
                q.RepositoryURI == p.RepositoryURI;
        }

        /// <summary>
        /// Matching ignores signatures and bindings.
        /// </summary>
        private static bool MatchHeader(PublicationResult q, PublicationResult p)
        {
            return ByteArrayComparer.CompareS(q.ContentKey, p.ContentKey) == 0 &&
                q.ContentType == p.ContentType && q.Index == p.Index;
        }
    }
}
