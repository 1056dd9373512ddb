using System;
using System.IO;
using Common;
using QUASADEX.Attributes;
using QUASADEX.ContentTypes;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes.Abstract;

namespace QUASADEX.StereoTypes {
	#region Signature
	/// <summary>
	/// Each signature status below is a separate type, so a check against one status never matches
	/// another.
	/// </summary>
	public class NoSignature : SignatureStatus { }

	public class UnvalidatedSignature : SignatureStatus { }

	public class ValidSignature : SignatureStatus { }

	public class InvalidSignature : SignatureStatus { }

	/// <summary>
	/// Abstract, so a summary status is only ever one of its derived types. A test against
	/// SignatureStatus also matches every summary status.
	/// </summary>
	public abstract class SignatureSummaryStatus : SignatureStatus { }

	/// <summary>
	/// Derives from SignatureSummaryStatus, so checks for either SignatureSummaryStatus or
	/// SignatureStatus match it.
	/// </summary>
	public class SignaturesPresent : SignatureSummaryStatus { }
	#endregion


  #region Security
	  #region Authentication

    #region Certificate
      #region Status

    /// <summary>
    /// Abstract grouping base. Revoked, compromised and disabled derive from it, so one type test
    /// covers all invalid states.
    /// </summary>
    public abstract class CertificateInvalidStatus : CertificateStatus { }

    /// <summary>
    /// Abstract grouping base with no derived type in this file. It cannot be created directly.
    /// </summary>
    public abstract class CertificateInactiveStatus : CertificateStatus { }

    /// <summary>
    /// Abstract grouping base for states that cannot be decided, such as storage or status
    /// unavailable, not found and not fresh. CertificateFresh derives straight from
    /// CertificateStatus and so does not match this base.
    /// </summary>
    public abstract class CertificateUndeterminedStatus : CertificateStatus { }

        #region Availability
          #region Class AvailabilityStatus
    /// <summary>
    /// Declares a CertificateStorageUnavailableStatus. The certificate storage is not available.
    /// </summary>
    public class CertificateStorageUnavailableStatus : CertificateUndeterminedStatus
          {        
          }      
    
    
    /// <summary>
    /// Declares a CertificateStatusUnavailable.
    /// </summary>
    public sealed class CertificateStatusUnavailable : CertificateUndeterminedStatus
          {
          }
      
