/*
 * Gathers the core command vocabulary: twelve nested type sets, plus three static arrays of
 * stereotype, session and command types interleaved with the types of three further sets.
 * GetTypeSets names the nested sets, GetAdditionalTypes yields the loose types, and GetTypes
 * passes the whole object to CompositeTypeSetHelper.GetAllTypes, which combines the two. Both
 * iterator methods are lazy and create fresh set instances on every enumeration. The three arrays
 * are static and read-only, so they are built once and shared by every instance.
 */
namespace QUASADEX.Configuration.CommandTypeSets
{

    /// <summary>Composes the basic command type sets together with their additional types.</summary>
    [Common.GeneratorIgnore]
    public class BasicCommandTypeSet : Common.ICompositeTypeSet, Common.ITypeSet
    {
        /// <summary>
        /// Identifier interfaces, specifiers, status and state types, and the stereotypes,
        /// including persona, certificate, address book and mail relay ones. GetAdditionalTypes
        /// yields this group first, so a type's position here fixes its position in that sequence.
        /// ObjectState has no namespace prefix and resolves from
        /// QUASADEX.Configuration.CommandTypeSets or from an enclosing namespace.
        /// </summary>
        private static readonly System.Type[] _stereoTypes = new System.Type[]
        {
            typeof(QUASADEX.Commands.Catalog.IQualifier),
            typeof(QUASADEX.Interfaces.IAssetOrVariableIdentifier),
            typeof(QUASADEX.Interfaces.IAssetIdentifier),
            typeof(QUASADEX.Interfaces.IVariableIdentifier),
            typeof(QUASADEX.Commands.Specifier),
            typeof(QUASADEX.Commands.Session.HandleSpecifier),
            typeof(QUASADEX.Commands.Session.InterfaceSpecifier),
            typeof(QUASADEX.Commands.Identifiers.AssemblySpecifier),
            typeof(QUASADEX.Commands.Identifiers.ComponentSpecifier),
            typeof(QUASADEX.Language.TypeSets.CommandTypeDescriptor),
            typeof(QUASADEX.Commands.CommandStatusCode),
            typeof(ObjectState),
            typeof(QUASADEX.Commands.Routing.RouterLevel),
            typeof(QUASADEX.Interfaces.IPublicationStereoType),
            typeof(QUASADEX.StereoTypes.Abstract.ISelectableStereoType),
            typeof(QUASADEX.StereoTypes.UnspecifiedStereoType),
            typeof(QUASADEX.StereoTypes.MacroStereoType),
            typeof(QUASADEX.StereoTypes.ServerStereoType),
            typeof(QUASADEX.StereoTypes.PrincipalStereoType),
            typeof(QUASADEX.StereoTypes.SessionManagerStereoType),
            typeof(QUASADEX.StereoTypes.PublicationRecordStereoType),
            typeof(QUASADEX.StereoTypes.RouterStereoType),
            typeof(QUASADEX.StereoTypes.Language.StringValueStereoType),
            typeof(QUASADEX.StereoTypes.WorkspaceManagerStereoType),
            typeof(QUASADEX.StereoTypes.PersonaInformation),
            typeof(QUASADEX.StereoTypes.Information.PersonaCommonNameInformation),
            typeof(QUASADEX.StereoTypes.Information.PersonaDescriptionInformation),
            typeof(QUASADEX.StereoTypes.Information.PersonaPresenceInformation),
            typeof(QUASADEX.StereoTypes.Information.ServiceCredentialInformation),
            typeof(QUASADEX.StereoTypes.Information.MailRelaySettingsInformation),
            typeof(QUASADEX.StereoTypes.Information.PublicKeyCertificateInformation),
            typeof(QUASADEX.StereoTypes.NamespaceObjectStereoType),
            typeof(QUASADEX.StereoTypes.DirectoryStereoType),
            typeof(QUASADEX.StereoTypes.FileStereoType),
            typeof(QUASADEX.StereoTypes.UnknownNamespaceElementStereoType),
            typeof(QUASADEX.Interfaces.IIdentityReference),
            typeof(QUASADEX.StereoTypes.CertificateFresh),
            typeof(QUASADEX.StereoTypes.CertificateRevoked),
            typeof(QUASADEX.StereoTypes.CertificateCompromised),
            typeof(QUASADEX.StereoTypes.CertificateDisabled),
            typeof(QUASADEX.StereoTypes.CertificateNotFound),
            typeof(QUASADEX.StereoTypes.ApplicationTargetPlatform),
            typeof(QUASADEX.StereoTypes.AddressBookManagerStereoType),
            typeof(QUASADEX.StereoTypes.AddressBook.AddressBookStereoType),
            typeof(QUASADEX.StereoTypes.AddressBook.AddressBookEntryStereoType),
            typeof(QUASADEX.StereoTypes.AddressBook.EmailAddressEntryStereoType),
            typeof(QUASADEX.StereoTypes.AddressBook.HostAddressEntryStereoType),
            typeof(QUASADEX.StereoTypes.Mail.MailRelayMethodStereoType),
            typeof(QUASADEX.StereoTypes.Mail.InternetMailRelayMethodStereoType),
            typeof(QUASADEX.StereoTypes.Mail.CubeMailRelayMethodStereoType)
        };

