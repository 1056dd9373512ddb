/*
 * Central registry of converter and resolver services, each exposed as a static property backed by
 * its own lazily created instance. The first read of a property asks Common.ObjectFactory for an
 * implementation of that interface, and later reads return that same object for the life of the
 * process. No service is built until its property is read, so the order in which properties and
 * fields are declared has no effect on construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using QUASADEX.Converter;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;

namespace QUASADEX.Converter
{
    public static class CommonConverters
    {
        /// <summary>
        /// Lazy&lt;T&gt; subclass that only binds the value factory, so each field below can be
        /// declared with the same parameterless new.
        /// </summary>
        private class LazyConverter<T> : Lazy<T>
        {
            /// <summary>
            /// The Lazy(Func&lt;T&gt;) constructor used here runs in ExecutionAndPublication mode.
            /// If several threads read a property at once, the factory runs once and all of them
            /// get one instance. An exception thrown by the factory is cached and rethrown on every
            /// later access.
            /// </summary>
            public LazyConverter() : base(CreateInstance) { }

            private static T CreateInstance()
            {
                // Common.ObjectFactory decides which concrete type is returned for the interface
                // T.
                return Common.ObjectFactory.CreateInstance<T>();
            }
        }

        /// <summary>
        /// Each property only reads its Lazy field's Value, so the first read can trigger
        /// construction and can throw whatever the factory throws.
        /// </summary>
        public static IAnchorConverter AnchorConverter => _anchorconverter.Value;
        public static IAccessControlConverter AccessControlConverter => _accesscontrolconverter.Value;
        public static IContentConverter ContentConverter => _contentconverter.Value;
        public static IConversationConverter ConversationConverter => _conversationconverter.Value;
        public static IChainConverter ChainConverter => _chainconverter.Value;
        public static IChangeSetConverter ChangeSetConverter => _changesetconverter.Value;
        public static ICommandConverter CommandConverter => _commandconverter.Value;
        public static IContentReferenceConverter ContentReferenceConverter => _contentreferenceconverter.Value;
        public static IContentTypeConverter ContentTypeConverter => _ctc.Value;
        /// <summary>
        /// Reads the same _ctc field as ContentTypeConverter, so both properties return one shared
        /// IContentTypeConverter. It is not an instance of the ContentTypeBasicConverter class,
        /// which declares no interfaces.
        /// </summary>
        public static IContentTypeConverter ContentTypeBasicConverter => _ctc.Value;
        public static IDomainConverter DomainConverter => _dc.Value;
        public static IDynamicUriConverter DynamicUriConverter => _dynamicuriconverter.Value;
        /// <summary>
        /// CommandResultConverter uses this to turn ErrorInfo items from command results into
        /// exceptions.
        /// </summary>
        public static IErrorInfoConverter ErrorInfoConverter => _eic.Value;
        public static IExecutionTargetConverter ExecutionTargetConverter => _executiontargetconverter.Value;
        public static IExpressionConverter ExpressionConverter => _expressionconverter.Value;
        public static IHtmlConverter HtmlConverter => _htmlconverter.Value;
        public static IIdentityConverter IdentityConverter => _identityconverter.Value;
        public static IMailConverter MailConverter => _mailconverter.Value;
        public static INamespaceResolver NamespaceResolver => _namespaceresolver.Value;
        public static INetworkConverter NetworkConverter => _networkconverter.Value;
        public static IObjectReferenceConverter ObjectReferenceConverter => _orc.Value;
        public static IQualifierConverter QualifierConverter => _qualifierconverter.Value;
        /// <summary>
        /// Resolvers and factories get their own instance through the same mechanism. Two
        /// properties share an instance only when they read the same field.
        /// </summary>
        public static IQualifierFactory QualifierFactory => _qualifierfactory.Value;
        public static IRuntimeTypeConverter RuntimeTypeConverter => _rtc.Value;
        public static ISecurityConverter SecurityConverter => _securityconverter.Value;
        public static ISessionStatusConverter SessionStatusConverter => _sessionstatusconverter.Value;
        public static IStereoTypeConverter StereoTypeConverter => _stereotypeconverter.Value;
        public static IStorageConverter StorageConverter => _storageconverter.Value;
        public static ITypeSetConverter TypeSetConverter => _tsc.Value;
        public static IXmlToHtmlConverter XmlToHtmlConverter => _ixmltohtmlconverter.Value;
        public static IPackageConverter PackageConverter => _packageconverter.Value;
        public static ITrustStatementConverter TrustStatementConverter => _truststatementconverter.Value;
        public static ITrustSubjectConverter TrustSubjectConverter => _trustsubjectconverter.Value;
        public static ITypeReferenceConverter TypeReferenceConverter => _typereferenceconverter.Value;
        public static IPublicationConverter PublicationConverter => _publicationconverter.Value;
        public static IWorkspaceConverter WorkspaceConverter => _workspaceconverter.Value;
        public static IImageConverter ImageConverter => _imageconverter.Value;
        public static ITaskConverter TaskConverter => _taskconverter.Value;
        public static ICubeConverter CubeConverter => _cubeconverter.Value;
        public static ILogConverter LogConverter => _logconverter.Value;
        public static IServerConverter ServerConverter => _serverconverter.Value;
        public static IStreamLocatorConverter StreamLocatorConverter => _streamlocatorconverter.Value;
        public static IStreamConverter StreamConverter => _streamconverter.Value;
        public static ICatalogResultConverter CatalogResultConverter => _catalogresultconverter.Value;

        /// <summary>
        /// Each field only wraps a factory delegate, so initializing this class builds no converter
        /// and never calls ObjectFactory.
        /// </summary>
        private static readonly Lazy<IAnchorConverter> _anchorconverter = new LazyConverter<IAnchorConverter>();
        private static readonly Lazy<IAccessControlConverter> _accesscontrolconverter = new LazyConverter<IAccessControlConverter>();
        private static readonly Lazy<IExpressionConverter> _expressionconverter = new LazyConverter<IExpressionConverter>();
        private static readonly Lazy<ISecurityConverter> _securityconverter = new LazyConverter<ISecurityConverter>();
        private static readonly Lazy<INamespaceResolver> _namespaceresolver = new LazyConverter<INamespaceResolver>();
        private static readonly Lazy<IXmlToHtmlConverter> _ixmltohtmlconverter = new LazyConverter<IXmlToHtmlConverter>();
        private static readonly Lazy<IChangeSetConverter> _changesetconverter = new LazyConverter<IChangeSetConverter>();
        private static readonly Lazy<ICatalogResultConverter> _catalogresultconverter = new LazyConverter<ICatalogResultConverter>();
        private static readonly Lazy<IConversationConverter> _conversationconverter = new LazyConverter<IConversationConverter>();
        private static readonly Lazy<IHtmlConverter> _htmlconverter = new LazyConverter<IHtmlConverter>();
        private static readonly Lazy<IIdentityConverter> _identityconverter = new LazyConverter<IIdentityConverter>();
        private static readonly Lazy<IContentConverter> _contentconverter = new LazyConverter<IContentConverter>();
        private static readonly Lazy<IMailConverter> _mailconverter = new LazyConverter<IMailConverter>();
        private static readonly Lazy<IDynamicUriConverter> _dynamicuriconverter = new LazyConverter<IDynamicUriConverter>();
        private static readonly Lazy<IStorageConverter> _storageconverter = new LazyConverter<IStorageConverter>();
        private static readonly Lazy<IQualifierConverter> _qualifierconverter = new LazyConverter<IQualifierConverter>();
        private static readonly Lazy<IQualifierFactory> _qualifierfactory = new LazyConverter<IQualifierFactory>();
        /// <summary>
        /// Backs two properties, ContentTypeConverter and ContentTypeBasicConverter.
        /// </summary>
        private static readonly Lazy<IContentTypeConverter> _ctc = new LazyConverter<IContentTypeConverter>();
        private static readonly Lazy<IErrorInfoConverter> _eic = new LazyConverter<IErrorInfoConverter>();
        private static readonly Lazy<IObjectReferenceConverter> _orc = new LazyConverter<IObjectReferenceConverter>();
        private static readonly Lazy<ITypeSetConverter> _tsc = new LazyConverter<ITypeSetConverter>();
        private static readonly Lazy<IRuntimeTypeConverter> _rtc = new LazyConverter<IRuntimeTypeConverter>();
        private static readonly Lazy<IDomainConverter> _dc = new LazyConverter<IDomainConverter>();
        private static readonly Lazy<INetworkConverter> _networkconverter = new LazyConverter<INetworkConverter>();
        private static readonly Lazy<IPackageConverter> _packageconverter = new LazyConverter<IPackageConverter>();
        private static readonly Lazy<IPublicationConverter> _publicationconverter = new LazyConverter<IPublicationConverter>();
        private static readonly Lazy<IStereoTypeConverter> _stereotypeconverter = new LazyConverter<IStereoTypeConverter>();
        private static readonly Lazy<ITrustStatementConverter> _truststatementconverter = new LazyConverter<ITrustStatementConverter>();
        private static readonly Lazy<ITrustSubjectConverter> _trustsubjectconverter = new LazyConverter<ITrustSubjectConverter>();
        private static readonly Lazy<ITypeReferenceConverter> _typereferenceconverter = new LazyConverter<ITypeReferenceConverter>();
        private static readonly Lazy<IWorkspaceConverter> _workspaceconverter = new LazyConverter<IWorkspaceConverter>();
        private static readonly Lazy<IImageConverter> _imageconverter = new LazyConverter<IImageConverter>();
        private static readonly Lazy<ITaskConverter> _taskconverter = new LazyConverter<ITaskConverter>();
        private static readonly Lazy<ICubeConverter> _cubeconverter = new LazyConverter<ICubeConverter>();
        private static readonly Lazy<ILogConverter> _logconverter = new LazyConverter<ILogConverter>();
        private static readonly Lazy<IServerConverter> _serverconverter = new LazyConverter<IServerConverter>();
        private static readonly Lazy<IStreamLocatorConverter> _streamlocatorconverter = new LazyConverter<IStreamLocatorConverter>();
        private static readonly Lazy<IStreamConverter> _streamconverter = new LazyConverter<IStreamConverter>();
        private static readonly Lazy<IContentReferenceConverter> _contentreferenceconverter = new LazyConverter<IContentReferenceConverter>();
        private static readonly Lazy<IChainConverter> _chainconverter = new LazyConverter<IChainConverter>();
        private static readonly Lazy<ICommandConverter> _commandconverter = new LazyConverter<ICommandConverter>();
        private static readonly Lazy<ISessionStatusConverter> _sessionstatusconverter = new LazyConverter<ISessionStatusConverter>();
        /// <summary>
        /// Adding a service takes two declarations: a LazyConverter&lt;I&gt; field here and a
        /// property above that reads its Value. Pointing a property at the wrong field of the same
        /// type would silently share that other instance.
        /// </summary>
        private static readonly Lazy<IExecutionTargetConverter> _executiontargetconverter = new LazyConverter<IExecutionTargetConverter>();
    }
}