    /// <summary>
		/// Declares a CertificateNotFound. This status indicates that the certificate 
		/// in question was not found.
		/// </summary>
    [SerializationSyntax(SyntaxIdentifier.CertificateNotFound)]
    public sealed class CertificateNotFound : CertificateUndeterminedStatus
          {
          }
          #endregion


        
          #region Class FreshnessStatus
    /// <summary>
    /// Declares a CertificateFresh.
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.CertificateFresh)]
    [SyntaxSpecification]
    public sealed class CertificateFresh : CertificateStatus  
          {
          }

    /// <summary>
    /// Declares a CertificateNotFresh.
    /// </summary>
    public sealed class CertificateNotFresh : CertificateUndeterminedStatus
          {        
          }
          #endregion
        #endregion


        #region Validity

          #region Class ValidityStatus
    /// <summary>
    /// Declares as a new type a CertificateRevoked invalid status. A revoked status indicates 
    /// that the certificate has been revoked.
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.CertificateRevoked)]
    [SyntaxSpecification]
    public sealed class CertificateRevoked : CertificateInvalidStatus
          {          
          }


    /// <summary>
    /// Declares as a new type a CertificateCompromised invalid status. A compromised
    /// status indicates that the certificate has been compromised.
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.CertificateCompromised)]
    [SyntaxSpecification]
    public sealed class CertificateCompromised : CertificateInvalidStatus
          {        
          }


    /// <summary>
    /// Declares as a new type a CertificateDisabled invalid status. A disabled
    /// status indicates that the certificate has been disabled.
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.CertificateDisabled)]
    [SyntaxSpecification]
    public class CertificateDisabled : CertificateInvalidStatus
          {
          }
          #endregion
        #endregion
      #endregion
    #endregion
	  #endregion
  #endregion


	#region Composition
		#region CredentialStereoType
  /// <summary>
  /// Declares a StereoType for a Credential for Composite use
  /// </summary>
  public class CredentialStereoType : ApplicationStereoType 
  {    
  }
		#endregion
	#endregion


	#region Storage
		#region AuthenticationCredentialSession
  /// <summary>
  /// Declares a StereoType for an AuthenticationCredentialSession
  /// </summary>
  public class AuthenticationCredentialSessionStereoType : ApplicationStereoType 
  {
  }
		#endregion
	#endregion


	#region Session
    /// <summary>
    /// Derives from no base class, so a session stereotype never matches a check against
    /// StereoType.
    /// </summary>
    public abstract class SessionStereoType { }

    /// <summary>
    /// Not sealed, so more specific shell session kinds can derive from it.
    /// </summary>
    public class ShellSessionStereoType : SessionStereoType {}

    public class NetworkSessionStereoType : SessionStereoType {}
	#endregion


	#region Stream
	/// <summary>
	/// Concrete and separate from StreamOpenMode. A stream stereotype and a stream open mode never
	/// match each other's type tests.
	/// </summary>
	public class StreamStereoType : StereoType { }

	/// <summary>
	/// Abstract, so an open mode is always read or one of the modify modes.
	/// </summary>
	public abstract class StreamOpenMode : StereoType { }

	public sealed class StreamOpenReadMode : StreamOpenMode { }

	/// <summary>
	/// Write, replace and append all derive from this base, so one test against it separates every
	/// mode that changes the stream from the read mode.
	/// </summary>
	public abstract class StreamOpenModifyMode : StreamOpenMode { }

	public sealed class StreamOpenWriteMode : StreamOpenModifyMode { }

	public sealed class StreamOpenReplaceMode : StreamOpenModifyMode { }

	public sealed class StreamOpenAppendMode : StreamOpenModifyMode { }
	#endregion


	#region Unknown
	/// <summary>
	/// Sealed, and the only type in this file that carries state.
	/// </summary>
	public sealed class UnknownStereoType : StereoType
	{
		/// <summary>
		/// Never set within this type, so it may be null.
		/// </summary>
		public string TypeName { get; set; }
	}
	#endregion


	#region Unspecified
  /// <summary>
  /// The only stereotype in this group that carries a serialization identifier. Renaming the class
  /// keeps the identifier, but changing SyntaxIdentifier.UnspecifiedStereoType changes what is
  /// written.
  /// </summary>
  [SerializationSyntax( SyntaxIdentifier.UnspecifiedStereoType )]
  public sealed class UnspecifiedStereoType : StereoType
  {
  }
  #endregion


	#region UriScope
	/// <summary>
	/// Abstract, so a URI scope is always session, system, global or display. The four are siblings
	/// and never match each other.
	/// </summary>
	public abstract class UriScope : StereoType { }

	public class SessionUriScope : UriScope { }

	public class SystemUriScope : UriScope { }

	public class GlobalUriScope : UriScope { }

	public class DisplayUriScope : UriScope { }
	#endregion


	#region Kind
    /// <summary>
    /// Not related to IWorkspaceItemStereoType. Code that looks for workspace items by that
    /// interface does not find this type.
    /// </summary>
    public class WorkspaceObjectStereoType : ApplicationStereoType { }

			#region Collection
	  /// <summary>
	  /// Implements both the workspace-item and selectable interfaces, as do the other workspace
	  /// managers below.
	  /// </summary>
	  [SyntaxSpecification]
	  public class WorkspaceManagerStereoType : ManagerStereoType, IWorkspaceItemStereoType, ISelectableStereoType
				{
				}
			#endregion


		#region Object
	/// <summary>
	/// Base of directory, file and the namespace variants below. A test against it matches all of
	/// them, including UnknownNamespaceElementStereoType.
	/// </summary>
	[SyntaxSpecification]
	[SerializationSyntax( SyntaxIdentifier.NamespaceObjectStereoType )]
	public class NamespaceObjectStereoType : ApplicationStereoType, IWorkspaceItemStereoType, ISelectableStereoType
	{
	}
				#region Directory
	/// <summary>
	/// The only namespace object here that implements IAcceptFilesContainer. Files and the other
	/// namespace kinds do not.
	/// </summary>
	[SyntaxSpecification]
	public class DirectoryStereoType : NamespaceObjectStereoType, IAcceptFilesContainer
	{
	}
				#endregion


				#region File
	/// <summary>
	/// Carries no serialization identifier of its own, unlike its base.
	/// </summary>
	[SyntaxSpecification]
	public class FileStereoType : NamespaceObjectStereoType
	{
	}
				#endregion
		#endregion


	#region OpenNamespace
	/// <summary>
	/// Inherits the base's workspace-item and selectable interfaces without adding any.
	/// </summary>
	public class OtherNamespaceStereoType : NamespaceObjectStereoType
	{
	}
	#endregion


	#region ClosedNamespace
	/// <summary>
	/// Inherits the base's workspace-item and selectable interfaces without adding any.
	/// </summary>
	public class ClosedNamespaceStereoType : NamespaceObjectStereoType
	{
	}
	#endregion


	#region UnknownNamespaceElement
	/// <summary>
	/// Sealed, so no more specific unknown element can be declared.
	/// </summary>
	public sealed class UnknownNamespaceElementStereoType : NamespaceObjectStereoType
	{
	}
	#endregion


		#region Contact
	/// <summary>
	/// Unlike the workspace and conversation managers, it carries no SyntaxSpecification attribute.
	/// </summary>
	public class ContactManagerStereoType : ManagerStereoType, IWorkspaceItemStereoType, ISelectableStereoType
				{
				}
			#endregion


	/// <summary>
	/// Implements both the workspace-item and selectable interfaces.
	/// </summary>
	[SyntaxSpecification]
	public class WorkspaceConversationManagerStereoType : ManagerStereoType, IWorkspaceItemStereoType, ISelectableStereoType { }

	/// <summary>
	/// Carries no SyntaxSpecification attribute, unlike the conversation manager above it.
	/// </summary>
	public class WorkspacePasswordManagerStereoType : ManagerStereoType, IWorkspaceItemStereoType, ISelectableStereoType { }

    /// <summary>
    /// Derives from StereoType rather than ManagerStereoType or ApplicationStereoType, so manager
    /// checks do not match it.
    /// </summary>
    public class WorkspaceUrlApplicationStereoType : StereoType, IWorkspaceItemStereoType, ISelectableStereoType { }

	/// <summary>
	/// Derives from StereoType and not from NamespaceObjectStereoType, so namespace-object checks
	/// do not match it.
	/// </summary>
	public class WorkspaceNamespaceStereoType : StereoType, IWorkspaceItemStereoType, ISelectableStereoType { }
	#endregion
}

