using System;
using System.IO;

using Security.Interfaces.Authentication;

using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Security.Passwords;
using QUASADEX.Interfaces.Security;


namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Container that holds a qualified credential with
    /// or without a recorded password component
    /// to strategies given to said components
    ///
    /// There are an number of derived types, most importantly,
    /// the audited credential (<see cref="ICredentialCertificate"/>)
    /// because its intended use is for contingent roles
    ///
    /// The interface itself represents anonymous credentials, viz
    /// nothing other than plain external documents, host names,
    /// account names, subnet addresses or port numbers
    /// Trust in these are based on reference-lit:
    /// essentially weak and in-exclusively reliable
    /// for client authentication on the platform
    /// because they offer no cryptographic strength other than
    /// being plainly mention in a source or contingent valid
    /// certificate
    /// </summary>
    public interface ICredentialObject : IHandleObject, IAuthenticationCredentialValidator
    {
        #region Members

        /// <summary>
        /// Public credentials are not bound to a private owner.
        /// </summary>
        bool IsPublic { get; }

        IQualifier CatalogAnchor { get; }

        /// <summary>
        /// Can be a <see cref="QUASADEX.Commands.Content.ContentFormat"/>
        /// where <ref cref="QUASADEX.ContentType.Login"/> is common
        /// or <see cref="QUASADEX.ContentType.Text"/>
        /// </summary>
        object ContentType { get; }

        /// <summary>
        /// Stream whose format is determined by the content type
        /// most typically <see cref="QUASADEX.ContentType.Login"/>
        /// This member can only be applied to loaded certificates
        /// </summary>
        Stream Content { get; }

        object Realm { get; }

        object Service { get; }

        string UserName { get; }

        Type SourceType { get; }

        /// <summary>
        /// Must be called before Content can be read.
        /// </summary>
        void Load(Stream content);

        object Read(object key);

        /// <summary>
        /// Produces a credential that can be exported for the given owner.
        /// </summary>
        ICredentialObject MakeExportable(IExecutionContext ec, IPrincipalHandle owner, object parameters);


        #endregion
    }
}
