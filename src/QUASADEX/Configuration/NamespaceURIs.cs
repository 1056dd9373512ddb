namespace QUASADEX.Configuration
{
		/// <summary>
		/// A single structure that holds common namespaces
		/// </summary>
    public static class NamespaceURIs
    {
				/// <summary>
				/// XML Namespace of XHTML
				/// </summary>
				public const string XHTML = "http://www.w3.org/1999/xhtml";

				/// <summary>
				/// XML Namespace of SVG
				/// </summary>
				public const string SVG = "http://www.w3.org/2000/svg";

				/// <summary>
				/// XML document intermediate format
				/// </summary>
				public const string IntermediateDocumentationFormat = "quasadex:documentation-1591";

				/// <summary>
				/// Workspace pattern generator
				/// </summary>
				public const string WorkspaceTemplateFormat = "quasadex:schema:1866:ui-commanding";

				/// <summary>
				/// Documentation tag reference
				/// </summary>
				public const string CatalogUriMetaTag = "quasadex:publication:catalog:uri";

				/// <summary>
				/// Documentation tag reference
				/// </summary>
				public const string PublicationIdentifierMetaTag = "quasadex:publication:identifier";

				/// <summary>
				/// Documentation tag reference
				/// </summary>
				public const string DocumentIdentifierMetaTag = "quasadex:relative:docid";

				/// <summary>
				/// Documentation tag reference
				/// </summary>
				public const string PackageReferenceMetaTag = "quasadex:package:reference";

				/// <summary>
				/// Documentation tag reference
				/// </summary>
				public const string ProductNameMetaTag = "quasadex:document:product-name";

				/// <summary>
				/// Documentation tag reference
				/// </summary>
				public const string StorageReferenceMetaTag = "quasadex:storage:reference";

				/// <summary>
				/// Sessions and Workspace Patterns
				/// </summary>
				public const string CommandTemplatesNamespaceURI = "quasadex:schema:2001:CommandTemplates";
				
				/// <summary>
				/// Published manifest of a domain.
				/// </summary>
				public const string DomainManifestPublicationNamespace =
            "quasadex:manifest:domain";

				/// <summary>
				/// Published manifest of a trust list.
				/// </summary>
				public const string DomainTrustListPublicationNamespace =
            "quasadex:manifest:trust-list";

				/// <summary>
				/// Branch attribute for external manifest.
				/// </summary>
				public const string PairingManifestAttribute = "quasadex:pairing";

				/// <summary>
				/// Xri-19 2310, XNRT
				/// </summary>
				public const string U2161NodeRoutingReportIdentifier =
            "quasadex:2151:routing-identification-data";

				/// <summary>
				/// Xri-06 2352
				/// </summary>
				public const string U1610LogMessageFormat =
            "quasadex:schema:log:Common.LogMessage:1610";

				/// <summary>
				/// Last known conversation state of a WebClient is saved
				/// to this namespace under.
				/// </summary>
				public const string U2340ConversationState =
            "quasadex:2340:conversation";

				/// <summary>
				/// Xri-12 2255 Address Book Queries
				/// </summary>
				public const string AddressBookPrefix = "quasadex:addressbook:";

				/// <summary>
				/// Xri-17 2347 Group Fingerprint Validation
				/// </summary>
				public const string U2347ValidatedPrefix = "quasadex:2347:validated:";

				/// <summary>
				/// URI to retrieve the XRI name manager object
				/// </summary>
				public const string NamespaceManagerURI = "quasadex:namespace";

				/// <summary>
				/// The search hop URI of the NEXT localhost node.
				/// </summary>
				public const string DefaultSURServiceURI = "quasadex:sur:default";

				/// <summary>
				/// Default cache URI of the storage controler.
				/// </summary>
				public const string DefaultCacheURI = "quasadex:cache:local";

				/// <summary>
				/// Mail Session Net Addresss Prefix
				/// </summary>
				public const string MailBoxURIPrefix = "quasadex:mail:MailBox:";

				/// <summary>
				/// ID Announcements
				/// </summary>
				public const string IdentityAnnouncementPrefix = "quasadex:announcement:";

				/// <summary>
				/// The address book state file name.
				/// </summary>
				public const string AddressBookEntryStateFileName = "state.xml";

				/// <summary>
				/// Key identifier prefix
				/// </summary>
				public const string KeyIdentifierPrefix = "quasadex:key-identifier:";

				/// <summary>
				/// R2905
				/// </summary>
				public const string NetworkConfigurationSchema = "quasadex:network-2409";

				/// <summary>
				/// R2926 Contingent Name Prefix
				/// </summary>
				public const string ContingentNamePrefix = "quasadex:manifest:contingent:";

				/// <summary>
				/// R2526 Conversion Rules
				/// </summary>
				public const string U2526NameBindingConfiguration =
            "quasadex:2526:network:binding:name";

				/// <summary>
				/// R2406 Subtitle Attribute Key
				/// </summary>
				public const string PublicationSubtitleAttributeKey = "quasadex:2406-02:subtitle";

				/// <summary>
				/// QUASADEX Conversation Address
				/// </summary>
				public const string ConversationURI = "quasadex:conversation";

				/// <summary>
				/// QUASADEX Conversation Chat Address
				/// </summary>
				public const string ConversationChatAttributeKey =
            "quasadex.chat.2566-03";
		}
}