        /// <summary>
        /// Session conditions, the command message, request and result types, session results and
        /// handles, and the specifiers they carry. GetAdditionalTypes yields this group fourth,
        /// after the error and language command types. CatalogSpecifier is listed here and again in
        /// _commandTypes, and GetAdditionalTypes does not drop repeats, so it appears twice in that
        /// method's output.
        /// </summary>
        private static readonly System.Type[] _sessionTypes = new System.Type[]
        {
            typeof(QUASADEX.Commands.Session.SessionCondition),
            typeof(QUASADEX.Commands.Session.SessionIsAuthenticatedCondition),
            typeof(QUASADEX.Commands.Session.SessionIsTrustedNameCondition),
            typeof(QUASADEX.Commands.Session.SessionIsAnnouncedCondition),
            typeof(QUASADEX.Commands.Session.SessionHasRootNamespaceCondition),
            typeof(QUASADEX.Commands.Session.SessionHasWorkspaceCondition),
            typeof(QUASADEX.Commands.AssetIdentifier),
            typeof(QUASADEX.Commands.Identity.IdentityReference),
            typeof(QUASADEX.Interfaces.ISupportBasicCredentials),
            typeof(QUASADEX.Commands.CommandMessage),
            typeof(QUASADEX.Commands.CommandRequest),
            typeof(QUASADEX.Commands.CommandResult),
            typeof(QUASADEX.Commands.Session.SessionAnnounceMessage),
            typeof(QUASADEX.Commands.Session.SessionAuthenticateCommand),
            typeof(QUASADEX.Commands.Session.SessionAuthenticateResult),
            typeof(QUASADEX.Commands.Session.SessionIdentifierSearchArgument),
            typeof(QUASADEX.Commands.Session.SessionStatusResult),
            typeof(QUASADEX.Commands.Session.SessionStatusResultCollection),
            typeof(QUASADEX.Commands.Session.SessionTerminator),
            typeof(QUASADEX.Commands.Session.SessionHandleResult),
            typeof(QUASADEX.Commands.Session.SessionHandleResultCollection),
            typeof(QUASADEX.Commands.Session.SessionHandleDescriptor),
            typeof(QUASADEX.Commands.ContentSpecifier),
            typeof(QUASADEX.Commands.CommandTemplate),
            typeof(QUASADEX.Commands.Security.AccessControlEntry),
            typeof(QUASADEX.Commands.Security.AccessControlSpecifier),
            typeof(QUASADEX.Commands.Namespace.NamespacePathSpecifier),
            typeof(QUASADEX.Commands.Catalog.CatalogSpecifier),
            typeof(QUASADEX.Commands.Identity.IdentitySpecifier),
            typeof(QUASADEX.Commands.Database.DatabaseSpecifier)
        };