namespace QUASADEX.StereoTypes.Workspace {

	#region Action
	/// <summary>
	/// Concrete base, so a plain action intent can be used alongside the specific ones.
	/// </summary>
	public class WorkspaceActionIntent : StereoType { }

	public class WorkspaceDefaultActionIntent : WorkspaceActionIntent { }

	public class WorkspaceHeaderActionIntent : WorkspaceActionIntent { }

	public class WorkspaceDeleteActionIntent : WorkspaceActionIntent { }

	public class WorkspaceContextMenuActionIntent : WorkspaceActionIntent { }

	public class WorkspaceSelectionActionIntent : WorkspaceActionIntent { }

	public class WorkspaceMainMenuActionIntent : WorkspaceActionIntent { }

	/// <summary>
	/// Not a WorkspaceActionIntent. Checks against that base do not match this type.
	/// </summary>
	public class WorkspaceGeneralActionIntent : StereoType { }
	#endregion
}

namespace QUASADEX.StereoTypes.Server {

	#region Cache
	/// <summary>
	/// Concrete stereotype with no further members.
	/// </summary>
	public class ServerContentCacheStereoType : StereoType { }
	#endregion
}

namespace QUASADEX.StereoTypes.Security {

	#region Policy
		#region AccessControlList
	/// <summary>
	/// Concrete stereotype with no further members.
	/// </summary>
	public class AccessControlListStereoType : ApplicationStereoType
	{
	}
		#endregion
		

    #region CertificateRequestStereoType
  /// <summary>
  /// Declares a CertificateRequestStereoType.
  /// </summary>
  public class CertificateRequestStereoType :  ApplicationStereoType  
  {    
  }
    #endregion
	#endregion
	

	#region Reliable
		#region Grouping
			#region Type
	/// <summary>
	/// Abstract, so a group is always one of the four sealed kinds below, and those kinds never
	/// match each other.
	/// </summary>
	public abstract class GroupStereoType : StereoType
	{
	}

				#region SimpleGroupType
	/// <summary>
	/// Declares as a new type a SimpleGroup, which may be sealed.
	/// </summary>
	public sealed class SimpleGroupStereoType : GroupStereoType
	{
	}
				#endregion
		

				#region StaticGroupType
	/// <summary>
	/// Declares as a new type a StaticGroup, which may be sealed.
	/// </summary>
	public sealed class StaticGroupStereoType : GroupStereoType
	{
	}
				#endregion
		
		
				#region BuiltInGroupType
	/// <summary>
	/// Declares as a new type a BuiltInGroup, which may be sealed.
	/// </summary>
	public sealed class BuiltInGroupStereoType : GroupStereoType
	{
	}
				#endregion
		

				#region DirectoryGroupType
	/// <summary>
	/// Declares as a new type a CatalogGroup, which may be sealed.
	/// </summary>
	public sealed class CatalogGroupStereoType : GroupStereoType
	{
	}
				#endregion
			#endregion
		#endregion
	#endregion
}

namespace QUASADEX.StereoTypes.Routing {

  #region Routing

