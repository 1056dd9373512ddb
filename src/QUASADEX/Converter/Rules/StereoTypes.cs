/*
 * Declares a catalog of stereotype marker classes plus one conversion rule that looks up a
 * variable by identifier. Most of the classes have no members. Their meaning comes from where they
 * sit in the inheritance tree, from the marker interfaces they implement and from attributes such
 * as SyntaxSpecification and SerializationSyntax. Two separate roots sit under StereoType:
 * ApplicationPrototype and ApplicationStereoType, and ManagerStereoType is a branch of the second.
 * Intent and PublicationKind override ToString to report the runtime type name.
 * NotificationStereoTypeSet lists a fixed group of notification types, both from this namespace
 * and from the Notifications namespace.
 */
using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using System;
using System.Collections.Generic;
using IO= System.IO;
using Document = System.Xml.XmlDocument;
using Element = System.Xml.XmlElement;
using Common;
using QUASADEX.Extensions;
using QUASADEX.StereoTypes.Notifications;
using QUASADEX.Converter.Rules;



namespace QUASADEX.Converter.Rules
{
    /// <summary>
    /// Conversion rule whose argument is an IVariableIdentifier. It does not transform the
    /// argument; it uses the argument as a key into the execution context's variables.
    /// </summary>
    public class VariableExtractionConversionRule : AConversionRule<IVariableIdentifier>
    {
        /// <summary>
        /// Gets the variable collection from the context and passes the identifier to GetVariable
        /// with false as the second argument. Whatever GetVariable returns, including any
        /// missing-variable behaviour, is passed back unchanged as object.
        /// </summary>
        protected override object OnApplyA(IExecutionContext ec, IVariableIdentifier argument) => ec.GetVariables().GetVariable(argument,false);

    }

}

namespace QUASADEX.StereoTypes
{
    /// <summary>
    /// Represents a common platform with a set effects.
    /// Initial ImageBuilder utilized platform effects:
    /// * detect - that builds according to the tools that are detected in there development environment. 
    /// * minimal - a platform technology that does not incur any dependencies. 
    /// </summary>
    public abstract class ApplicationPrototype : StereoType
    {

        /// <summary>
        /// Only subclasses can construct this class, so it is never used on its own. Its subclasses
        /// form a tree that is separate from ApplicationStereoType.
        /// </summary>
        protected ApplicationPrototype()
        {

        }
    }

    /// <summary>
    /// Derives from StereoType directly rather than from ApplicationPrototype, so a type test
    /// against ApplicationPrototype does not match it.
    /// </summary>
    [SyntaxSpecification]
    public class ToolApplication : StereoType
    {
        
    }

    /// <summary>
    /// The first concrete ApplicationPrototype in this file. It implements both IPackageStereoType
    /// and IPublicationStereoType, and StartupApplication, LaunshelApplication and
    /// ConsoleApplication inherit those interfaces through it.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.UserInterfaceApplicationStereoType)]
    public class UserInterfaceApplication : ApplicationPrototype, IPackageStereoType, IPublicationStereoType
    {
    }

    /// <summary>
    /// Declares its own SyntaxSpecification attribute but no SerializationSyntax of its own, unlike
    /// its base UserInterfaceApplication.
    /// </summary>
    [SyntaxSpecification]
    public  class StartupApplication : UserInterfaceApplication
    {
        
    }

    // desktop-based with start shell
    public  class LaunshelApplication : StartupApplication
    {

    }

    /// <summary>
    /// A sibling of LaunshelApplication; both sit under StartupApplication and so also under
    /// UserInterfaceApplication.
    /// </summary>
    public  class ConsoleApplication : StartupApplication
    {

    }


    /// <summary>
    /// Groups target-platform variants under ApplicationPrototype. A platform therefore shares a
    /// base with the user-interface applications, but not with the ApplicationStereoType nodes.
    /// </summary>
    public abstract class ApplicationTargetPlatform : ApplicationPrototype
    {
        protected ApplicationTargetPlatform() { }
    }



    /// <summary>
    /// Concrete platform with an explicit public parameterless constructor, so code can create it
    /// directly.
    /// </summary>
    public class MinimalTargetPlatform : ApplicationTargetPlatform
    {
        public MinimalTargetPlatform() { }

    }
    /// <summary>
    /// Another concrete platform alongside MinimalTargetPlatform and DynamicTargetPlatform.
    /// </summary>
    public class DefaultTargetPlatform : ApplicationTargetPlatform
    {
        public DefaultTargetPlatform() { }

    }
    /// <summary>
    /// Has no explicit constructor, so the compiler supplies a public parameterless one. That
    /// leaves it constructible exactly like its two siblings.
    /// </summary>
    public class DynamicTargetPlatform : ApplicationTargetPlatform
    {

    }