        /// <summary>
        /// Encryption, signature status, network endpoint, routing, control-flow, parser, asset,
        /// logging, install, credential, service specifier, platform directory, resolution scope
        /// and gather types, yielded last. SignatureStatus, NoSignature, ValidSignature and
        /// PublicationDescriptor also appear in CatalogCommandTypeSet. InstallCommand,
        /// InstallListCommand and InstallPlatformCommand also appear in InstallCommandTypeSet. Code
        /// that takes the union of these sets therefore meets them more than once.
        /// </summary>
        private static readonly System.Type[] _commandTypes = new System.Type[]
        {
            typeof(QUASADEX.Commands.Security.EncryptionCreateCommand),
            typeof(QUASADEX.Commands.Security.EncryptionCryptogram),
            typeof(QUASADEX.Commands.Security.EncryptionResult),
            typeof(QUASADEX.StereoTypes.SignatureStatus),
            typeof(QUASADEX.StereoTypes.NoSignature),
            typeof(QUASADEX.StereoTypes.ValidSignature),
            typeof(QUASADEX.StereoTypes.SignaturesPresent),
            typeof(QUASADEX.StereoTypes.UnvalidatedSignature),
            typeof(QUASADEX.Commands.NetworkEndPointDescriptor),
            typeof(QUASADEX.Commands.Network.InternetEndPointDescriptor),
            typeof(QUASADEX.Commands.Network.Descriptors.TcpEndPointDescriptor),
            typeof(QUASADEX.Commands.Network.Descriptors.SmtpEndPointDescriptor),
            typeof(QUASADEX.Commands.Network.Descriptors.Pop3EndPointDescriptor),
            typeof(QUASADEX.Commands.Network.UrlEndPointDescriptor),
            typeof(QUASADEX.Commands.Network.Descriptors.UdpEndPointDescriptor),
            typeof(QUASADEX.Commands.Network.PipeEndPointDescriptor),
            typeof(QUASADEX.Commands.Routing.TargetRoutingInfo),
            typeof(QUASADEX.Commands.Routing.Results.RouterRouteInfo),
            typeof(QUASADEX.Commands.Routing.Results.RouterRouteInfoCollection),
            typeof(QUASADEX.Commands.Routing.Results.RouterAdapterInfo),
            typeof(QUASADEX.Commands.Routing.Results.RouterAdapterInfoCollection),
            typeof(QUASADEX.Commands.Routing.Results.RouterStatusResult),
            typeof(QUASADEX.Commands.Session.TargetLocator),
            typeof(QUASADEX.Commands.Catalog.CatalogSpecifier),
            typeof(QUASADEX.Commands.Deployment.PackageReference),
            typeof(QUASADEX.Commands.CommandSequence),
            typeof(QUASADEX.Commands.Session.ExecutionTargetSpecifier),
            typeof(QUASADEX.Commands.Language.ExecuteCommand),
            typeof(QUASADEX.Language.Commands.EvaluateCommand),
            typeof(QUASADEX.Commands.Language.ExpectCommand),
            typeof(QUASADEX.Commands.Language.SequentialCommand),
            typeof(QUASADEX.Commands.Language.ParallelCommand),
            typeof(QUASADEX.Language.Commands.EatCommand),
            typeof(QUASADEX.Commands.Language.IncludeCommand),
            typeof(QUASADEX.Commands.Language.TryCommand),
            typeof(QUASADEX.Commands.Language.LoopCommand),
            typeof(QUASADEX.Commands.Language.BreakCommand),
            typeof(QUASADEX.Commands.Language.IfCommand),
            typeof(QUASADEX.Commands.Language.ThrowCommand),
            typeof(QUASADEX.Commands.Language.CallCommand),
            typeof(QUASADEX.Commands.Logging.DiagnosticCommand),
            typeof(QUASADEX.Commands.Publication.PublicationCommand),
            typeof(QUASADEX.Commands.Parser.ParserCommand),
            typeof(QUASADEX.Commands.Parser.ParserAcquireCommand),
            typeof(QUASADEX.Commands.Parser.ParseTextCommand),
            typeof(QUASADEX.Commands.Parser.ParseUriCommand),
            typeof(QUASADEX.Commands.Errors.SourceLocation),
            typeof(QUASADEX.Commands.Errors.ParserErrorInfo),
            typeof(QUASADEX.Commands.Asset.AssetCommand),
            typeof(QUASADEX.Commands.Asset.GetCommand),
            typeof(QUASADEX.Commands.Asset.SetCommand),
            typeof(QUASADEX.Commands.Asset.GatherCommand),
            typeof(QUASADEX.Commands.Language.PrintCommand),
            typeof(QUASADEX.Commands.Asset.Results.AssetResultCollection),
            typeof(QUASADEX.Commands.Asset.Results.AssetResultItem),
            typeof(QUASADEX.Commands.Logging.LogSourceSpecifier),
            typeof(QUASADEX.Commands.Logging.SessionLogSource),
            typeof(QUASADEX.Commands.Logging.SupervisorLogSource),
            typeof(QUASADEX.Commands.Logging.LogCommand),
            typeof(QUASADEX.Commands.Logging.Parameters.LogFilter),
            typeof(QUASADEX.Commands.Logging.Parameters.LogHeaderFilter),
            typeof(QUASADEX.Commands.Logging.Parameters.LogSeverityFilter),
            typeof(QUASADEX.Commands.Logging.LogReadCommand),
            typeof(QUASADEX.Commands.Logging.LogWriteCommand),
            typeof(QUASADEX.Commands.Logging.LogTransferCommand),
            typeof(QUASADEX.Commands.Namespace.Abstract.NamespaceTransform),
            typeof(QUASADEX.Commands.Install.ComponentResult),
            typeof(QUASADEX.Commands.Install.ComponentResultCollection),
            typeof(QUASADEX.Commands.Install.InstallCommand),
            typeof(QUASADEX.Commands.Install.InstallListCommand),
            typeof(QUASADEX.Commands.Install.InstallComponentCommand),
            typeof(QUASADEX.Commands.Install.InstallPlatformCommand),
            typeof(QUASADEX.Commands.Install.InstallAssemblyCommand),
            typeof(QUASADEX.Commands.Install.InstallProgramCommand),
            typeof(QUASADEX.Commands.Publication.PublicationDescriptor),
            typeof(QUASADEX.Commands.Content.ContentTypeCollection),
            typeof(QUASADEX.Commands.ServiceSpecifier),
            typeof(QUASADEX.Commands.ServiceLocator),
            typeof(QUASADEX.Commands.Security.Credentials.PasswordSource),
            typeof(QUASADEX.Commands.Security.Credentials.ProtectedPasswordSource),
            typeof(QUASADEX.Commands.Security.Credentials.ProtectedFilePasswordSource),
            typeof(QUASADEX.Commands.Security.Credentials.CredentialDescriptor),
            typeof(QUASADEX.Commands.Identity.DomainSpecifier),
            typeof(QUASADEX.Commands.Identifiers.GuidServiceSpecifier),
            typeof(QUASADEX.Commands.Identifiers.AuthorityServiceSpecifier),
            typeof(QUASADEX.Commands.Identifiers.IdentityServiceSpecifier),
            typeof(QUASADEX.Commands.Identifiers.StorageServiceSpecifier),
            typeof(QUASADEX.Commands.Identifiers.RemotePrincipalServiceSpecifier),
            typeof(QUASADEX.Commands.Identifiers.DomainServiceSpecifier),
            typeof(QUASADEX.Commands.Identifiers.HandshakeServiceSpecifier),
            typeof(QUASADEX.Commands.Identifiers.OpenAuthenticationServiceSpecifier),
            typeof(QUASADEX.Commands.Identifiers.QuasadexDomainAcquisitionServiceSpecifier),
            typeof(QUASADEX.Commands.Identifiers.QuasadexFrontendServiceSpecifier),
            typeof(QUASADEX.Commands.Identifiers.QuasadexShellServiceSpecifier),
            typeof(QUASADEX.Commands.Identifiers.SurServiceSpecifier),
            typeof(QUASADEX.Commands.Identifiers.SuaServiceSpecifier),
            typeof(QUASADEX.Commands.Identifiers.CommandRoutingServiceSpecifier),
            typeof(QUASADEX.Commands.Server.HttpHandlerFactory),
            typeof(QUASADEX.Commands.Namespace.Anchor),
            typeof(QUASADEX.Commands.Namespace.Anchors.StorageAnchor),
            typeof(QUASADEX.Commands.Platform.PlatformDirectorySpecifier),
            typeof(QUASADEX.Commands.Platform.ApplicationDirectorySpecifier),
            typeof(QUASADEX.Commands.Platform.UserSecurityDirectorySpecifier),
            typeof(QUASADEX.Commands.Platform.ProjectDirectorySpecifier),
            typeof(QUASADEX.Commands.ResolutionScope),
            typeof(QUASADEX.Commands.Session.SessionResolutionScope),
            typeof(QUASADEX.Commands.Session.DomainResolutionScope),
            typeof(QUASADEX.Commands.Session.GlobalResolutionScope),
            typeof(QUASADEX.Commands.Content.ContentTypeHandlerMappingCollection),
            typeof(QUASADEX.Commands.Content.ContentTypeHandlerMapping),
            typeof(QUASADEX.Commands.Presentation.RenderingMethod),
            typeof(QUASADEX.Commands.ProgramParameterExpression),
            typeof(QUASADEX.Commands.Security.PermissionSpecifier),
            typeof(QUASADEX.Commands.Asset.Parameters.GatherRequest),
            typeof(QUASADEX.Commands.Asset.Results.GatherResult),
            typeof(QUASADEX.Commands.Asset.Results.GatherResultCollection)
        };

