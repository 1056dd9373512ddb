/*
 * Defines the shared shape of a stored credential: a handle on an execution target that also acts
 * as an authentication validator through AcceptCredential. Subclasses must provide the catalog
 * anchor, the content stream and the acceptance test. They must also override Load or SetPlainText
 * wherever CredentialFactory calls them, or those calls end in NotSupportedException.
 */
using System;
using System.IO;
using QUASADEX.Attributes;
using QUASADEX.Commands.Catalog;
using QUASADEX.ContentTypes.Security;
using QUASADEX.Exceptions;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Security;
using QUASADEX.StereoTypes;
using Security.Interfaces.Authentication;


namespace QUASADEX.Security.Credentials
{
	/// <summary>
	/// Base for stored credentials. Optional capabilities default to null or throw
	/// NotSupportedException until a subclass overrides them.
	/// </summary>
	[HtmlConverter("IdentityToHtmlConverter")]
	public abstract class CredentialObject : Handle, ICredentialObject, IAuthenticationCredentialValidator
	// ==========================================================
	{
		public virtual object ContentType => new CredentialPublicationContentType();

		public virtual Type SourceType => null;

		public virtual bool IsPublic => false;

		public virtual object Realm => null;

		public virtual object Service => null;

		public virtual string UserName => null;

		public abstract IQualifier CatalogAnchor { get; }

		public abstract Stream Content { get; }

		public CredentialObject(IExecutionTarget target)
			: base(target)
		{
		}

		public override StereoType GetKind() => new CredentialStereoType();

		public virtual void Load(Stream s) { throw new NotSupportedException(); }

		public virtual void Save(Stream s) { throw new NotSupportedException(); }

		public virtual void SetPlainText(string username, string password) { throw new NotSupportedException(); }

		/// <summary>
		/// Answers null for any key until a subclass overrides it.
		/// </summary>
		public virtual object Read(object key) => null;

		/// <summary>
		/// The message embeds this object's ToString result, which identifies the credential that
		/// refused export.
		/// </summary>
		public virtual ICredentialObject MakeExportable(IExecutionContext eC, IPrincipalHandle owner, object parameters) { throw new NotSupportedException("E2243-01: credential [" + this + "] is not exportable."); }

		/// <summary>
		/// The single check that lets this type serve as an IAuthenticationCredentialValidator;
		/// every concrete subclass must supply it.
		/// </summary>
		public abstract bool AcceptCredential(object credential);
	}
}
