using QUASADEX.Extensions;
using QUASADEX.Serialization;
using QUASADEX.Diagnostics;
using Common;
using Cube;
using System;
using System.IO;
using System.Linq;
using QUASADEX.Commands.Publication;
using QUASADEX.ContentTypes.Applications;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Commands.Network;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Interfaces;

namespace QUASADEX.Catalog.Import
{
    using static LogMessageExtensions;

    /// <summary>
    /// Base for publications being imported: holds the access control list and supplies defaults
    /// with no attachments, no catalog URI and no rendering parameters.
    /// </summary>
    internal abstract class CatalogImportPublicationBase : ICatalogImportPublication
    {

        #region - - - - - - - Declarations - - - - - - -

        private IAccessControlList _acl;

        #endregion
        #region - - - - - - - NetPublicationBase - - - - - - -

        public virtual string CatalogURI => null;

        /// <summary>
        /// The publication kind, an instance of a type derived from Selector. This identifies the class of objects.
        /// </summary>
        public abstract object Kind { get; }

        /// <summary>
        /// The fully specified publication identification.
        /// </summary>
        public abstract string Identifier { get; }

        /// <summary>
        /// The parent publication identifier.
        /// </summary>
        public abstract string PublicationIdentifier { get; }

        /// <summary>
        /// The unique document identifier.
        /// </summary>
        public abstract string DocumentIdentifier { get; }

        /// <summary>
        /// The base anchor expressed as a publication descriptor header element.
        /// </summary>
        public abstract IQualifier Anchor { get; }

        /// <summary>
        /// The publication content stream. Content that is set to null is not written as a content stream.
        /// Null content streams typically represent publication descriptors that are encoded as binary content
        /// instances.
        /// </summary>
        public abstract System.IO.Stream Content { get; }


        public abstract ContentType ContentType { get; }

        /// <summary>
        /// The publication base descriptor header.
        /// </summary>
        public abstract System.Collections.Generic.IEnumerable<object> Items { get; }
        /// <summary>
        /// The full publication descriptor expressed as a sequence of header items.
        /// </summary>
        public abstract PublicationDescriptor Descriptor { get; }

        public abstract ICatalogImportPublication GetBasePublication();
        public abstract ICatalogImportPublication GetEncodedPublication(Func<ICatalogImportPublication, ICatalogImportPublication> encoder);

        public virtual StreamLocator ContentLocator { get; set; }
        /// <summary>
        /// This stays null until SetAccessControl is called. AttachmentUpdater then falls back to
        /// the context default.
        /// </summary>
        public IAccessControlList AccessControl => _acl;
        public virtual bool HasAttachments => false;

        public virtual System.Collections.Generic.IEnumerable<object> GetRenderingParameters()
        {
            // A new empty array is returned on each call.
            return new object[0];
        }

        /// <summary>
        /// Assigns the access control list to the publication.
        /// </summary>
        /// <param name="acl">The access control list or null to remove the access control list.</param>
        public void SetAccessControl(IAccessControlList acl)
        {
            _acl = acl;
        }

        #endregion
    }
}