    /// <summary>
    /// The prototype of an application that has a principal node.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.PrincipalStereoType)]
    public  class PrincipalStereoType : ApplicationStereoType
    {
    }

    /// <summary>
    /// <p>
    /// Represents the namespace of a server node;
    /// </p>
    /// </summary>
    public class DomainStereoType : ApplicationStereoType
    {
    }

    /// <summary>
    /// A plain ApplicationStereoType leaf; it is distinguished only by its type.
    /// </summary>
    public class ServiceStereoType : ApplicationStereoType
    {

    }

    public class GenericHandleStereoType : ApplicationStereoType
    {

    }

    /// <summary>
    /// Derives from ApplicationPrototype, not ApplicationStereoType. A check for
    /// ApplicationStereoType does not match it, despite the Service in its name.
    /// </summary>
    public class PlatformServiceStereoType : ApplicationPrototype
    {
    }

    /// <summary>
    /// Carries both the SyntaxSpecification marker and a SerializationSyntax identifier, like
    /// PrincipalStereoType and RouterStereoType.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.ServerStereoType)]
    public class ServerStereoType : ApplicationStereoType
    {
    }

    public class ServerHandlerStereoType : ApplicationStereoType
    {
        
    }

    public class SessionInstallerStereoType : ApplicationStereoType
    {
        // extracts the descriptors required for a remote service
    }


    /// <summary>
    /// Abstract base for the storage node types. Its concrete subclasses are
    /// MediaStorageStereoType, the cube storage family, RepositoryStereoType and
    /// PublicationFileStoreStereoType.
    /// </summary>
    public abstract class StorageStereoType : ApplicationStereoType
    {
        protected StorageStereoType()
        {

        }
    }


    public  class MediaStorageStereoType : StorageStereoType
    {
        public MediaStorageStereoType() { }
    }


    /// <summary>
    /// Represents cube storage. 
    /// </summary>
    public class CubeStorageStereoType : StorageStereoType
    {
        public CubeStorageStereoType() { }
    }

    /// <summary>
    /// One of four concrete types under CubeStorageStereoType. CubeStorageStereoType is itself
    /// concrete, so a check for it matches the base and all four subclasses.
    /// </summary>
    public class CubeDatabaseStorageStereoType : CubeStorageStereoType
    {
        public CubeDatabaseStorageStereoType() { }
    }

    // server-directed, on-demand, authority
    public class CubeDomainStorageStereoType : CubeStorageStereoType
    {
        public CubeDomainStorageStereoType() { }
    }



    public class CubeFileStorageStereoType : CubeStorageStereoType
    {
        public CubeFileStorageStereoType() { }
    }

    public class CubeAuthenticatedStorageStereoType : CubeStorageStereoType
    {
        public CubeAuthenticatedStorageStereoType() { }
    }


    public  class RepositoryStereoType : StorageStereoType
    {
    }

    public class PublicationFileStoreStereoType : StorageStereoType
    {
    }

    /// <summary>
    /// Derives from ApplicationStereoType directly, not from StorageStereoType or
    /// CubeStorageStereoType, so storage-type checks do not match it.
    /// </summary>
    public class CubeChangeStoreStereoType : ApplicationStereoType
    {


    }

    public class SimpleChangeStoreStereoType : ApplicationStereoType
    {
    }