    #region Adapter
  /// <summary>
  /// Concrete stereotype with no further members.
  /// </summary>
  public class RoutingAdapterStereoType : StereoType
  {
  }
    #endregion

    #region EndPoint
  /// <summary>
  /// Concrete stereotype with no further members.
  /// </summary>
  public class RoutingEndPointStereoType : StereoType
  {
  }
    #endregion

      
    #region Publication
  /// <summary>
  /// Written with the ServiceRoutingPublication identifier. Changing that value changes how stored
  /// items are read back.
  /// </summary>
  [SyntaxSpecification]
  [SerializationSyntax( SyntaxIdentifier.ServiceRoutingPublication )]
  public class ServiceRoutingPublication : PublicationKind, IPublicationStereoType
  {
  }
    #endregion

	#endregion
}

namespace QUASADEX.StereoTypes.Resources {

	#region Console
	/// <summary>
	/// Derives from NotificationStereoType and not from ConsoleNotificationStereoType, so console
	/// notification checks do not match it.
	/// </summary>
	public class ConsoleResourceWriteNotification : NotificationStereoType { }
	#endregion
}

namespace QUASADEX.StereoTypes.Reporting {

	#region Client
	/// <summary>
	/// Concrete application stereotype with no further members.
	/// </summary>
	public class SurCubeClientStereoType : ApplicationStereoType { }
	#endregion
}

namespace QUASADEX.StereoTypes.Publications {

		#region Category
			#region MemberList
        /// <summary>
        /// Binds this content type to the given MIME string. Changing the string changes which
        /// content maps here.
        /// </summary>
        [MimeType( "x-application/quasadex-3181-memberlist", 0 )]
				  public class AccountingSchemeMembershipPublication : TextContentType { }
			#endregion
		#endregion


		#region Publication
      /// <summary>
      /// Written with its own serialization identifier, and is a publication kind alongside
      /// ServiceRoutingPublication.
      /// </summary>
      [SerializationSyntax(SyntaxIdentifier.AccountingSchemePublicationStereoType)]
      [SyntaxSpecification]
      public class AccountingSchemePublicationStereoType : PublicationKind, IPublicationStereoType { }
		#endregion
}

namespace QUASADEX.StereoTypes.Privileges {

	#region Privilege
		#region Access
	/// <summary>
	/// Derives from no base class, so privileges never match a check against StereoType.
	/// </summary>
	public abstract class PrivilegeStereoType
	{
	}

			#region FileSystem
	/// <summary>
	/// Sealed, and the only privilege declared here.
	/// </summary>
	public sealed class LocalFileSystemAccessPrivilege : PrivilegeStereoType
	{
	}			
			#endregion
		#endregion
	#endregion
}

namespace QUASADEX.StereoTypes.Policies {

		#region Policy
	/// <summary>
	/// Concrete stereotype with no further members.
	/// </summary>
	public class PolicyStereoType : StereoType
	{
	}
		#endregion
}

namespace QUASADEX.StereoTypes.Notifications {

            #region Address Book

          #region AddressBookFolder
    /// <summary>
    /// Declares a StereoType for a ReceiveChange for AddressBookNamespaceTemplateFolders.
    /// </summary>
    public class AddressBookCollectionChangeNotification : AddressBookChangeNotification { }
          #endregion

      
          #region AddressBookEntry
    /// <summary>
    /// Declares a StereoType for a Change notification for AddressBookNamespaceTemplateEntries.
    /// </summary>
    public class AddressBookEntryChangeNotification : AddressBookChangeNotification { }
          #endregion
        #endregion


      #region Console
      /// <summary>
      /// Carries no SyntaxSpecification attribute, unlike ConsoleMessageNotificationStereoType.
      /// </summary>
      public class ConsoleProgressNotificationStereoType : ConsoleNotificationStereoType { }

    /// <summary>
    /// Declares a StereoType for the
    /// Console notification for receiving console messages.
    /// </summary>
    [SyntaxSpecification]
    public class ConsoleMessageNotificationStereoType : ConsoleNotificationStereoType
    {        
    }
      #endregion

  
		  #region Conversation
    /// <summary>
    /// Declares a StereoType for a ConversationInserted notification.
    /// </summary>
    public class ConversationInsertedNotification : NotificationStereoType
    {
    }
    
    /// <summary>
    /// A sibling of ConversationInsertedNotification, not its base. A change check does not match
    /// an insert.
    /// </summary>
    public class ConversationChangeNotification : NotificationStereoType 
    {
    }
		  #endregion


      #region Identity
    /// <summary>
    /// Declared before its abstract base. Declaration order has no effect in C#.
    /// </summary>
    public class DefaultIdentityChangeNotificationStereoType : IdentityChangeNotificationStereoType { }

