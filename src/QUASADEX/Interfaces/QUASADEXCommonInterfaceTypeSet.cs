/*
 * Supplies, through the ITypeSet contract, a fixed sequence of 110 types. GetTypes is an iterator,
 * so each enumeration replays the list from the top in written order, and a caller that stops
 * early never reaches the later entries. Each type appears once. Because typeof resolves at
 * compile time, a renamed or removed type breaks the build rather than failing at run time.
 */
using System;
using System.Collections.Generic;

namespace QUASADEX.Interfaces
{
  using Common;

  /// <summary>
  /// Internal, so code outside this assembly reaches it only through an ITypeSet reference handed
  /// out from inside.
  /// </summary>
  internal class QUASADEXCommonInterfaceTypeSet
    : ITypeSet
  {
    /// <summary>
    /// Keeps no state between calls, so enumerating twice yields two equal sequences of the same
    /// Type objects. Of the 110 entries, 28 are qualified with Factory, 4 with Security and 1 with
    /// Operations.
    /// </summary>
    public IEnumerable<Type> GetTypes()
    {
      // Names under Security, Factory and Operations resolve relative to QUASADEX.Interfaces; the rest
      // resolve in QUASADEX.Interfaces itself or through the Common using.
      yield return typeof(Security.ISecurityHandle);
      yield return typeof(Factory.IShellHttpHandler);
      yield return typeof(Factory.IShellExecutionTarget);
      yield return typeof(IConsoleOutputWriter);
      yield return typeof(IDataReaderColumnAttributes);
      yield return typeof(Factory.IConfigurationProvider);
      yield return typeof(Factory.IParserContextObject);
      yield return typeof(Factory.IMinimalControllerTypeSet);
      yield return typeof(IServiceControlTarget);
      yield return typeof(Factory.IConsoleShell);
      yield return typeof(Factory.IHttpHtmlResultWriter);
      yield return typeof(IServiceProgramInstance);
      yield return typeof(Factory.IResultWriterFactory);
      yield return typeof(IPerformanceDataSource);
      yield return typeof(ILogReceiver);
      yield return typeof(ILogReadSource);
      yield return typeof(IExecutionLogSource);
      yield return typeof(IUrlHandler);
      yield return typeof(IRouter);
      yield return typeof(IPlatformManager);
      yield return typeof(IAssetPersistable);
      yield return typeof(IHttpHandlerOptions);
      yield return typeof(Factory.IExecutionTargetWebClient);
      yield return typeof(IStorageStreamFactory);
      // The only entry taken from the Operations namespace.
      yield return typeof(Operations.IExecutionTargetCreateOperation);
      yield return typeof(IExecutionTargetTime);
      yield return typeof(IExecutionTargetRouting);
      yield return typeof(IMacroObject);
      yield return typeof(IWebHandlerMappings);
      yield return typeof(Security.IHttpSessionSecurityContext);
      yield return typeof(Security.IAuthenticationSessionInstaller);
      yield return typeof(Factory.IBasicHtmlWriter);
      yield return typeof(Factory.IDatabaseRecordTypeFactory);
      yield return typeof(Factory.IDatabaseFactory);
      yield return typeof(IServicePrincipalContext);
      yield return typeof(IPrincipalServices);
      yield return typeof(IMailMessageParser);
      yield return typeof(INetworkSessionWithTarget);
      yield return typeof(IServiceGrantManager);
      yield return typeof(ICollectionPrincipalFactory);
      yield return typeof(ICommandTemplateFactory);
      yield return typeof(IPermissionSet);
      yield return typeof(Factory.IPackageFileStore);
      yield return typeof(IPackageEntry);
      yield return typeof(IChangeSetStoreWithStorage);
      yield return typeof(Security.IAccessControlList);
      yield return typeof(Factory.IStaticNamespacePackage);
      yield return typeof(Factory.IWebFormContentParser);
      yield return typeof(IConnectionStringParser);
      yield return typeof(IObjectWithDatabase);
      yield return typeof(IObjectWithDomainPermissions);
      yield return typeof(IObjectWithCertificates);
      yield return typeof(IExecutionTargetWithClient);
      yield return typeof(ICubeNetworkComponent);
      yield return typeof(Factory.IRoutingExecutionTarget);
      yield return typeof(Factory.IHttpExecutionTarget);
      yield return typeof(Factory.ITcpExecutionTarget);
      yield return typeof(ICommandSerializable);
      yield return typeof(IStorageManager);
      yield return typeof(IPublicationHtmlParameters);
      yield return typeof(ITrustIntentValidator);
      yield return typeof(IPlatformInstaller);
      yield return typeof(IExtensionManager);
      yield return typeof(IExtensionManagerHandle);
      yield return typeof(IBuildToolFromDescriptor);
      yield return typeof(Factory.ITargetCookieFactory);
      yield return typeof(IFileStoreNamespace);
      yield return typeof(ICFSLParser);
      yield return typeof(ICFSLParserTokenResult);
      // The same type is used for ResultWriterContentEventArgs.Decorator, so changing it affects
      // both.
      yield return typeof(IHtmlContentDecorator);
      yield return typeof(IPresentationDriver);
      yield return typeof(IAssetStoreSource);
      yield return typeof(IStreamSuppressDisposal);
      yield return typeof(IActorInterfaceRequestedRule);
      yield return typeof(IWorkspaceManager);
      yield return typeof(IWorkspaceObject);
      yield return typeof(IChainHandle);
      yield return typeof(IWorkspaceTemplateLoader);
      yield return typeof(IParticipantContainer);
      yield return typeof(IParticipantNamespace);
      yield return typeof(Factory.IPersonalNamespace);
      yield return typeof(Factory.IAddressBookNamespace);
      yield return typeof(INamespaceIOStatus);
      yield return typeof(INamespaceHandleWithIO);
      yield return typeof(INamespaceRootBinding);
      yield return typeof(INamespaceObjectInterface);
      yield return typeof(INamespaceChangeStoreHandle);
      yield return typeof(ITemporaryNamespace);
      yield return typeof(IWorkspaceElementInstaller);
      yield return typeof(Factory.IHosting2109AuthenticationDriver);
      yield return typeof(IScriptConfigurationElement);
      yield return typeof(Factory.ISimpleLogHttpHandler);
      yield return typeof(IReportingSource);
      yield return typeof(IReportingAcceptor);
      yield return typeof(ISuctionUtility);
      yield return typeof(IContingentManifestValidator);
      yield return typeof(IRemoteExecutionTarget);
      yield return typeof(Factory.INamedPipeClient);
      // The CubeSUR parameter and result classes in this namespace are plain data and are not
      // listed; only this client type is.
      yield return typeof(ICubeSURClient);
      yield return typeof(IMailServerBinding);
      yield return typeof(Factory.IBasicSmtpServer);
      yield return typeof(Factory.IRoutedSmtpServer);
      yield return typeof(Factory.IBasicPop3Server);
      yield return typeof(Factory.IWebSessionFactory);
      yield return typeof(IAuthenticationDataValidator);
      yield return typeof(ICommandTemplateManager);
      yield return typeof(ICommandTemplateReplacer);
      yield return typeof(IEvidenceReferrer);
      yield return typeof(IRecordSource);
      // Last entry. Reordering entries changes the order every caller sees, and a type added after
      // this one is yielded last.
      yield return typeof(IRecordDisposition);
    }
  }
}
