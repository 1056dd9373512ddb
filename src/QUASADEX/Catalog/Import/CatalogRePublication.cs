/*
 * Wraps an existing import publication and forwards almost every member to it, so subclasses can
 * override selected members to present a derived view while the wrapped item stays reachable
 * through both Original properties. Kind and HasAttachments return null and false instead of
 * forwarding, and ContentLocator is stored locally. GetEncodedPublication asks the wrapped
 * publication once and caches the result.
 */
using System;
using System.IO;
using System.Collections.Generic;

using QUASADEX.Commands.Catalog;
using QUASADEX.Interfaces;

namespace QUASADEX.Catalog.Import
{
    internal abstract class CatalogRePublication : ICatalogImportPublication, ICatalogImportDerivedPublication
    {
        public ICatalogImportPublication Original {
            get;
        }

        public virtual object Kind {
            get {
                return null;
            }
        }

        public virtual string Identifier {
            get {
                return Original.Identifier;
            }
        }

        public virtual string CatalogURI {
            get {
                return Original.CatalogURI;
            }
        }

        public    virtual string PublicationIdentifier {
            get {
                return Original.PublicationIdentifier;
            }
        }

        public string DocumentIdentifier {
            get {
                return Original.DocumentIdentifier;
            }
        }

        public virtual IQualifier Anchor {
            get {
                return Original.Anchor;
            }
        }

        public virtual Stream Content {
            get {
                return Original.Content;
            }
        }

        public virtual ContentType ContentType {
            get {
                return Original.ContentType;
            }
        }

        public virtual Commands.StreamLocator ContentLocator {
            get;
            set;
        }

        public virtual IEnumerable<Object> Items {
            get {
                return Original.Items;
            }
        }

        public virtual Commands.Publication.PublicationDescriptor Descriptor {
            get {
                return Original.Descriptor;
            }
        }

        public IAccessControlList AccessControl {
            get {
                return Original.AccessControl;
            }
        }

        /// <summary>
        /// The explicit interface implementation returns the same wrapped publication, so callers
        /// that hold only the derived-publication interface reach it too.
        /// </summary>
        ICatalogImportPublication ICatalogImportDerivedPublication.Original {
            get {
                return Original;
            }
        }

        public virtual bool HasAttachments {
            get {
                return false;
            }
        }

        public CatalogRePublication(ICatalogImportPublication original)
        {
            // A null argument is rejected here because every forwarding member dereferences
            // Original.
            Original = original ?? throw new ArgumentNullException();
        }

        public override string ToString()
        {
            // Example: a subclass named X whose hash code is 255 and which wraps P prints as
            // X(000000FF:P), with the hash as eight upper-case hex digits.
            return GetType().Name + "(" + GetHashCode().ToString("X8") + ":" + Original + ")";
        }

        public virtual IEnumerable<Object> GetRenderingParameters()
        {
            return Original.GetRenderingParameters();
        }

        public virtual ICatalogImportPublication GetEncodedPublication(Func<ICatalogImportPublication, ICatalogImportPublication> encoder)
        {
            // The encoder is used only on the first successful call; later calls return the cached
            // value even if they pass a different encoder. A null result is not cached, so the
            // wrapped publication is asked again next time.
            if (_encoded == null) _encoded = Original.GetEncodedPublication(encoder);

            return _encoded;
        }

        /// <summary>
        /// Filled lazily by GetEncodedPublication and visible to subclasses.
        /// </summary>
        protected ICatalogImportPublication _encoded;
    }
}