    /// <summary>
    /// Abstract, so an identity change is always the default, entry or information kind.
    /// </summary>
    public abstract class IdentityChangeNotificationStereoType : NotificationStereoType { }

    /// <summary>
    /// Concrete identity change kind with no further members.
    /// </summary>
    public class IdentityEntryChangeNotificationStereoType : IdentityChangeNotificationStereoType { }

    /// <summary>
    /// Concrete identity change kind with no further members.
    /// </summary>
    public class IdentityInformationChangeNotificationStereoType : IdentityChangeNotificationStereoType { }
      #endregion


        #region Mail
      /// <summary>
      /// Mailbox open and close notifications are MailNotificationStereoType but not
      /// MailMessageNotificationStereoType, so message checks do not match them.
      /// </summary>
      public class MailBoxOpenedNotificationStereoType : MailNotificationStereoType { }
           
      /// <summary>
      /// Concrete mailbox notification with no further members.
      /// </summary>
      public class MailBoxClosedNotificationStereoType : MailNotificationStereoType { }

    /// <summary>
    /// Concrete base for insert, delete and sent notifications. A test against it matches all of
    /// them.
    /// </summary>
    public class MailMessageNotificationStereoType : MailNotificationStereoType { }

    /// <summary>
    /// Received and loaded notifications derive from this type, so an insert check matches them
    /// too.
    /// </summary>
    public class MailInsertedNotificationStereoType : MailMessageNotificationStereoType
    {    
    }

    /// <summary>
    /// The mail notification for received mail.
    /// </summary>
    public class MailReceivedNotificationStereoType : MailInsertedNotificationStereoType { }
    
    /// <summary>
    /// Declares a StereoType for a MessageLoaded notification.
    /// </summary>
    public class MailMessageLoadedNotificationStereoType : MailInsertedNotificationStereoType
    {        
    }

    /// <summary>
    /// A sibling of the insert notifications, so an insert check never matches it.
    /// </summary>
    public class MailDeletedNotificationStereoType : MailMessageNotificationStereoType { }

    /// <summary>
    /// The mail notification for sent messages.
    /// </summary>
    public class MailSentNotificationStereoType : MailMessageNotificationStereoType { }
      
      /// <summary>
      /// Derives from MailNotificationStereoType, not from the message notifications.
      /// </summary>
      public class MailBoxFolderChangedNotification : MailNotificationStereoType { }
        #endregion
      
      
      #region UrlFavorites
    /// <summary>
    /// Concrete notification with no further members.
    /// </summary>
    public class UrlManagerChangeNotification : NotificationStereoType { }
      #endregion


      #region Workspace
    /// <summary>
    /// Declares a StereoType for a WorkspaceActivated notification for the context of a Workspace
    /// </summary>
    public class WorkspaceActivatedNotification : NotificationStereoType { }
      #endregion
}

namespace QUASADEX.StereoTypes.Network {

	#region IdentityRole
	/// <summary>
	/// The discriminator is a fixed constant. Changing "adapter" changes how this role is told
	/// apart.
	/// </summary>
	public class AdapterNetworkIdentityRole : NetworkIdentityRole
	{
		/// <summary>
		/// Returns the same constant on every call.
		/// </summary>
		public override string Discriminator
		{
			get { return "adapter"; }
		}
	}

	/// <summary>
	/// The discriminator is a fixed constant. Changing "node" changes how this role is told apart.
	/// </summary>
	public class NodeNetworkIdentityRole : NetworkIdentityRole
	{
		/// <summary>
		/// Returns the same constant on every call.
		/// </summary>
		public override string Discriminator
		{
			get { return "node"; }
		}
	}
	#endregion
}

namespace QUASADEX.StereoTypes.Managers {

	#region AuthorityLog
	/// <summary>
	/// Concrete manager stereotype with no further members.
	/// </summary>
	public class RedirectAuthorityLogStereoType : ManagerStereoType { }

	/// <summary>
	/// Concrete manager stereotype with no further members.
	/// </summary>
	public class DatabaseAuthorityLogStereoType : ManagerStereoType { }
	#endregion


	#region KeyStore
	/// <summary>
	/// Not a KeyStoreManagerStereoType, so key store manager checks do not match it.
	/// </summary>
	public class KeyStoreHandleMapperManagerStereoType : ManagerStereoType { }

	/// <summary>
	/// Abstract, so a key store manager is always local or remote.
	/// </summary>
	public abstract class KeyStoreManagerStereoType : ManagerStereoType { }

	/// <summary>
	/// Concrete key store manager with no further members.
	/// </summary>
	public class LocalKeyStoreManagerStereoType : KeyStoreManagerStereoType { }