        /// <summary>
        /// Yields a new instance of each nested set in the order below, on every enumeration.
        /// Nothing is cached, so enumerating twice constructs every set twice.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Common.ITypeSet> GetTypeSets()
        {
            // LanguageCommandTypeSet is listed here as a nested set, and GetAdditionalTypes also
            // yields its types directly. Whether they end up once or twice in GetTypes depends on
            // how CompositeTypeSetHelper combines the two.
            yield return new QUASADEX.Language.LanguageCommandTypeSet();
            // This set and the next come from the QUASADEX.StereoTypes and QUASADEX.ContentTypes
            // namespaces, so they are written with full names.
            yield return new QUASADEX.StereoTypes.NotificationStereoTypeSet();
            yield return new QUASADEX.ContentTypes.ContentTypeStock();
            // Unqualified set names like this one resolve in
            // QUASADEX.Configuration.CommandTypeSets, the namespace of this class.
            yield return new ContentSpecifierTypeSet();
            yield return new MinimalCommandTypeSet();
            yield return new ConsoleCommandTypeSet();
            yield return new TrustIntentTypeSet();
            yield return new PublicationKindCommandTypeSet();
            yield return new CredentialCommandTypeSet();
            // Every AccessRoleTypeSet instance created here returns the one shared static array of
            // access-role types.
            yield return new AccessRoleTypeSet();
            // The command base interface and the command-with-result interfaces reach this
            // composite through this nested set, not through the additional-type arrays.
            yield return new CommandInterfacesTypeSet();
            // Comes from the InterfaceTypeSets namespace rather than CommandTypeSets, and is the
            // last nested set yielded.
            yield return new QUASADEX.Configuration.InterfaceTypeSets.LogDataTypeSet();
        }