    /// <summary>
    /// Base of the session manger node.
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.SessionManagerStereoType)]
    public class SessionManagerStereoType : ApplicationStereoType
    {

    }

    /// <summary>
    /// Concrete base of RoutingTargetStereoType, so a test for RemoteTargetStereoType also matches
    /// routing targets.
    /// </summary>
    public class RemoteTargetStereoType : ApplicationStereoType
    {

    }


    public class RoutingTargetStereoType : RemoteTargetStereoType
    {

    }


    /// <summary>
    /// Has SyntaxSpecification and its own SerializationSyntax identifier. RoutingTargetStereoType,
    /// by contrast, has neither.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.RouterStereoType)]
    public class RouterStereoType : ApplicationStereoType
    {

    }


    public class RemoteHtmlPresentationStereoType : ApplicationStereoType
    {

    }


    /// <summary>
    /// Abstract root of the namespace types. It is a separate branch from StorageStereoType,
    /// although both derive from ApplicationStereoType.
    /// </summary>
    public abstract class StorageNamespaceStereoType : ApplicationStereoType
    {
        protected StorageNamespaceStereoType()
        {

        }
    }

    /// <summary>
    /// Represents a QUASADEX package. Most likely an instance of the QUASADEX.Data.CubeHandles.Package.
    /// </summary>
    public class PackageNamespaceStereoType  : StorageNamespaceStereoType
    {
    }


    /// <summary>
    /// This type and PackageResidentNamespaceStereoType both extend the concrete
    /// PackageNamespaceStereoType, so a package-namespace check matches all three.
    /// </summary>
    public class PackageImageNamespaceStereoType : PackageNamespaceStereoType
    {
    }
    public class PackageResidentNamespaceStereoType : PackageNamespaceStereoType
    {
    }


    public class TemporaryNamespaceStereoType : StorageNamespaceStereoType
    {
    }
    public class PersonalNamespaceStereoType : StorageNamespaceStereoType
    {
    }

    public class ChatNamespaceStereoType : StorageNamespaceStereoType
    {
    }

    public class AddressBookNamespaceStereoType : StorageNamespaceStereoType
    {
    }

    public class FileStoreNamespaceStereoType : StorageNamespaceStereoType
    {
    }


    

    /// <summary>
    /// References the domain that a mail message is located. Not sure if this is really used.
    /// </summary>
    public class MailMessageStereoType : ApplicationStereoType
    {

    }

    /// <summary>
    /// Captures the build results for the applicable applications.
    /// </summary>
    public class BuildResultStereoType : ApplicationStereoType
    {
    }


    public class AssetStoreSourceStereoType : ApplicationStereoType
    {
    }



    /// <summary>
    /// Abstract base for LocalBasicTargetStereoType, NetworkTargetStereoType and
    /// LocalIdentifiedTargetStereoType.
    /// </summary>
    public abstract class ExecutionTargetStereoType : ApplicationStereoType
    {
        protected ExecutionTargetStereoType()
        {

        }
    }

    public  class LocalBasicTargetStereoType : ExecutionTargetStereoType
    {
    }

    public class NetworkTargetStereoType : ExecutionTargetStereoType
    {

    }


    public class LocalIdentifiedTargetStereoType : ExecutionTargetStereoType
    {
    }

    /// <summary>
    /// Has a SerializationSyntax identifier but no SyntaxSpecification attribute.
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.CertificateAuthorityStereoType)]
    public class CertificateAuthorityStereoType : ApplicationStereoType
    {
        // stereo types for CA objects accessed by all the Stacks to authenticate and authorize there identity documents.
    }


    public class AuthorityConnectorStereoType : ApplicationStereoType
    {

    }


    public class PresenterStereoType : ApplicationStereoType
    {

    }


    public class DatabaseStereoType : ApplicationStereoType
    {

    }


    public class SqlDatabaseInstallerStereoType : ApplicationStereoType
    {

    }

    public class LogHandleStereoType : ApplicationStereoType
    {

    }

    public class LogForwarderStereoType : ApplicationStereoType
    {
    }


    public class PresentationManagerStereoType : ApplicationStereoType
    {
    }


    public class AttachmentHandleStereoType : ApplicationStereoType
    {
    }

    /// <summary>
    /// Provides the role id for the an implementaion that connectes principal nodes.
    /// </summary>
    public class PrincipalConnectorStereoType : ApplicationStereoType
    {
    }

    /// <summary>
    /// Identifies the network identity secret and propagates the network id. Overall bootstrapper in the CA campaign.
    /// </summary>
    public class NetworkIdentityStereoType : ApplicationStereoType
    {
    }

    public class CubeClusterNodeStereoType : ApplicationStereoType
    {
    }

    public class CubeNetworkClientStereoType : ApplicationStereoType
    {

    }

    /// <summary>
    /// Abstract base shared by CubeNetworkAdapterStereoType and CubeClusterNodeServiceStereoType.
    /// CubeClusterNodeStereoType and CubeClusterNodeRouteStereoType do not derive from it.
    /// </summary>
    public abstract class CubeNetworkServiceStereoType : ApplicationStereoType
    {
        protected CubeNetworkServiceStereoType()
        {

        }
    }


    public class CubeNetworkAdapterStereoType : CubeNetworkServiceStereoType
    {

    }


    public class CubeClusterNodeServiceStereoType : CubeNetworkServiceStereoType
    {

    }


    public class CubeClusterNodeRouteStereoType : ApplicationStereoType
    {

    }


    /// <summary>
    /// Derives from ApplicationStereoType directly, not from StorageStereoType or
    /// StorageNamespaceStereoType.
    /// </summary>
    public class TemporaryStorageStereoType : ApplicationStereoType
    {

    }


    public class AuthenticationProcedureStereoType : ApplicationStereoType
    {

    }

    public class ChainStereoType : ApplicationStereoType
    {

    }

    /// <summary>
    /// Manages serialized and cached representations of security information.
    /// </summary>
    public class SecurityHandleStereoType : ApplicationStereoType
    {
    }

    public class NamespaceCubeStoreStereoType : ApplicationStereoType
    {

    }

    public class PerformanceMonitorStereoType : ApplicationStereoType
    {

    }

    public class WizardStereoType : ApplicationStereoType
    {
    }

    /// <summary>
    /// The only subclass of WizardStereoType here, so a check for WizardStereoType matches both.
    /// </summary>
    public class SetupWizardStereoType : WizardStereoType
    {
    }

    public class ApplicationManagerStereoType : ApplicationStereoType
    {

    }


    public class ObjectBrokerStereoType : ApplicationStereoType
    {
    }


    /// <summary>
    /// Derives from ManagerStereoType, which is declared further down. C# resolves types regardless
    /// of declaration order.
    /// </summary>
    public class ModifiedStreamManagerStereoType : ManagerStereoType
    {

    }


    public class DAVNamespaceBrokerStereoType : ApplicationStereoType
    {

    }

    public class PairingHandleStereoType : ApplicationStereoType
    {

    }

    public class OpenIdentityAuthenticationClientStereoType : ApplicationStereoType
    {

    }

    public class HandshakeAuthenticationStereoType : ApplicationStereoType
    {

    }

    public class MessageNamespaceStereoType : ApplicationStereoType
    {

    }

    public class VolumeStereoType : ApplicationStereoType
    {
        // imlementation specific access mechanism
    }


    /// <summary>
    /// Abstract root for most node types in this file, directly under StereoType. It runs parallel
    /// to ApplicationPrototype, so a type in one tree is never an instance of the other.
    /// </summary>
    public abstract class ApplicationStereoType : StereoType
    {
        protected ApplicationStereoType()
        {

        }
    }


    /// <summary>
    /// Abstract, with the TrustCoercion attribute and the IFreshnessStereoType marker. Any subclass
    /// inherits the interface; whether it inherits the attribute depends on that attribute's
    /// declared usage.
    /// </summary>
    [TrustCoercion]
    public abstract class CertificateStatus : StereoType, IFreshnessStereoType
    {
        protected CertificateStatus() { }

    }


    /// <summary>
    /// Abstract kind whose only subclass here is DefaultChainKind.
    /// </summary>
    public abstract class ChainKind : StereoType
    {
        protected ChainKind() { }
    }

    /// <summary>
    /// Concrete chain kind, marked with SyntaxSpecification and given an explicit public
    /// constructor.
    /// </summary>
    [SyntaxSpecification]
    public  class DefaultChainKind : ChainKind
    {
        public DefaultChainKind() { }
    }


    /// <summary>
    /// Derives from ContentType, not StereoType, so it belongs to a different hierarchy from
    /// ContentStereoType.
    /// </summary>
    public abstract class ChainBlockContentType : ContentType
    {
        protected ChainBlockContentType() { }
    }


    /// <summary>
    /// The MimeType attribute gives this content type a media-type string and a second argument of
    /// 0. Both are read by whatever code consumes the attribute.
    /// </summary>
    [MimeType("application/x-quasadex-default-block-1895", 0)]
    public  class DefaultChainBlockContentType : ChainBlockContentType
    {
        public DefaultChainBlockContentType() { }
    }


    /// <summary>
    /// Abstract base for EncryptedContentStereoType, PublicationRecordStereoType, PackageStereoType
    /// and ExtensionStereoType.
    /// </summary>
    public abstract class ContentStereoType : StereoType
    {
        protected ContentStereoType()
        {

        }
    }

    [SyntaxSpecification]
    public class EncryptedContentStereoType : ContentStereoType
    {

    }


    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.PublicationRecordStereoType)]
    public class PublicationRecordStereoType : ContentStereoType
    {
    }

    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.PackageStereoType)]
    public class PackageStereoType : ContentStereoType
    {
    }

    /// <summary>
    /// Implements IPackageStereoType in the same way UserInterfaceApplication does, so code that
    /// looks for that interface matches types from both the content tree and the application tree.
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.ExtensionStereoType)]
    [SyntaxSpecification]
    public class ExtensionStereoType : ContentStereoType, IPackageStereoType
    {
    }





    public abstract class DescriptorStereoType : StereoType
    {
        protected DescriptorStereoType()
        {

        }
    }

    public class MailRecipientDescriptorStereoType : DescriptorStereoType
    {

    }

    /// <summary>
    /// Intent that names a domain. Subclasses inherit the DomainName field and the formatted
    /// ToString.
    /// </summary>
    public abstract class DomainIntent : Intent
    {
        /// <summary>
        /// Public field with SerializationSyntax 1L. It may be null, and ToString treats null as a
        /// wildcard.
        /// </summary>
        [SerializationSyntax(1L)]
        public string DomainName;

        /// <summary>
        /// Appends the domain in parentheses to the type name that Intent.ToString produces. For a
        /// subclass named X with DomainName "a.b" the result is "X(a.b)"; with null it is "X(*)".
        /// The ?? only replaces null, so an empty string produces "X()".
        /// </summary>
        public override string ToString() => base.ToString() + "(" + (DomainName??"*") + ")";
    }

    public abstract class InformationStereoType : StereoType
    {
        protected InformationStereoType()
        {

        }
    }


    public abstract class SecurityInformation : InformationStereoType
    {
        protected SecurityInformation()
        {

        }
    }

   
    public abstract class EntityInformation : InformationStereoType
    {
        protected EntityInformation()
        {

        }
    }

    /// <summary>
    /// Abstract, yet it already implements IPublicationStereoType, so any subclass becomes a
    /// publication stereotype without declaring it.
    /// </summary>
    public abstract class SettingsInformation : InformationStereoType, IPublicationStereoType
    {
        protected SettingsInformation()
        {

        }

    }

    /// <summary>
    /// Like SettingsInformation, it puts IPublicationStereoType on the abstract base, so every
    /// subclass inherits it.
    /// </summary>
    public abstract class PersonaInformation : InformationStereoType, IPublicationStereoType
    {
        protected PersonaInformation()
        {

        }
    }

    /// <summary>
    /// Represents the display name of an entity. Usually captured in a presentation!!!!!! Or attached to certificates
    /// </summary>
    public  class DisplayNameInformation : EntityInformation
    {
        public DisplayNameInformation() { }
    }


    /// <summary>
    /// Abstract middle layer: GeographicLocationInformation and PostalLocationInformation are both
    /// EntityInformation through it.
    /// </summary>
    public abstract class LocationInformation : EntityInformation
    {
        protected LocationInformation()
        {

        }
    }


    public  class GeographicLocationInformation : LocationInformation
    {
        public GeographicLocationInformation() { }
    }

    public  class PostalLocationInformation : LocationInformation
    {
        public PostalLocationInformation() { }
    }

    /// <summary>
    /// Uses GetType, so it reports the most derived runtime name; a DomainManifestStereoType prints
    /// "DomainManifestStereoType". DomainIntent builds on this result.
    /// </summary>
    public abstract class Intent : StereoType
    {
        public override string ToString() => GetType().Name;
    }


    public abstract class FunctionalStereoType : StereoType
    {
        protected FunctionalStereoType()
        {

        }
    }

    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.MacroStereoType)]
    public class MacroStereoType : FunctionalStereoType
    {
    }


    public class ComponentMethodStereoType   : FunctionalStereoType   // this is a method , not a node type
    { }

    /// <summary>
    /// Derives from StereoType directly, outside both the application and manager trees.
    /// </summary>
    public class MailBoxStereoType : StereoType
    {

    }

    /// <summary>
    /// Abstract base of the manager types. Because it extends ApplicationStereoType, every manager
    /// also matches an ApplicationStereoType check.
    /// </summary>
    public abstract class ManagerStereoType : ApplicationStereoType
    {
        protected ManagerStereoType()
        {

        }

    }

    public class AssetStoreStereoType : ManagerStereoType
    {

    }

    public class IdentityManagerStereoType : ManagerStereoType
    {

    }

    public class DatabaseManagerStereoType : ManagerStereoType
    {
        
    }

    public class DatabaseBackupAgentStereoType : ManagerStereoType
    {

    }

    public class DomainManagerStereoType : ManagerStereoType
    {
    }


    public class PackageManagerStereoType : ManagerStereoType
    {

    }

    public class StorageManagerStereoType : ManagerStereoType
    {

    }

    public class NamespaceManagerStereoType : ManagerStereoType
    {

    }

    public class ServerHandlerMapStereoType : ManagerStereoType
    {

    }

    public class MailRouterStereoType : ManagerStereoType
    {

    }

    public class AuthenticationManagerStereoType : ManagerStereoType
    {

    }

    public class NotificationManagerStereoType : ManagerStereoType
    {
    }


    public class RemotePrincipalManagerStereoType : ManagerStereoType
    {

    }


    public class PasswordServiceManagerStereoType : ManagerStereoType
    {

    }


    public class BuildToolInstallerStereoType : ManagerStereoType
    {

    }


    public class TemporaryDirectoryManagerStereoType  : ManagerStereoType
    {
    }

    public class PlatformManagerStereoType : ManagerStereoType
    {
       
    }

    public class CubeNetworkManagerStereoType : ManagerStereoType
    {

    }

    public class ParserManagerStereoType : ManagerStereoType
    {

    }


    public class OAuthManagerStereoType : ManagerStereoType
    {

    }

    public class MediaStorageManagerStereoType : ManagerStereoType
    {
        
    }

    public class CatalogSearchManagerStereoType : ManagerStereoType
    {

    }

    public class UrlManagerStereoType : ManagerStereoType
    {

    }

    public class WebCookieManagerStereoType : ManagerStereoType
    {

    }

    public class CatalogResultCacheStereoType : ManagerStereoType
    {
    }


    public class PerformanceCounterManagerStereoType : ManagerStereoType
    {

    }

    public class ChainManagerStereoType : ManagerStereoType
    {
    }



    public class AnchorSecurityManagerStereoType : ManagerStereoType
    {

    }


    public class StreamCacheManagerStereoType : ManagerStereoType
    {

    }


    /// <summary>
    /// The only ManagerStereoType subclass here that carries SyntaxSpecification.
    /// </summary>
    [SyntaxSpecification]
    public class AddressBookManagerStereoType : ManagerStereoType
    {

    }


    public class WebAuthenticationManagerStereoType : ManagerStereoType
    {

    }

    public class MailManagerStereoType : ManagerStereoType
    {
    }

    public class BuildManagerStereoType : ManagerStereoType
    {

    }


    public class SetupInstallerStereoType : ManagerStereoType
    {
    }


    public class HostActivationManagerStereoType : ManagerStereoType
    {

    }


    public class DomainAcquisitionManagerStereoType : ManagerStereoType
    {

    }

    public class SurManagerStereoType : ManagerStereoType
    {

    }


    public class PairingManagerStereoType : ManagerStereoType
    {

    }

    // OpenIdentity
    public class OpenIdentityPairingManagerStereoType : ManagerStereoType
    {
    }

    public class SuaManagerStereoType : ManagerStereoType
    {

    }


    public class TestingManagerStereoType : ManagerStereoType
    {
    }

    

    public class TaskTriggerStereoType : ManagerStereoType
    {
    }


    public class TaskSchedulerStereoType : ManagerStereoType
    {
    }

    public class TaskManagerStereoType : ManagerStereoType
    {
    }



    // Applications share the manifest cache, I could share the record by running publication consumers
    public class ManifestCacheStereoType : ManagerStereoType
    {
    }

    public class ProxyHostStereoType : ManagerStereoType
    {
    }

    public class AttachmentPresenterCacheStereoType : ManagerStereoType
    {
    }

    public class PublicationCacheStereoType : ManagerStereoType
    {

    }

    public class CredentialManagerStereoType : ManagerStereoType
    {

    }

    public class CubeFileProviderStereoType : ManagerStereoType
    {
    }

    public class NamespaceFileStoreStereoType : ManagerStereoType
    {
    }

    /// <summary>
    /// This connects  app managers with network address for remote access.
    /// </summary>
    public class ServiceBusManagerStereoType : ManagerStereoType
    {
    }


    /// <summary>
    /// Represents a base console routing node. I thought it would be necessary to provide some special boostrapping. 
    /// I would also like to plugin host level console functionality. IsConnectedTo<XRemotePackage>
    /// </summary>
    public class ConsoleManagerStereoType : ManagerStereoType
    {
        // each console creates a message namespace
    }

    /// <summary>
    /// A manager leaf like the others; the comments beside it add no members.
    /// </summary>
    public class PasswordContainerStereoType : ManagerStereoType  // this should have connection to a storage aspect , if this is in it's own namespace...
    // manages the contents of an encrypted namespace, sends open requests to remote sources and adds content to the localnamespace
    {
    }

    public class InfrastructureTemplateManagerStereoType : ManagerStereoType { }


    /// <summary>
    /// Every concrete subclass must supply Discriminator. No subclass is declared in this
    /// namespace.
    /// </summary>
    public abstract class NetworkIdentityRole : StereoType
    {
        public abstract string Discriminator { get; }
    }

    /// <summary>
    /// Abstract root of the notification types that NotificationStereoTypeSet lists, and it is
    /// itself listed there.
    /// </summary>
    public abstract class NotificationStereoType : StereoType
    {
        protected NotificationStereoType()
        {

        }
    }



    /// <summary>
    /// Abstract, with no subclass declared here. It is not among the types
    /// NotificationStereoTypeSet returns.
    /// </summary>
    public abstract class ConsoleNotificationStereoType : NotificationStereoType
    {
        protected ConsoleNotificationStereoType() { }
    }



    /// <summary>
    /// Indicates that existence of new data in a namespace.
    /// </summary>
    public class NamespaceChangeNotification : NotificationStereoType
    {
    }

    // created by the addressbook.manager
    public abstract class AddressBookChangeNotification : NotificationStereoType
    {
        protected AddressBookChangeNotification() { }
    }

    /// <summary>
    /// Represents package metadat changes for the master build.
    /// </summary>
    [SyntaxSpecification]
    public class PackageUpdateChangeNotification : NotificationStereoType
    {

    }





    
    /// <summary>
    /// Indicates that a dns-domain has been modified.
    /// </summary>
    [SyntaxSpecification]
    public class DnsZoneModifiedNotification : NotificationStereoType
    {

    }





    public class MailNotificationStereoType : NotificationStereoType
    {

    }

    /// <summary>
    /// Type set marked with GeneratorIgnore. It exposes a fixed list of notification types and
    /// holds no state.
    /// </summary>
    [GeneratorIgnore]
    public class NotificationStereoTypeSet : ITypeSet
    {
        /// <summary>
        /// Iterator: each enumeration restarts at the top and yields the same 26 types in the same
        /// order, including the abstract NotificationStereoType and AddressBookChangeNotification.
        /// </summary>
        public IEnumerable<Type> GetTypes()
        {
            yield return typeof(NotificationStereoType);
            yield return typeof(NamespaceChangeNotification);
            // The Notifications prefix resolves to QUASADEX.StereoTypes.Notifications, because
            // this code sits inside QUASADEX.StereoTypes.
            yield return typeof(Notifications.IdentityChangeNotificationStereoType);
            yield return typeof(Notifications.DefaultIdentityChangeNotificationStereoType);
            yield return typeof(Notifications.IdentityInformationChangeNotificationStereoType);
            yield return typeof(Notifications.IdentityEntryChangeNotificationStereoType);
            yield return typeof(AddressBookChangeNotification);
            yield return typeof(Notifications.AddressBookEntryChangeNotification);
            yield return typeof(Notifications.AddressBookCollectionChangeNotification);
            yield return typeof(PackageUpdateChangeNotification);
            yield return typeof(DnsZoneModifiedNotification);
            yield return typeof(Notifications.ConsoleMessageNotificationStereoType);
            yield return typeof(Notifications.ConsoleProgressNotificationStereoType);
            yield return typeof(MailNotificationStereoType);
            yield return typeof(Notifications.MailInsertedNotificationStereoType);
            yield return typeof(Notifications.MailReceivedNotificationStereoType);
            yield return typeof(Notifications.MailDeletedNotificationStereoType);
            yield return typeof(Notifications.MailMessageLoadedNotificationStereoType);
            yield return typeof(Notifications.MailSentNotificationStereoType);
            yield return typeof(Notifications.MailBoxOpenedNotificationStereoType);
            yield return typeof(Notifications.MailBoxClosedNotificationStereoType);
            yield return typeof(Notifications.MailBoxFolderChangedNotification);
            yield return typeof(Notifications.ConversationInsertedNotification);
            yield return typeof(Notifications.ConversationChangeNotification);
            yield return typeof(Notifications.UrlManagerChangeNotification);
            yield return typeof(Notifications.WorkspaceActivatedNotification);
        }
    }



    /// <summary>
    /// Base class of a node that encapsulates a local program.
    /// </summary>
    public abstract class LocalProgramStereoType : StereoType
    {
        /// <summary>
        /// Only subclasses can construct it. LocalToolProgramStereoType and
        /// LocalBuildToolProgramStereoType form a single chain beneath it.
        /// </summary>
        protected LocalProgramStereoType() { }
    }


    /// <summary>
    /// Base class of a node that encapsulates a local build tool.
    /// </summary>
    public class LocalToolProgramStereoType : LocalProgramStereoType
    {
        /// <summary>
        /// Concrete, yet it is also the base of LocalBuildToolProgramStereoType, so a check for it
        /// matches both.
        /// </summary>
        public LocalToolProgramStereoType() { }
    }



    public class LocalBuildToolProgramStereoType : LocalToolProgramStereoType
    {


    }


    public abstract class ProtocolStereoType : StereoType
    {
        protected ProtocolStereoType()
        {

        }
    }

    /// <summary>
    /// Derives from StereoType directly, not from ProtocolStereoType. With no explicit constructor,
    /// the compiler gives this abstract class a protected one.
    /// </summary>
    public abstract class SecurityProtocolStereoType : StereoType
    {
    }

    public class ConsoleProtocolStereoType : ProtocolStereoType
    {
    }

    /// <summary>
    /// Like Intent, it returns the runtime type name. Every publication kind below therefore prints
    /// as its own class name.
    /// </summary>
    public abstract class PublicationKind : StereoType
    {
        public override string ToString() => GetType().Name;
    }

    public  class OriginalDocumentPublicationKind : PublicationKind
    {
    }

    public class MicroDataPublicationKind : PublicationKind
    {
        public MicroDataPublicationKind() { }
    }

    public class KeywordPublicationKind : PublicationKind
    {
        public KeywordPublicationKind() { }
    }

    public  class EncodedPublicationKind : PublicationKind
    {
        public EncodedPublicationKind() { }
    }

    public  class ResourcePublicationKind : PublicationKind
    {
        public ResourcePublicationKind() { }
    }

    public  class ResourceInclusionKind : PublicationKind
    {
    }


    public class EncodedPublicationWithAnchorsKind : PublicationKind
    {
        public EncodedPublicationWithAnchorsKind() { }
    }


    public class KeywordIndexKind : PublicationKind
    {
        public KeywordIndexKind() { }
    }


    /// <summary>
    /// The blank line after the attribute does not detach it; SyntaxSpecification still applies to
    /// SomePublicationKind.
    /// </summary>
    [SyntaxSpecification]

    public  class SomePublicationKind : PublicationKind, IPublicationStereoType
    {
    }

    /// <summary>
    /// The manifest publication kind, makes statements about a stack's governance, identification, detection, documents, requirements, vocabularies, support and certifications
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.DomainManifestStereoType)]
    public  class DomainManifestStereoType : Intent, IPublicationStereoType
    {
    }

    /// <summary>
    /// Sealed, so no type can extend this publication kind.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.TrustListPublicationKindStereoType)]
    public sealed class TrustListPublicationKind : PublicationKind, IPublicationStereoType
    {
    }


    /// <summary>
    /// Abstract base for the two sealed namespace publication types that follow.
    /// </summary>
    public abstract class NamespacePublicationStereoType : StereoType
    {
        protected NamespacePublicationStereoType()
        {

        }
    }

    /// <summary>
    /// Represents a persona/module that describes  namespace contents. 
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.SharedFolderPublicationStereoType)]
    public sealed class SharedFolderPublicationStereoType : NamespacePublicationStereoType, IPublicationStereoType
    {
    }


    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.AddressBookPublicationStereoType)]
    public sealed class ChatPublicationStereoType : NamespacePublicationStereoType, IPublicationStereoType
    {
    }


    /// <summary>
    /// Sealed publication kind with its own SerializationSyntax identifier, like
    /// GroupMemberCertificate.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.GroupManifest)]
    public sealed class GroupManifest : PublicationKind, IPublicationStereoType
    {
    }

    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.GroupMemberCertificateStereoType)]
    public sealed class GroupMemberCertificate : PublicationKind, IPublicationStereoType
    {
    }




    /// <summary>
    /// Concrete base of the cluster manifest and cluster node ticket kinds. A check for it matches
    /// all three.
    /// </summary>
    public class CubeManifestPublicationKind : PublicationKind
    {  
        public CubeManifestPublicationKind() { }
    }

    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.CubeClusterManifestPublicationKindStereoType)]
    public class CubeClusterManifestPublicationKind : CubeManifestPublicationKind, IPublicationStereoType
    {
    }

    /// <summary>
    /// Has a SerializationSyntax identifier but no SyntaxSpecification, unlike its two cube
    /// neighbours.
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.PairingManifestPublicationKindStereoType)]
    public class PairingManifestPublicationKind : PublicationKind, IPublicationStereoType
    {
    }

    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.CubeClusterNodeTicketPublicationKindStereoType)]
    public class CubeClusterNodeTicketPublicationKind : CubeManifestPublicationKind, IPublicationStereoType
    {
    }



    /// <summary>
    /// Under ApplicationStereoType. KeyStoreSupervisorStereoType is a ManagerStereoType instead, so
    /// the two share only the ApplicationStereoType root.
    /// </summary>
    public class KeyStoreStereoType : ApplicationStereoType
    {
    }

    public class KeyStoreSupervisorStereoType : ManagerStereoType
    {
    }



    /// <summary>
    /// Abstract base for X509CertificateStereoType and ECICCertificateStereoType. It is unrelated
    /// to CertificateStatus and CertificateAuthorityStereoType.
    /// </summary>
    public abstract class CertificateStereoType  : ApplicationStereoType
    {
        protected CertificateStereoType()
        {

        }
    }

    public class X509CertificateStereoType : CertificateStereoType
    {

    }

    public class ECICCertificateStereoType : CertificateStereoType
    {
    }


    /// <summary>
    /// Abstract status root, directly under StereoType, with no subclass declared here.
    /// </summary>
    public abstract class SignatureStatus : StereoType
    {
        protected SignatureStatus() { }
    }
}