	/// <summary>
	/// Concrete key store manager with no further members.
	/// </summary>
	public class RemoteKeyStoreManagerStereoType : KeyStoreManagerStereoType { }
	#endregion


	#region Network
    /// <summary>
    /// Declares a StereoType for a network blacklist file.
    /// </summary>
    public class NetworkBlacklistFileStereoType : StereoType { }

	/// <summary>
	/// Concrete manager stereotype with no further members.
	/// </summary>
	public class NetworkManagerStereoType : ManagerStereoType { }
	#endregion
}

namespace QUASADEX.StereoTypes.Mail {

	#region Mail

		#region Contact

	/// <summary>
	/// Concrete stereotype with no further members.
	/// </summary>
	[SyntaxSpecification]
	public class MailBoxEntryStereoType : StereoType
	{
	}
		#endregion


		#region Message

	/// <summary>
	/// Abstract base of the mail intents. MailMessageSendIntent does not derive from it.
	/// </summary>
	public abstract class MailIntent : Intent { }

	/// <summary>
	/// Draft, submission, send, dispatch, exchange and read carry SyntaxSpecification. The
	/// remaining mail intents do not.
	/// </summary>
	[SyntaxSpecification]
	public class MailDraftIntent : MailIntent { }

	/// <summary>
	/// Marked with SyntaxSpecification.
	/// </summary>
	[SyntaxSpecification]
	public class MailSubmissionIntent : MailIntent { }
	
	/// <summary>
	/// Marked with SyntaxSpecification.
	/// </summary>
	[SyntaxSpecification]
	public class MailSendIntent : MailIntent { }

	/// <summary>
	/// Marked with SyntaxSpecification.
	/// </summary>
	[SyntaxSpecification]
	public class MailDispatchIntent : MailIntent { }

	
	/// <summary>
	/// Marked with SyntaxSpecification.
	/// </summary>
	[SyntaxSpecification]
	public class MailExchangeIntent : MailIntent { }

	/// <summary>
	/// Concrete mail intent without SyntaxSpecification.
	/// </summary>
	public class MailDeletedIntent : MailIntent { }
	
	/// <summary>
	/// Concrete mail intent without SyntaxSpecification.
	/// </summary>
	public class MailDeliveredIntent : MailIntent { }
	
	/// <summary>
	/// Concrete mail intent without SyntaxSpecification.
	/// </summary>
	public class MailReformatIntent : MailIntent { }
	
	/// <summary>
	/// Concrete mail intent without SyntaxSpecification.
	/// </summary>
	public class MailCaptureIntent : MailIntent { }

	/// <summary>
	/// Derives from Intent directly, so a check against MailIntent does not match it.
	/// </summary>
	public class MailMessageSendIntent : Intent { }

	/// <summary>
	/// Marked with SyntaxSpecification.
	/// </summary>
	[SyntaxSpecification]
	public class MailReadIntent : MailIntent { }

	/// <summary>
	/// Concrete mail intent without SyntaxSpecification.
	/// </summary>
	public class MailRelayIntent : MailIntent { }

	/// <summary>
	/// Abstract, so a relay method is always the internet or the cube method.
	/// </summary>
	public abstract class MailRelayMethodStereoType : StereoType { }
	/// <summary>
	/// Written with its own identifier. Changing it changes how stored relay methods are read back.
	/// </summary>
	[SerializationSyntax( SyntaxIdentifier.InternetMailRelayMethodStereoType )]
	public class InternetMailRelayMethodStereoType : MailRelayMethodStereoType { }
	/// <summary>
	/// Written with its own identifier. Changing it changes how stored relay methods are read back.
	/// </summary>
	[SerializationSyntax( SyntaxIdentifier.CubeMailRelayMethodStereoType )]
	public class CubeMailRelayMethodStereoType : MailRelayMethodStereoType { }


	/// <summary>
	/// Concrete mail intent without SyntaxSpecification.
	/// </summary>
	public class MailWriteIntent : MailIntent { }
		#endregion

	#endregion
}

namespace QUASADEX.StereoTypes.Language {

	#region Value
  /// <summary>
  /// Abstract, and all four value kinds are sealed, so the set of value stereotypes is closed to
  /// subclasses.
  /// </summary>
  public abstract class ValueStereoType : StereoType
      {
      }

		#region BooleanValueStereoType
  /// <summary>
  /// Marked with SyntaxSpecification.
  /// </summary>
  [SyntaxSpecification]
  public sealed class BooleanValueStereoType : ValueStereoType
      { 
      }
    #endregion
		
		#region StringValueStereoType
  /// <summary>
  /// Marked with SyntaxSpecification.
  /// </summary>
  [SyntaxSpecification]
  public sealed class StringValueStereoType : ValueStereoType
      {
      }
    #endregion

