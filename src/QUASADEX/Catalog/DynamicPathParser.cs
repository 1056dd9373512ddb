/*
 * Turns a slash-style dynamic path into a result object by running its segments through a small
 * state machine of contexts. ParseDynamicPath splits the path with PathBuilder.Parse, starts at an
 * InitialContext and hands each segment to the current context's Accept, which returns the context
 * that takes the next segment. The first meaningful segment picks the kind: publication, content
 * (plain or encoded) or, for anything else, a keyword list. The final context is returned, and
 * callers check IsValid before Locator, because the base Locator throws.
 */
using System.Collections.Generic;
using System.Linq;
using QUASADEX.Catalog.Abstract;
using QUASADEX.Commands.Catalog;
using Common;

namespace QUASADEX.Catalog
{
    public class DynamicPathParser
    {
        public IDynamicPathResult ParseDynamicPath(IDynamicPathContext context, string path)
        {
            Context result;

            var pe = PathBuilder.Parse(path);

            result = new InitialContext(context);

            // An empty path leaves the InitialContext as the result, which reports IsValid false.
            result = ParseRecurse(result, pe);

            return result;
        }

        /// <summary>
        /// This loops rather than recursing: each pass feeds the first remaining segment to the
        /// current context and keeps the context it returns. ToList turns the remainder into a
        /// plain list each pass, so Any and First never run over a growing chain of Skip calls.
        /// Exceptions from Accept propagate out of ParseDynamicPath.
        /// </summary>
        private Context ParseRecurse(Context result, IEnumerable<string> pe)
        { 
            while (pe.Any()) {
                var head = pe.First();
                result = result.Accept(head);
                pe = pe.Skip(1).ToList();
            }
            return result;
        }

        /// <summary>
        /// Shared base for all parse states, holding the caller's context that PublicationContext
        /// reads for the default source. KeywordContext overrides neither IsValid nor Locator, so
        /// it always reports invalid and exposes its data only through Keywords.
        /// </summary>
        private abstract class Context : IDynamicPathResult
        {
            public readonly IDynamicPathContext Parent;

            public abstract Context Accept(string head);

            public virtual bool IsValid
            {
                get
                {
                    return false;
                }
            }

            public virtual ContentReference Locator
            {
                get { throw new System.InvalidOperationException(); }
            }

            public Context(IDynamicPathContext parent)
	        {
                Parent = parent;
	        }
        }

        private class InitialContext : Context
        {
            public InitialContext(IDynamicPathContext parent)
                : base(parent)
            {
            }

            public override Context Accept(string head)
            {
                switch (head)
                {
                    // A leading "dynamic" segment is consumed without changing state, so
                    // "dynamic/publication/..." parses like "publication/...".
                    case "dynamic": return this;

                    case "publication": return new PublicationContext(Parent); 

                    case "content": return new ContentContext(Parent, false);

                    // Only this variant base32-decodes the segments after the base URI.
                    case "content-2743": return new ContentContext(Parent, true);

                    // Any other first segment becomes the first keyword, e.g. "alpha/beta" gives a
                    // KeywordContext holding ["alpha", "beta"].
                    default: return new KeywordContext(Parent, head);
                }
            }
        }

        /// <summary>
        /// Example: segments "base64", "X", "D" set the 64 format, decode "X" with it and move to
        /// statedocid, then store "D" and reach statevalid. A fourth segment throws. A format
        /// marker must come before the identifier, because the identifier is decoded as soon as it
        /// arrives.
        /// </summary>
        private class PublicationContext : Context
        {
            private string _cataloguri;
            private string _pubid;
            private IQualifier _pubqualifier;
            private string _docid;
            protected AttachmentLocator Container { get; private set; }

            public PublicationContext(IDynamicPathContext parent)
                : base(parent)
            {
            }

            int _s = 0;
            /// <summary>
            /// Format passed to DecodePublicationLocator; it stays at the 32 format unless "base64"
            /// precedes the identifier.
            /// </summary>
            private int _format = decode32;
            private const int decode32 = 32;
            private const int decode64 = 64;
            private const int stateinitial = 0;
            private const int statedocid = 1;
            private const int statevalid = 2;

            public override bool IsValid
            {
                get
                {
                    return statevalid == _s;
                }
            }

            public override ContentReference Locator
            {
                get { return BuildContentReference(); }
            }

