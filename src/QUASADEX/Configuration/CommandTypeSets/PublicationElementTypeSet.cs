/*
 * Supplies publication element, identifier, content and presence types as a composite type set
 * that has no nested sets. Every type this class contributes comes from one static array, which
 * GetAdditionalTypes exposes. GetTypes passes the whole object to
 * CompositeTypeSetHelper.GetAllTypes to build the combined result. Because GetTypeSets is empty,
 * the array is all this class adds of its own.
 */
using System;
using System.Collections.Generic;

using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using QUASADEX.ContentTypes;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.ContentTypes.Text;
using QUASADEX.Commands.Deployment;
using QUASADEX.ContentTypes.Security;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Commands.Publication.Abstract;
using QUASADEX.Commands.Publication.Presence;
using QUASADEX.Commands.Mail.Elements;

namespace QUASADEX.Configuration.CommandTypeSets
{
	[GeneratorIgnoreAttribute]
	public class PublicationElementTypeSet: ICompositeTypeSet	{
		/// <summary>
		/// Goes through the shared helper instead of returning _types directly, so this set is
		/// assembled by the same call that SetupCommandTypeSet uses.
		/// </summary>
		public IEnumerable<Type> GetTypes()
		{ return CompositeTypeSetHelper.GetAllTypes(this); }
		
		public IEnumerable<Type> GetAdditionalTypes()
		{ return _types; }
		
		public IEnumerable<ITypeSet> GetTypeSets()
		{
			// yield break makes this an empty sequence rather than null, so a caller can enumerate
			// it without a null check and simply gets no nested sets.
			yield break;
		}
		
		/// <summary>
		/// One static array shared by every instance and handed out unchanged by
		/// GetAdditionalTypes, so each call sees the same entries in the order written here.
		/// Entries such as QUASADEX.Commands.Trust.KeyTrustElement and
		/// QUASADEX.Commands.Session.SessionIdentifierTemplate carry their full namespace path
		/// because those namespaces are not imported by the using directives above.
		/// </summary>
		private static readonly Type[] _types = 
		{
			typeof(ObjectState),
			typeof(IPublicationElement),
			typeof(IQualifier),
			typeof(BinaryIdentifier),
			typeof(SessionIdentifier),
			typeof(VariableIdentifier),
			typeof(StereoType),
			typeof(ContentType),
			typeof(SignatureContentType),
			typeof(CommandSignatureContentType),
			typeof(PackageElement),
			typeof(PresenceElement),
			typeof(PublicationElement),
			typeof(PublicationIdentityRole),
			typeof(PublicationIdentityElement),
			typeof(InterchangeElement),
			typeof(LanguageSupportElement),
			typeof(PackageIdentifierElement),
			typeof(PublicationContentElement),
			typeof(NamespaceContentElement),
			typeof(ApplicationContentElement),
			typeof(DescriptionElement),
			typeof(TitleElement),
			typeof(PackageIdentifierElement),
			typeof(PublicationSignatureElement),
			typeof(QualifiedNameElement),
			typeof(PublicationKeyElement),
			typeof(PublicationCommentElement),
			typeof(ExpirationElement),
			typeof(StereoTypeElement),
			typeof(MailMessageIdentifier),
			typeof(MailMessageReferenceElement),
			typeof(PublicationCatalogElement),
			typeof(QUASADEX.Commands.Trust.KeyTrustElement),
			typeof(QUASADEX.Commands.Trust.NameTrustElement),
			typeof(CredentialValidatorElement),
			typeof(QUASADEX.Commands.Session.SessionIdentifierTemplate),
			typeof(PublicationReferenceElement),
			typeof(PublicationAttributeElement),
			typeof(CredentialContentElement),
			typeof(PublicationTextElement),
			typeof(PublicationTimestampElement),
			typeof(NetworkPresenceElement),
			typeof(GeographicalPresenceElement),
			typeof(PostalPresenceElement),
			typeof(TelefonePresenceElement),
			typeof(PublicationStateElement),
			typeof(LogicalContentKeyElement),
			typeof(QUASADEX.Commands.ContentSpecifier),
			typeof(BinaryContentSpecifier),
			typeof(TextContentSpecifier),
			typeof(KeywordQualifier),
			typeof(KeywordCollection),
			typeof(PlainTextContentType),
			typeof(HtmlContentType),
			
			typeof(PublicationKind),
			typeof(KeywordIndexKind),
			typeof(SomePublicationKind),

			typeof(QUASADEX.Commands.Publication.PublicationDescriptor),
		};		
	}
}