    #region UriValueStereoType
  /// <summary>
  /// The only value kind here without SyntaxSpecification.
  /// </summary>
  public sealed class UriValueStereoType : ValueStereoType
      { 
      }
    #endregion

      
    #region NumericValueStereoType
  /// <summary>
  /// Marked with SyntaxSpecification.
  /// </summary>
  [SyntaxSpecification]
  public sealed class NumericValueStereoType : ValueStereoType
      {       
      }
    #endregion
	#endregion
}

namespace QUASADEX.StereoTypes.Information {

    #region Mail
  /// <summary>
  /// Sealed settings information with no further members.
  /// </summary>
  public sealed class MailRelaySettingsInformation : SettingsInformation	{ }
    #endregion


    #region Organization

      #region Name

    /// <summary>
    /// Provides persona common name information (a <see cref="PersonaCommonNameInformation"/>).
    /// </summary>
    /// <seealso cref="PersonaInformation"/>
    [SyntaxSpecification]
    [SerializationSyntax( SyntaxIdentifier.PersonaCommonNameInformation )]
    public sealed class PersonaCommonNameInformation : PersonaInformation	{ }


      #endregion


      #region Description

    /// <summary>
    /// Provides persona description information (a <see cref="PersonaDescriptionInformation"/>).
    /// </summary>
    /// <seealso cref="PersonaInformation"/>
    [SyntaxSpecification]
    [SerializationSyntax( SyntaxIdentifier.PersonaDescriptionInformation )]
    public sealed class PersonaDescriptionInformation : PersonaInformation	{ }
      #endregion  
    #endregion


    #region Status

      #region Delivery

    /// <summary>
    /// Provides message delivery presentation information categorized as
    /// a persona status message (a <see cref="PersonaMessageDeliveryInformation"/>).
    /// </summary>
    /// <seealso cref="PersonaInformation"/>
    public sealed class PersonaMessageDeliveryInformation : PersonaInformation	{ }
      #endregion


      #region Message

    /// <summary>
    /// Provides presence presentation information categorized as a persona status message
    /// (a <see cref="PersonaPresenceInformation"/>).
    /// </summary>
    /// <seealso cref="PersonaInformation"/>
    [SyntaxSpecification]
    public sealed class PersonaPresenceInformation : PersonaInformation	{ }
      #endregion
    #endregion


  #region Security

    #region PublicKey
  /// <summary>
  /// Not sealed, so more specific certificate information types can derive from it and share its
  /// identifier.
  /// </summary>
  [SyntaxSpecification]
  [SerializationSyntax(SyntaxIdentifier.PublicKeyCertificateInformation)]
  public class PublicKeyCertificateInformation : SecurityInformation  { }
    #endregion


    #region Credential
  /// <summary>
  /// Has a serialization identifier but no SyntaxSpecification attribute.
  /// </summary>
  [SerializationSyntax(SyntaxIdentifier.ServiceCredentialInformation)]
  public class ServiceCredentialInformation : SecurityInformation { }
    #endregion
  #endregion
}

namespace QUASADEX.StereoTypes.Diagnostics {

    #region Diagnostic
  /// <summary>
  /// Derives from no base class, so diagnostics never match a check against StereoType.
  /// </summary>
  public abstract class DiagnosticStereoType
  {
  }

  /// <summary>
  /// Abstract base of every counter below.
  /// </summary>
  public abstract class PerformanceCounterStereoType : DiagnosticStereoType
  {
  }

  /// <summary>
  /// Abstract with no derived type here, so it cannot be created directly.
  /// </summary>
  public abstract class AlertStereoType : DiagnosticStereoType
  {
  }
    #endregion
}

namespace QUASADEX.StereoTypes.Diagnostics.PerformanceCounters {

      #region StreamCache
      /// <summary>
      /// Success, error and bytes counters are siblings with no shared stream-cache base.
      /// </summary>
      public class StreamCacheLoadSuccessCounter : PerformanceCounterStereoType
      {
      }

      /// <summary>
      /// Concrete counter with no further members.
      /// </summary>
      public class StreamCacheLoadErrorCounter : PerformanceCounterStereoType
      {
      }

      /// <summary>
      /// Concrete counter with no further members.
      /// </summary>
      public class StreamCacheLoadBytesCounter : PerformanceCounterStereoType
      {
      }
      #endregion


      #region Cube
      /// <summary>
      /// Abstract, so one test selects every cube counter.
      /// </summary>
      public abstract class CubePerformanceCounter : PerformanceCounterStereoType
      {
      }

