/*
 * Declares marker types (performance counters, alerts, package, cube, credential, conversation,
 * address-book and trust stereotypes, intents and content types) that carry no behavior of their
 * own: their identity, base class, interfaces and attributes are the only information they hold.
 * The configuration part resolves the configuration provider from a static type selection or the
 * object factory. It also builds type sets that list types as flat arrays or compose them from
 * nested sets plus extra types, with controller sets layered by inheritance. A static array names
 * the conversion rule and converter types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;
using QUASADEX.StereoTypes.Abstract;
using Security;

namespace QUASADEX.StereoTypes.Diagnostics.PerformanceCounters
{
/// <summary>
/// Empty subclasses of NetworkPerformanceCounter; code that tests for that base type matches each
/// of these, while the concrete type tells which counter is meant.
/// </summary>
public class NetworkConnectionCountPerformanceCounter : NetworkPerformanceCounter { }
public class WebSessionCountPerformanceCounter : NetworkPerformanceCounter { }
public class DnsServerPerformanceCounter : NetworkPerformanceCounter { }
/// <summary>
/// The three DNS context counters derive from DnsServerPerformanceCounter, so a check against that
/// class matches them as well as DnsServerPerformanceCounter itself.
/// </summary>
public class DnsServerContextsCompletedCounter : DnsServerPerformanceCounter { }
public class DnsServerContextsFailedCounter : DnsServerPerformanceCounter { }
public class DnsServerContextsUnrespondedCounter : DnsServerPerformanceCounter { }
}

namespace QUASADEX.StereoTypes.Diagnostics.Alerts
{
/// <summary>
/// Abstract, so only NetworkCommunicationSessionLostAlert can be instantiated from this branch;
/// type checks against the base catch any later subclasses.
/// </summary>
public abstract class NetworkCommunicationAlert : AlertStereoType { }
public class NetworkCommunicationSessionLostAlert : NetworkCommunicationAlert { }
}

namespace QUASADEX.StereoTypes.Deployment
{
/// <summary>
/// All three package stereotypes implement both IPackageStereoType and IPublicationStereoType, but
/// their attributes differ: this one has only a serialization syntax, the compendium only a syntax
/// specification, the service package both.
/// </summary>
[SerializationSyntaxAttribute(SyntaxIdentifier.GeneralPackageStereoType)]
public class GeneralPackageStereoType : StereoType, IPackageStereoType, IPublicationStereoType { }
[SyntaxSpecification]
public class PackageCompendiumStereoType : StereoType, IPackageStereoType, IPublicationStereoType { }
[SyntaxSpecification]
[SerializationSyntaxAttribute(SyntaxIdentifier.ServicePackageStereoType)]
public class ServicePackageStereoType : StereoType, IPackageStereoType, IPublicationStereoType { }
}

namespace QUASADEX.StereoTypes.Cube
{
/// <summary>
/// Default and Singular node kinds are sealed while Super is not, so only CubeSuperNodeKind can be
/// further specialized; all three pass a check for CubeNodeKindAdapterRequired.
/// </summary>
public abstract class CubeClusterNodeKind { }
public abstract class CubeNodeKindAdapterRequired : CubeClusterNodeKind { }
public sealed class CubeDefaultNodeKind : CubeNodeKindAdapterRequired { }
public class CubeSuperNodeKind : CubeNodeKindAdapterRequired { }
public sealed class CubeSingularNodeKind : CubeNodeKindAdapterRequired { }
public class CubeClusterProviderStereoType : StereoType { }
public class CubeStreamForwardingProxyStereoType : StereoType { }
public class CubeStreamForwardingStubStereoType : StereoType { }
}

namespace QUASADEX.StereoTypes.Credentials
{
/// <summary>
/// Abstract base for the three protection choices; each concrete one carries SyntaxSpecification.
/// </summary>
public abstract class CredentialProtectionStereoType : StereoType { }
[SyntaxSpecification]
public class CurrentUserProtectionStereoType : CredentialProtectionStereoType { }
[SyntaxSpecification]
public class LocalMachineProtectionStereoType : CredentialProtectionStereoType { }
[SyntaxSpecification]
public class CmsProtectionStereoType : CredentialProtectionStereoType { }
}

namespace QUASADEX.StereoTypes.Conversation
{
[SyntaxSpecification]
public class AccountingTransferStereoType : InvitationStereoType { }
public class ConversationCatalogStereoType : ManagerStereoType { }
public class ConversationChannelStereoType : StereoType { }
[SyntaxSpecification]
public class ConversationItemStereoType : StereoType { }
/// <summary>
/// Abstract, so a participant is always one of the inviter, recipient or sender subclasses.
/// </summary>
public abstract class ConversationParticipantStereoType : StereoType { }
public class ConversationInviterStereoType : ConversationParticipantStereoType { }
public class ConversationRecipientStereoType : ConversationParticipantStereoType { }
public class ConversationSenderStereoType : ConversationParticipantStereoType { }
/// <summary>
/// Every conversation publication kind is also an IPublicationStereoType through this base;
/// invitation and termination are grouped under the primary subclass, the rest derive from this
/// class directly.
/// </summary>
public abstract class ConversationPublicationKind : PublicationKind, IPublicationStereoType { }
public abstract class ConversationPrimaryPublicationKind : ConversationPublicationKind { }
[SerializationSyntaxAttribute(SyntaxIdentifier.ConversationInvitationPublicationKind)]
public sealed class ConversationInvitationPublicationKind : ConversationPrimaryPublicationKind { }
[SerializationSyntaxAttribute(SyntaxIdentifier.ConversationTerminationPublicationKind)]
public sealed class ConversationTerminationPublicationKind : ConversationPrimaryPublicationKind { }
[SyntaxSpecification]
[SerializationSyntaxAttribute(SyntaxIdentifier.ConversationAnnotationPublicationKind)]
public sealed class ConversationAnnotationPublicationKind : ConversationPublicationKind { }
/// <summary>
/// Status, mail message and funds transfer kinds carry no attributes, unlike the invitation,
/// termination, annotation and private-state kinds.
/// </summary>
public sealed class ConversationStatusPublicationKind : ConversationPublicationKind { }
[SerializationSyntaxAttribute(SyntaxIdentifier.ConversationPrivateStatePublicationKind)]
public sealed class ConversationPrivateStatePublicationKind : ConversationPublicationKind { }
public sealed class ConversationMailMessagePublicationKind : ConversationPublicationKind { }
public sealed class ConversationFundsTransferPublicationKind : ConversationPublicationKind { }
public abstract class InvitationStereoType : StereoType { }
}

namespace QUASADEX.StereoTypes.AddressBook
{
public abstract class AddressBookStereoType : StereoType { }
/// <summary>
/// Not sealed, unlike the email and host entry kinds below, so a plain AddressBookEntryStereoType
/// can stand on its own as well as serve as their base.
/// </summary>
[SyntaxSpecification]
public class AddressBookEntryStereoType : AddressBookStereoType { }
public sealed class EmailAddressEntryStereoType : AddressBookEntryStereoType { }
public sealed class HostAddressEntryStereoType : AddressBookEntryStereoType { }
}

namespace QUASADEX.StereoTypes.Trust
{
public class IsSignerOf : Intent { }
[SyntaxSpecification][SerializationSyntaxAttribute(SyntaxIdentifier.FullKeyTrust)]
public class FullKeyTrust : Intent { }
public class ExplicitKeyLoading : Intent { }
public class AcceptPublication : Intent { }
[SyntaxSpecification][SerializationSyntaxAttribute(SyntaxIdentifier.CubeClusterManifest)]
public class CubeClusterManifest : Intent { }
[SerializationSyntaxAttribute(SyntaxIdentifier.MailSubmitIntent)]
public class MailSubmitIntent : Intent { }
/// <summary>
/// TrustCoercion is placed on the abstract base, and Persona and Device below inherit from it;
/// whether the attribute reaches them depends on its AttributeUsage, which is not visible here.
/// </summary>
[TrustCoercion]
public abstract class CertificateUsage : Intent { }
[SerializationSyntaxAttribute(SyntaxIdentifier.PersonaUsage)]
[SyntaxSpecification]
public class Persona : CertificateUsage { }
[SerializationSyntaxAttribute(SyntaxIdentifier.DeviceUsage)]
[SyntaxSpecification]
public class Device : CertificateUsage { }
[SyntaxSpecification]
[SerializationSyntaxAttribute(SyntaxIdentifier.NavigateIntent)]
public class NavigateIntent : Intent { }
[SyntaxSpecification]
[SerializationSyntaxAttribute(SyntaxIdentifier.PresentationPackageIntent)]
public class PresentationPackageIntent : Intent { }
[SyntaxSpecification]
[SerializationSyntaxAttribute(SyntaxIdentifier.KeyStoreManagerIntent)]
public class KeyStoreManagerIntent : Intent { }
/// <summary>
/// IntentWithPrincipalSubject is implemented by AcceptDevice, AcceptPrincipal and
/// GeneralImpersonation; AcceptPrincipal alone also implements IDomainEvidenceRequired.
/// </summary>
public class AcceptDevice : Intent, IntentWithPrincipalSubject { }
[SyntaxSpecification]
public class AcceptPrincipal : Intent, IntentWithPrincipalSubject, IDomainEvidenceRequired { }
[SyntaxSpecification]
public class AccountingSchemeMembershipSigner : Intent { }
[SerializationSyntaxAttribute(SyntaxIdentifier.ContingentManifestSigning)]
[SyntaxSpecification("\r\n        [\r\n            '(' general-string . DomainName = MakeString($) . ')'\r\n        ]\r\n    ")]
public class ContingentManifestSigning : DomainIntent
{
public ContingentManifestSigning() { }
public ContingentManifestSigning(string name) { DomainName = name; }
/// <summary>
/// Copies only DomainName from any DomainIntent, whatever its concrete type, so converting for
/// example an IsOperatorOf keeps the domain and nothing else.
/// </summary>
public ContingentManifestSigning(DomainIntent other) { DomainName = other.DomainName; }
}
[SerializationSyntaxAttribute(SyntaxIdentifier.DomainAuthority)]
[SyntaxSpecification]
public class DomainAuthority : DomainIntent
{
public DomainAuthority() { }
public DomainAuthority(string name) { DomainName = name; }
}
/// <summary>
/// Has only a string constructor, so unlike most DomainIntent types here it cannot be created
/// through a parameterless constructor such as Activator.CreateInstance(Type) uses.
/// </summary>
public class DomainManifestSigning : DomainIntent
{
public DomainManifestSigning(string name) { DomainName = name; }
}
[SyntaxSpecification]
public sealed class Freshness : DomainIntent
{
public Freshness() { }
public Freshness(string domain) { DomainName = domain; }
}
[SerializationSyntaxAttribute(SyntaxIdentifier.GeneralDelegation)]
[SyntaxSpecification]
public sealed class GeneralDelegation : Intent { }
[SyntaxSpecification]
public class GeneralImpersonation : Intent, IntentWithPrincipalSubject { }
/// <summary>
/// Like DomainManifestSigning, offers only the string constructor.
/// </summary>
public class IsAuthorityOf : DomainIntent
{
public IsAuthorityOf(string domain) { DomainName = domain; }
}
public sealed class IsImplicitChildOf : DomainIntent
{
public IsImplicitChildOf() { }
/// <summary>
/// Same copy pattern as ContingentManifestSigning: the domain name is taken over from another
/// DomainIntent.
/// </summary>
public IsImplicitChildOf(DomainIntent other) { DomainName = other.DomainName; }
public IsImplicitChildOf(string name) { DomainName = name; }
}
[SerializationSyntaxAttribute(SyntaxIdentifier.IsNameOf)]
[SyntaxSpecification]
public class IsNameOf : DomainIntent, INameIntent, IFreshnessStereoType
{
public IsNameOf() { }
public IsNameOf(string name) { DomainName = name; }
}
public class IsNameSigner : Intent, INameIntent, IFreshnessStereoType { }
[SerializationSyntaxAttribute(SyntaxIdentifier.IsOperatorOf)]
[SyntaxSpecification("\r\n        [\r\n            '(' general-string . DomainName = MakeString($) . ')'\r\n        ]\r\n    ")]
public class IsOperatorOf : DomainIntent
{
public IsOperatorOf() { }
/// <summary>
/// Chains to the parameterless constructor first, so anything added there runs before DomainName is
/// assigned.
/// </summary>
public IsOperatorOf(string name) : this() { DomainName = name; }
public IsOperatorOf(DomainIntent other) : this() { DomainName = other.DomainName; }
}
[SyntaxSpecification]
public class PackagePublishing : Intent, IRequireRefreshIntent, IFreshnessStereoType { }
public class PersonaInformationSigner : Intent
{
/// <summary>
/// Get-only, so it is fixed once the constructor assigns it; the constructor does not check the
/// subject for null.
/// </summary>
public ISecurityPrincipal InformationSubject { get; }
public PersonaInformationSigner(ISecurityPrincipal subject) { InformationSubject = subject; }
}
[SyntaxSpecification]
public class SessionManifestSigner : Intent { }
[SerializationSyntaxAttribute(SyntaxIdentifier.TrustListSigner)]
[SyntaxSpecification("\r\n        [ \r\n            dotted-string . DomainName = MakeString($) .\r\n        ]\r\n    ")]
public class TrustListSigner : DomainIntent, IFreshnessStereoType
{
public TrustListSigner() { }
public TrustListSigner(string dname) { DomainName = dname; }
}
[SyntaxSpecification]
public class ZoneManifestSigning : DomainIntent { }
}

namespace QUASADEX.StereoTypes.Accounting
{
/// <summary>
/// The MimeType attribute gives each content type its media type string; only
/// AccountingTransferContentType also declares a file extension.
/// </summary>
[MimeType("application/quasadex-1953")]
public class AccountingBlock1953ContentType : ContentType { }
[MimeType("application/quasadex-1954")]
public class Minter1954ContentType : ContentType { }
[MimeType("application/quasadex-2140"), FileExtension(".vxcm")]
public class AccountingTransferContentType : ContentType { }
}

namespace QUASADEX.Configuration
{
public static class ConfigurationProviderFactory
{
/// <summary>
/// Process-wide static selection shared by all callers; setting it changes what every later read of
/// Current returns.
/// </summary>
public static Type SelectedType { get; set; }
/// <summary>
/// Evaluated on each read, so with SelectedType set every access builds a new provider instance;
/// callers that need one instance should keep the reference.
/// </summary>
public static IConfigurationProvider Current => GetCurrentProvider();
static IConfigurationProvider GetCurrentProvider()
{
IConfigurationProvider provider = null;
// Activator.CreateInstance needs a public parameterless constructor; a type that does not
// implement IConfigurationProvider yields null through the as-cast and falls through to the object
// factory lookup.
if (SelectedType != null) provider = Activator.CreateInstance(SelectedType) as IConfigurationProvider;
if (provider == null) ObjectFactory.TryGetService<IConfigurationProvider>(out provider);
// Reached when neither source produced a provider; the type name is appended only when
// SelectedType was set, because concatenating the null branch adds nothing to the message.
if (provider == null) throw new InvalidOperationException("E2973-11: configuration provider" + (SelectedType == null ? null : " " + StringExtensions.SQLIDQuote(SelectedType.Name)) + " unavailable.");
return provider;
}
}
public abstract class ControllerTypeSet : ICompositeTypeSet
{
/// <summary>
/// Default yields no nested sets, so GetTypes then returns just the additional types.
/// </summary>
public virtual IEnumerable<ITypeSet> GetTypeSets() { yield break; }
/// <summary>
/// Union removes duplicates and keeps the first occurrence, so nested-set types come first and an
/// additional type already present is not repeated; an empty base set with nine additional types
/// yields those nine.
/// </summary>
public IEnumerable<Type> GetTypes() { return GetTypeSets().SelectMany(e => e.GetTypes()).Union(GetAdditionalTypes()); }
public virtual IEnumerable<Type> GetAdditionalTypes() { yield break; }
}
/// <summary>
/// Extends the minimal set, so its additional types are the nine minimal controller interfaces
/// followed by the 24 listed here.
/// </summary>
[ObjectFactory(-1)]
public class DatabaseControllerTypeSet : MinimalControllerTypeSet
{
public override IEnumerable<Type> GetAdditionalTypes()
{
// Yielding the base list first keeps the minimal controllers in the result and puts them ahead of
// the database-level ones.
foreach (var t in base.GetAdditionalTypes()) yield return t;
yield return typeof(ICacheController);
yield return typeof(IClientController);
yield return typeof(IConversationController);
yield return typeof(ICredentialController);
yield return typeof(ICubeController);
yield return typeof(ICubeNetworkController);
yield return typeof(IDatabaseController);
yield return typeof(IIdentityController);
yield return typeof(IKeyStoreController);
yield return typeof(ILogController);
yield return typeof(IMacroController);
yield return typeof(IMailController);
yield return typeof(INamespaceController);
yield return typeof(INestingController);
yield return typeof(INetworkController);
yield return typeof(IPrintController);
yield return typeof(IPublicationController);
yield return typeof(ISecurityController);
yield return typeof(IServerController);
yield return typeof(IStorageController);
yield return typeof(ITaskController);
yield return typeof(ITrustController);
yield return typeof(IUrlController);
yield return typeof(IWebController);
}
}
[ObjectFactory(0)]
public class MinimalControllerTypeSet : ControllerTypeSet, IMinimalControllerTypeSet
{
/// <summary>
/// Overrides the empty default, giving nine controller interfaces; no nested type sets are added,
/// so GetTypes returns exactly these.
/// </summary>
public override IEnumerable<Type> GetAdditionalTypes()
{
yield return typeof(ISequenceController);
yield return typeof(IDiagnoseController);
yield return typeof(IInstallController);
yield return typeof(ISessionController);
yield return typeof(IContentTypeController);
yield return typeof(INotificationController);
yield return typeof(IParserController);
yield return typeof(IAssetController);
yield return typeof(IHelpController);
}
}
}

namespace QUASADEX.Configuration.InterfaceTypeSets
{
public class ConversationParticipantSerializationTypeSet : ITypeSet
{
/// <summary>
/// A flat set: GetTypes returns the shared static array directly, so callers should not cast it
/// back to an array and change it.
/// </summary>
static readonly Type[] _types = { typeof(QUASADEX.Commands.Conversation.Results.ConversationParticipantStatusCollection), typeof(QUASADEX.Commands.Conversation.Results.ConversationChannelSpecifier) };
public IEnumerable<Type> GetTypes() => _types;
}
/// <summary>
/// Has no access modifier, so it is internal to its assembly, unlike the public sets around it.
/// </summary>
class FrontendProxyInterfaceTypeSet : ICompositeTypeSet
{
static readonly Type[] _types = { typeof(QUASADEX.Commands.Server.Proxy.ProxyDataRequest), typeof(QUASADEX.Commands.Server.Proxy.ProxyDataResponse) };
/// <summary>
/// Delegates to CompositeTypeSetHelper, passing itself so the helper can reach GetTypeSets and
/// GetAdditionalTypes through the interface.
/// </summary>
public IEnumerable<Type> GetTypes() => CompositeTypeSetHelper.GetAllTypes(this);
/// <summary>
/// The nested session authentication set itself nests session initiation, which nests the minimal
/// command set, so this set reaches three levels below it.
/// </summary>
public IEnumerable<ITypeSet> GetTypeSets() { yield return new SessionAuthenticationInterfaceTypeSet(); }
public IEnumerable<Type> GetAdditionalTypes() => _types;
}
public class LogDataTypeSet : ITypeSet
{
static readonly Type[] _types = { typeof(QUASADEX.Commands.Logging.LogItem), typeof(QUASADEX.Commands.Logging.LogItemBody), typeof(QUASADEX.Commands.Logging.LogItemCollection), typeof(QUASADEX.Commands.Logging.LogItemRendering), typeof(QUASADEX.Commands.Logging.LogItemDefaultRendering), typeof(QUASADEX.Commands.Logging.LogItemCompactRendering), typeof(QUASADEX.Commands.Logging.LogItemExtendedRendering) };
public IEnumerable<Type> GetTypes() => _types;
}
public class SecurityInterfaceTypeSet : ICompositeTypeSet
{
/// <summary>
/// Instance fields, unlike the static arrays of the other sets, so each new
/// SecurityInterfaceTypeSet allocates its own three arrays.
/// </summary>
readonly Type[] _contenttypes = { typeof(QUASADEX.ContentTypes.Security.SecurityRemotingProtocolContentType) };
readonly Type[] _commandtypes = { typeof(QUASADEX.Commands.Security.Remoting.RemoteKeyStoreOpenCommand), typeof(QUASADEX.Commands.Security.Remoting.RemoteKeyStoreTransactCommand), typeof(QUASADEX.Commands.Security.Remoting.RemoteKeyStoreCloseCommand) };
readonly Type[] _resulttypes = { typeof(QUASADEX.Commands.Security.Remoting.RemoteKeyStoreReference), typeof(QUASADEX.Commands.Security.Remoting.RemoteKeyStoreTransactResult) };
public IEnumerable<Type> GetTypes() => CompositeTypeSetHelper.GetAllTypes(this);
/// <summary>
/// Session initiation is yielded directly and also again inside the session authentication set, so
/// it is reached twice through this set.
/// </summary>
public IEnumerable<ITypeSet> GetTypeSets() { yield return new SessionInitiationCommandTypeSet(); yield return new SessionAuthenticationInterfaceTypeSet(); }
/// <summary>
/// Order of the additional types is commands, then results, then the content type.
/// </summary>
public IEnumerable<Type> GetAdditionalTypes() => _commandtypes.Concat(_resulttypes).Concat(_contenttypes);
}
public class SessionAuthenticationInterfaceTypeSet : ICompositeTypeSet
{
static readonly Type[] _types = { typeof(QUASADEX.Commands.Security.Credentials.CredentialOpenCommand), typeof(QUASADEX.Commands.Security.Credentials.CredentialOpenResult), typeof(QUASADEX.Commands.Security.Credentials.CredentialOpenParameter), typeof(QUASADEX.Commands.Security.Credentials.CredentialUserIndication), typeof(QUASADEX.Commands.Security.Credentials.CredentialAcquireCommand), typeof(QUASADEX.Commands.Security.Credentials.CredentialOpenParameter), typeof(QUASADEX.Commands.Security.Credentials.CredentialPasswordChallengeRequest), typeof(QUASADEX.Commands.Security.Credentials.CredentialPasswordVerifyRequest), typeof(QUASADEX.Commands.Security.Credentials.CredentialActivateOptionsRequest), typeof(QUASADEX.Commands.Security.Credentials.CredentialActivateBeginRequest), typeof(QUASADEX.Commands.Security.Credentials.CredentialActivateConfirmRequest), typeof(QUASADEX.Commands.Security.Credentials.CredentialSessionCommitmentRequest), typeof(QUASADEX.Commands.Security.Credentials.CredentialTokenVerifyRequest), typeof(QUASADEX.Commands.Security.Credentials.CredentialStatusCode), typeof(QUASADEX.Commands.Security.Credentials.CredentialPasswordNotAcceptedIndication), typeof(QUASADEX.Commands.Security.Credentials.CredentialActivationCodeSupportedIndication), typeof(QUASADEX.Commands.Security.Credentials.CredentialActivationCodeSubmittedIndication), typeof(QUASADEX.Commands.Security.Credentials.CredentialActivationCodeNotAcceptedIndication), typeof(QUASADEX.Commands.Identity.Results.IdentityPairingSessionResult), typeof(QUASADEX.ContentTypes.Manifest.SessionAuthenticationDataContentType) };
public IEnumerable<Type> GetTypes() => CompositeTypeSetHelper.GetAllTypes(this);
/// <summary>
/// Each enumeration creates a new nested set instance.
/// </summary>
public IEnumerable<ITypeSet> GetTypeSets() { yield return new SessionInitiationCommandTypeSet(); }
public IEnumerable<Type> GetAdditionalTypes() => _types;
}
public class SessionInitiationCommandTypeSet : ICompositeTypeSet
{
static readonly Type[] _types = { typeof(ObjectState), typeof(QUASADEX.Commands.Session.SessionStatusCommand), typeof(QUASADEX.Commands.Session.SessionStatusResult), typeof(QUASADEX.Commands.Install.InstallListCommand), typeof(QUASADEX.Commands.Install.ComponentResult), typeof(QUASADEX.Commands.Install.ComponentResultCollection), typeof(QUASADEX.RuntimeTypes.PartialTypeReference), typeof(QUASADEX.Commands.Session.SessionAuthenticateCommand), typeof(QUASADEX.Commands.Session.SessionAuthenticateResult), typeof(QUASADEX.Commands.Session.SessionTerminator), typeof(QUASADEX.Commands.Session.SessionExitCommand), typeof(QUASADEX.Interfaces.IIdentityReference), typeof(QUASADEX.Commands.Identity.IdentityReference), typeof(QUASADEX.Commands.Content.Specifiers.BinaryContentSpecifier), typeof(QUASADEX.Commands.Content.Specifiers.TextContentSpecifier), typeof(QUASADEX.Commands.Content.Specifiers.XmlContentSpecifier), typeof(ContentType), typeof(QUASADEX.ContentTypes.TextContentType), typeof(QUASADEX.ContentTypes.Text.XmlContentType), typeof(QUASADEX.ContentTypes.Text.HtmlContentType), typeof(QUASADEX.ContentTypes.Security.ECICertificateContentType), typeof(QUASADEX.ContentTypes.UnspecifiedContentType), typeof(QUASADEX.StereoTypes.Sessions.SessionTerminationReason), typeof(QUASADEX.StereoTypes.Sessions.SessionDisconnectReason), typeof(QUASADEX.StereoTypes.Sessions.ExecutionTargetTerminatesReason) };
public IEnumerable<Type> GetTypes() => CompositeTypeSetHelper.GetAllTypes(this);
/// <summary>
/// Bottom of the session chain: reaches the minimal command type set in the CommandTypeSets
/// namespace.
/// </summary>
public IEnumerable<ITypeSet> GetTypeSets() { yield return new QUASADEX.Configuration.CommandTypeSets.MinimalCommandTypeSet(); }
public IEnumerable<Type> GetAdditionalTypes() => _types;
}
public class TableRenderingInterfaceTypeSet : ITypeSet
{
/// <summary>
/// ContentType and HtmlContentType also appear in the session initiation set, so a consumer
/// combining both sets sees them twice unless it removes duplicates.
/// </summary>
static readonly Type[] _types = { typeof(QUASADEX.Language.Syntax.KeyValuePairSyntax), typeof(QUASADEX.Commands.Workspace.ActionCommandPresentation), typeof(QUASADEX.Commands.Workspace.ActionCommandDescriptor), typeof(QUASADEX.Commands.Database.ColumnDescriptor), typeof(QUASADEX.Commands.Database.Parameters.TableRenderingControlData), typeof(QUASADEX.Commands.Content.Specifiers.HtmlContentSpecifier), typeof(ContentType), typeof(QUASADEX.ContentTypes.Text.HtmlContentType) };
public IEnumerable<Type> GetTypes() => _types;
}
public class VolumeMetadataTypeSet : ICompositeTypeSet
{
/// <summary>
/// Instance array like the security set; the stream locator types come from the nested set rather
/// than being listed here.
/// </summary>
readonly Type[] _types = { typeof(QUASADEX.Commands.Storage.Volumes.VolumeUpdateDescriptor), typeof(QUASADEX.Commands.Storage.Volumes.VolumeUpdateRange) };
public IEnumerable<Type> GetAdditionalTypes() => _types;
public IEnumerable<Type> GetTypes() => CompositeTypeSetHelper.GetAllTypes(this);
public IEnumerable<ITypeSet> GetTypeSets() { yield return new QUASADEX.Commands.Storage.StreamLocatorTypeSet(); }
}
}

namespace QUASADEX.Configuration.Components
{
class QUASADEX_COMMON_ConversionRules
{
/// <summary>
/// Includes the open generic types AssetIdentifierToRConversionRule&lt;&gt; and
/// CollectionRecordSource&lt;&gt;, which must be closed with type arguments before an instance can
/// be created.
/// </summary>
static readonly Type[] _types = new Type[]
{
typeof(QUASADEX.Converter.Rules.AssetIdentifierMultiExtractionRule),
typeof(QUASADEX.Converter.Rules.VariableExtractionConversionRule),
typeof(QUASADEX.Converter.Rules.CommandExecuteRule),
typeof(QUASADEX.Converter.Rules.LongToObjectReferenceConversionRule),
typeof(QUASADEX.Converter.Rules.ObjectReferenceDereferencingRule),
typeof(QUASADEX.Converter.Rules.ByteArrayToCertificateConversionRule),
typeof(QUASADEX.Converter.Rules.UriToEndPointConversionRule),
typeof(QUASADEX.Converter.Rules.AssetIdentifierToRConversionRule<>),
typeof(QUASADEX.Converter.Rules.StringToUriConversionRule),
typeof(QUASADEX.Converter.Rules.ResourceContentConversionRule),
typeof(QUASADEX.Converter.CommandResultConverter),
typeof(QUASADEX.Converter.ActionCommandFactory),
typeof(QUASADEX.Converter.JsonInitializerEncoder),
typeof(QUASADEX.Converter.ToHtmlConverterBase),
typeof(QUASADEX.Converter.PropertyRecordSource),
typeof(QUASADEX.Converter.CollectionRecordSource<>),
};
}
}