            public override Context Accept(string head)
            {
                switch (_s)
                {
                    case stateinitial:
                        switch (head)
                        {
                            // Format markers leave the state unchanged, so several may appear and
                            // the last one before the identifier wins.
                            case "base64":

                                _format = decode64;
                                break;

                            case "base32":

                                _format = decode32;
                                break;

                            default:

                                DecodePublicationIdentifier(head);
                                _s = statedocid;
                                break;
                        }
                        break;

                    case statedocid:

                        _docid = head;
                        _s = statevalid;
                        break;

                    case statevalid:

                        // Exactly two segments after any format markers are allowed; a third is
                        // rejected here.
                        throw new System.IO.FileNotFoundException("E2105-25: dynamic publication reference is malformed, too many parts.");

                    default:

                        throw new System.InvalidOperationException();
                }

                return this;
            }

            /// <summary>
            /// _pubqualifier is set only for the "default" identifier. Otherwise a keyword
            /// qualifier is built from the decoded publication id.
            /// </summary>
            protected IQualifier PublicationQualifier
            { 
                get
                {
                    return _pubqualifier ?? new KeywordQualifier(_pubid);
                }
            }

            private void DecodePublicationIdentifier(string segment)
            {
                if ("default" == segment)
                {
                    // Assigning Container here makes BuildContentReference reuse the parent's
                    // source instead of building a new locator.
                    if (null == (Container = Parent.Source))
                        throw new System.InvalidOperationException("E2170-10: default publication is not available.");

                    _pubqualifier = Container.Qualifier;
                }
                else
                {
                    QUASADEX.Converter.CommonConverters.DynamicUriConverter.DecodePublicationLocator(segment, out _cataloguri, out _pubid, _format);
                }
            }

            /// <summary>
            /// The container is built on first use and kept, so repeated Locator reads share one
            /// container. Network storage is attached only when a catalog URI was decoded.
            /// </summary>
            private ContentReference BuildContentReference()
            {
                if (null == Container)
                {
                    Container = new AttachmentLocator();

                    Container.Qualifier = PublicationQualifier;

                    if (_cataloguri != null)
                        Container.Storage = new QUASADEX.Commands.Storage.Locators.NetworkStorageLocator(_cataloguri);
                }

                var reference = new AttachmentContentReference()
                {
                    Container = Container
                };

                if (_docid != null)
                    reference.Qualifier = new KeywordQualifier(_docid);

                return reference;
            }

        }

        /// <summary>
        /// The first segment is always base32-decoded into the base URI, even for plain "content".
        /// Later segments are decoded only when IsEncoded is set. System.Uri throws
        /// UriFormatException if the decoded text is not a valid absolute URI.
        /// </summary>
        private class ContentContext : Context
        {
            public bool IsEncoded { get; private set; }

            private System.Uri _baseuri;

            private readonly List<string> _segments = new List<string>();

            public ContentContext(IDynamicPathContext parent, bool isencoded)
                : base(parent)
            {
                IsEncoded = isencoded;
            }

            public override Context Accept(string head)
            {
                if (null == _baseuri)
                    _baseuri = new System.Uri(Decode(head));
                else if (IsEncoded)
                    _segments.Add(Decode(head));
                else
                    _segments.Add(head);
                return this;
            }

            public override bool IsValid
            {
                get
                {
                    // Valid once a base URI has been accepted; further segments are optional.
                    return null != _baseuri;
                }
            }

            public override ContentReference Locator
            {
                get { 
                    return new NamespaceContentReference()
                    {
                        BaseURI = _baseuri.ToString(),
                        
                        RelativePath = _segments.ToPath()
                    };
                }
            }

            /// <summary>
            /// The base32 text becomes bytes, and those bytes are read as UTF-8.
            /// </summary>
            private string Decode(string head)
            {
                return System.Text.Encoding.UTF8.GetString(Common.Base32Encoding.GetBytes(head));
            }
        }

        private class KeywordContext : Context, IDynamicPathKeywordResult
        {
            public IEnumerable<string> Keywords { get { return _segments; } }

            private readonly List<string> _segments = new List<string>();

            public KeywordContext(IDynamicPathContext parent, string head)
                : base(parent)
            {
                _segments.Add(head);
            }

            public override Context Accept(string head)
            {
                _segments.Add(head);
                return this;
            }
        }
    }
}