      /// <summary>
      /// Concrete cube counter with no further members.
      /// </summary>
      public class CubeMethodCallInvocationCounter : CubePerformanceCounter
      {
      }

      /// <summary>
      /// Concrete cube counter with no further members.
      /// </summary>
      public class CubeConsensusNodeConsensusCounter : CubePerformanceCounter
      {
      }

      /// <summary>
      /// Concrete cube counter with no further members.
      /// </summary>
      public class CubeConsensusNodeActiveLocalStateCounter : CubePerformanceCounter
      {
      }

      /// <summary>
      /// Concrete cube counter with no further members.
      /// </summary>
      public class CubeConsolidateSuccessCounter : CubePerformanceCounter
      {
      }

      /// <summary>
      /// Concrete cube counter with no further members.
      /// </summary>
      public class CubeConsolidateErrorCounter : CubePerformanceCounter
      {
      }

      /// <summary>
      /// Concrete cube counter with no further members.
      /// </summary>
      public class CubeOperationActiveCounter : CubePerformanceCounter
      {
      }

      /// <summary>
      /// Concrete cube counter with no further members.
      /// </summary>
      public class CubeOperationTotalCounter : CubePerformanceCounter
      {
      }
      #endregion


        #region System
      /// <summary>
      /// Abstract base of the system counters and of ExecutionTargetCountStereoType.
      /// </summary>
      public abstract class GlobalPerformanceCounterStereoType : PerformanceCounterStereoType
      {
      }

      /// <summary>
      /// Abstract, so one test matches memory and loaded assembly counters.
      /// </summary>
      public abstract class SystemPerformanceCounterStereoType : GlobalPerformanceCounterStereoType
      {
      }

      #region Process

      /// <summary>
      /// Declares that the performance counter is a system memory bytes counter.
      /// </summary>
      public class SystemMemoryBytesCounter : SystemPerformanceCounterStereoType
      {
      }
      
      
      /// <summary>
      /// Declares that the performance counter is a loaded assembly count counter.
      /// </summary>
      public class SystemLoadedAssemblyCounter : SystemPerformanceCounterStereoType
      {
      }
      #endregion
    #endregion


        #region Execution Target
      /// <summary>
      /// Declares that the performance counter is a execution target count counter.
      /// </summary>
      public class ExecutionTargetCountStereoType : GlobalPerformanceCounterStereoType
      {
      }
        #endregion


      #region RepositoryReadStreamBytesCounter
      /// <summary>
      /// Declares that the performance counter is a repository read stream bytes counter.
      /// </summary>
      public class RepositoryReadStreamBytes     : PerformanceCounterStereoType
      {
      }
      #endregion
      
		
      #region RepositoryWriteStreamBytesCounter
      /// <summary>
      /// Declares that the performance counter is a repository write stream bytes counter.
      /// </summary>
      public class RepositoryWriteStreamBytes     : PerformanceCounterStereoType
      {
      }
      #endregion


        #region Instance
      /// <summary>
      /// Declares that the performance counter is a storage cache volatile active stream count counter.
      /// </summary>
      public class StorageCacheVolatileActiveStreamCount     : PerformanceCounterStereoType
      {
      }
      

      /// <summary>
      /// Declares that the performance counter is a storage cache volatile frozen bytes counter.
      /// </summary>
      public class StorageCacheVolatileFrozenBytes     : PerformanceCounterStereoType
      {
      }
      

      /// <summary>
      /// Declares that the performance counter is a storage cache volatile cached stream count counter.
      /// </summary>
      public class StorageCacheVolatileCachedStreamCount     : PerformanceCounterStereoType
      {
      }
	  #endregion
	  

        #region Media
            #region Read
      /// <summary>
      /// Declares that the performance counter is a media read count performance counter.
      /// </summary>
      public class MediaReadCountPerformanceCounter : PerformanceCounterStereoType
            {
            }

      /// <summary>
      /// Declares that the performance counter is a media read bytes performance counter.
      /// </summary>
      public class MediaReadBytesPerformanceCounter : PerformanceCounterStereoType
            {
            }
            #endregion

            #region Write
      /// <summary>
      /// Declares that the performance counter is a media write count performance counter.
      /// </summary>
      public class MediaWriteCountPerformanceCounter : PerformanceCounterStereoType
            {
            }

      /// <summary>
      /// Declares that the performance counter is a media write bytes performance counter.
      /// </summary>
      public class MediaWriteBytesPerformanceCounter : PerformanceCounterStereoType
            {
            }
            #endregion
        #endregion


          #region Network
    /// <summary>
    /// Declares that the stereotype is a network performance counter.
    /// </summary>
    public abstract class NetworkPerformanceCounter : PerformanceCounterStereoType
            {
            }
          #endregion
}