        /// <summary>
        /// Implements ITypeSet for this composite by delegating the work.
        /// </summary>
        public System.Collections.Generic.IEnumerable<System.Type> GetTypes()
        {
            // Passes this instance to the helper, which can reach both GetTypeSets and
            // GetAdditionalTypes through ICompositeTypeSet. Merge order and any removal of repeats
            // are decided by the helper, not by this class.
            return Common.CompositeTypeSetHelper.GetAllTypes(this);
        }

        /// <summary>
        /// Yields six groups in a fixed order: stereotypes, error types, language command types,
        /// session types, content reference types, then command types. Reordering these loops
        /// changes the order callers see. Enumeration is lazy, so a consumer that stops early never
        /// creates the set instances of the groups it did not reach.
        /// </summary>
        public System.Collections.Generic.IEnumerable<System.Type> GetAdditionalTypes()
        {
            // Group one is the static stereotype array.
            foreach (System.Type type in _stereoTypes)
            {
                yield return type;
            }
            // A fresh ErrorTypeSet is constructed each time enumeration reaches this point, and
            // its types follow the stereotypes directly.
            foreach (System.Type type in new ErrorTypeSet().GetTypes())
            {
                yield return type;
            }
            // Yields the language command types inline, even though GetTypeSets also returns this
            // same set as a nested set.
            foreach (System.Type type in new QUASADEX.Language.LanguageCommandTypeSet().GetTypes())
            {
                yield return type;
            }
            // The session types come after the language command types and before the content
            // reference types.
            foreach (System.Type type in _sessionTypes)
            {
                yield return type;
            }
            // ContentReferenceTypeSet is not among the nested sets of GetTypeSets, so within this
            // class this loop is the only route for its types.
            foreach (System.Type type in new ContentReferenceTypeSet().GetTypes())
            {
                yield return type;
            }
            // The command array closes the sequence. It repeats CatalogSpecifier, which the
            // session array has already yielded.
            foreach (System.Type type in _commandTypes)
            {
                yield return type;
            }
        }
    }
}
