/*
 * StandardOperation is a base for journaled operations. It exposes converter services, trace-gated
 * logging helpers, label assignment, and parameter conversions that wrap failures with the
 * operation and parameter names. UriMapperOperation builds on it with ResolveURI, which calls the
 * subclass's Resolve and, in a finally block, logs the outcome before any exception continues
 * upward. Converter properties resolve their service on each access, from CommonConverters or the
 * object factory. The warning and verbose switches are read once per operation instance and then
 * kept.
 */
using System;
using Common;
using QUASADEX.Converter;

namespace QUASADEX.Operations
{
    public class StandardOperation : JournaledExecutionContextOperation
    {
        /// <summary>
        /// Each converter property is evaluated on every access, and none stores its result in this
        /// class. Some read a CommonConverters member; others ask Common.ObjectFactory.GetService
        /// each time.
        /// </summary>
        protected QUASADEX.Interfaces.Converter.IAccessControlConverter AccessControlConverter => CommonConverters.AccessControlConverter;

        protected QUASADEX.Interfaces.Converter.IAddressBookConverter AddressBookConverter => Common.ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IAddressBookConverter>();

        protected QUASADEX.Interfaces.Converter.IAnchorConverter AnchorConverter => CommonConverters.AnchorConverter;
        
        protected QUASADEX.Interfaces.Converter.ICatalogResultConverter CatalogResultConverter => CommonConverters.CatalogResultConverter;

        /// <summary>
        /// Created per instance. The factory call runs only when Value is first read, and Lazy's
        /// default mode lets only one thread run it.
        /// </summary>
        private readonly Lazy<Interfaces.Converter.ICatalogResultConverter> _catalogresultconverter = 
            new Lazy<Interfaces.Converter.ICatalogResultConverter>(() => Common.ObjectFactory.GetService<QUASADEX.Interfaces.Converter.ICatalogResultConverter>());
        
        protected QUASADEX.Interfaces.Converter.IChangeSetConverter ChangeSetConverter => CommonConverters.ChangeSetConverter;

        protected QUASADEX.Interfaces.Converter.ICommandConverter CommandConverter => CommonConverters.CommandConverter;
        
        protected QUASADEX.Interfaces.Converter.ICommandLineConverter CommandLineConverter => Common.ObjectFactory.GetService<QUASADEX.Interfaces.Converter.ICommandLineConverter>();

        protected QUASADEX.Interfaces.Converter.IContentConverter ContentConverter => CommonConverters.ContentConverter;

        protected QUASADEX.Interfaces.Converter.IContentReferenceConverter ContentReferenceConverter => CommonConverters.ContentReferenceConverter;

        protected QUASADEX.Interfaces.Converter.IContentTypeConverter ContentTypeConverter => CommonConverters.ContentTypeConverter;

        protected QUASADEX.Interfaces.Converter.IConversationConverter ConversationConverter => CommonConverters.ConversationConverter;

        protected QUASADEX.Interfaces.Converter.ICredentialConverter CredentialConverter => Common.ObjectFactory.GetService<QUASADEX.Interfaces.Converter.ICredentialConverter>();

        protected QUASADEX.Interfaces.Converter.ICubeConverter CubeConverter => CommonConverters.CubeConverter;

        protected QUASADEX.Interfaces.Converter.IDatabaseConverter DatabaseConverter => Common.ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IDatabaseConverter>();

        protected QUASADEX.Interfaces.Converter.IDateTimeConverter DateTimeConverter => Common.ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IDateTimeConverter>();

        protected QUASADEX.Interfaces.Converter.IDomainConverter DomainConverter => CommonConverters.DomainConverter;

        protected QUASADEX.Interfaces.Converter.IDynamicUriConverter DynamicUriConverter => CommonConverters.DynamicUriConverter;

        protected QUASADEX.Interfaces.Converter.IErrorInfoConverter ErrorInfoConverter => CommonConverters.ErrorInfoConverter;

        protected QUASADEX.Interfaces.Converter.IExecutionTargetConverter ExecutionTargetConverter => CommonConverters.ExecutionTargetConverter;

        protected QUASADEX.Interfaces.Converter.IExpressionConverter ExpressionConverter => CommonConverters.ExpressionConverter;

        protected QUASADEX.Interfaces.Converter.IIdentifierSuffixTraverse IdentifierSuffixTraverse => Common.ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IIdentifierSuffixTraverse>();

        protected QUASADEX.Interfaces.Converter.IIdentityConverter IdentityConverter => CommonConverters.IdentityConverter;

        protected QUASADEX.Interfaces.Converter.ILogConverter LogConverter => Common.ObjectFactory.GetService<QUASADEX.Interfaces.Converter.ILogConverter>();

        protected QUASADEX.Interfaces.Converter.IHtmlConverter HtmlConverter => Common.ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IHtmlConverter>();

        protected QUASADEX.Interfaces.Converter.IMailConverter MailConverter => Common.ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IMailConverter>();

        protected QUASADEX.Interfaces.Converter.INamespaceResolver NamespaceResolver => CommonConverters.NamespaceResolver;

        protected QUASADEX.Interfaces.Converter.INetworkConverter NetworkConverter => CommonConverters.NetworkConverter;

        protected QUASADEX.Interfaces.Converter.IObjectReferenceConverter ObjectReferenceConverter => CommonConverters.ObjectReferenceConverter;

        protected QUASADEX.Interfaces.Converter.IPackageConverter PackageConverter => CommonConverters.PackageConverter;

        protected QUASADEX.Interfaces.Converter.IPathConverter PathConverter => Common.ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IPathConverter>();

        protected QUASADEX.Interfaces.Converter.IPolicyConverter PolicyConverter => Common.ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IPolicyConverter>();

        protected QUASADEX.Interfaces.Converter.IPublicationConverter PublicationConverter => CommonConverters.PublicationConverter;

        protected QUASADEX.Interfaces.Converter.IPublicationHtmlConverter PublicationHtmlConverter => Common.ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IPublicationHtmlConverter>();

        protected QUASADEX.Interfaces.Converter.IQualifierFactory QualifierFactory => Common.ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IQualifierFactory>();

        protected QUASADEX.Interfaces.Converter.IQualifierConverter QualifierConverter => CommonConverters.QualifierConverter;

        /// <summary>
        /// Uses CreateInstance rather than GetService, unlike the other factory-backed converters
        /// here.
        /// </summary>
        protected QUASADEX.Interfaces.Converter.IPlatformCertificateConverter PlatformCertificateConverter => Common.ObjectFactory.CreateInstance<QUASADEX.Interfaces.Converter.IPlatformCertificateConverter>();

        protected QUASADEX.Interfaces.Converter.IServerConverter ServerConverter => CommonConverters.ServerConverter;

        protected QUASADEX.Interfaces.Converter.IServiceLocatorConverter ServiceLocatorConverter => Common.ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IServiceLocatorConverter>();

        protected QUASADEX.Interfaces.Converter.IStereoTypeConverter StereoTypeConverter => CommonConverters.StereoTypeConverter;

        protected QUASADEX.Interfaces.Converter.IStorageConverter StorageConverter => CommonConverters.StorageConverter;

        protected QUASADEX.Interfaces.Converter.IStreamConverter StreamConverter => CommonConverters.StreamConverter;

        protected QUASADEX.Interfaces.Converter.IStreamLocatorConverter StreamLocatorConverter => CommonConverters.StreamLocatorConverter;

        protected QUASADEX.Interfaces.Converter.ITrustStatementConverter TrustStatementConverter => CommonConverters.TrustStatementConverter;

        protected QUASADEX.Interfaces.Converter.ITrustSubjectConverter TrustSubjectConverter => CommonConverters.TrustSubjectConverter;

        protected QUASADEX.Interfaces.Converter.ITypeSetConverter TypeSetConverter => CommonConverters.TypeSetConverter;

        protected QUASADEX.Interfaces.Converter.IWorkspaceConverter WorkspaceConverter => CommonConverters.WorkspaceConverter;


        /// <summary>
        /// True when the current context is not a worker, as reported by
        /// Common.WaitableContext.IsWorker.
        /// </summary>
        protected bool IsWaitableContext => !Common.WaitableContext.IsWorker;

        /// <summary>
        /// Trace switches are evaluated on first use and then cached, so enabling a trace flag
        /// later does not change an operation that has already checked it.
        /// </summary>
        private readonly Lazy<bool> _showwarnings;
        private readonly Lazy<bool> _showverbose;
        /// <summary>
        /// The journal is optional and is passed to the base unchanged. The trace switches are only
        /// wrapped here; they are not read yet.
        /// </summary>
        public StandardOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
        {
            _showwarnings = new Lazy<bool>(() => Common.ClassTrace.IsTraceEnabled(typeof(QUASADEX.Diagnostics.OperationWarningsTraceFlag)));
            // Verbose output turns on either for the concrete operation type, via GetType so a
            // single subclass can be traced alone, or for every operation through the verbose
            // flag.
            _showverbose = new Lazy<bool>(() => Common.ClassTrace.IsTraceEnabled(GetType()) || Common.ClassTrace.IsTraceEnabled(typeof(QUASADEX.Diagnostics.OperationVerboseTraceFlag)));
        }

        /// <summary>
        /// Verbose implies warnings: with verbose on and the warnings flag off, this is still true.
        /// </summary>
        protected virtual bool ShowWarnings => ShowVerbose || _showwarnings.Value;

        protected virtual bool ShowVerbose => _showverbose.Value;

        /// <summary>
        /// Logs only when condition holds, with a header made of the message followed by the
        /// concrete type name in brackets. Virtual, so a subclass can change how warnings are
        /// reported.
        /// </summary>
        protected virtual void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
                Common.Log.CreateWarning().WithHeader("{0} (from [{1}])", message, GetType().Name).WithData(data).Submit();
        }

        /// <summary>
        /// Gated by ShowWarnings, so a subclass overriding ShowWarnings or ShowVerbose changes
        /// which calls actually log.
        /// </summary>
        protected void Warning(string message, params object[] data)
            => Warning(ShowWarnings, message, data);

        /// <summary>
        /// Emits nothing unless ShowVerbose is set; entries go out as debug records with Trace
        /// severity.
        /// </summary>
        protected void Status(string message)
        {
            if (ShowVerbose)
                Common.Log.CreateDebug().WithSeverity(Common.LogSeverity.Trace).WithHeader(message).Submit();
        }

        /// <summary>
        /// The header pads this operation's string form to 30 characters, left-aligned, before the
        /// message, so lines from different operations line up.
        /// </summary>
        protected void Trace(bool condition, Common.LogSeverity severity, string message, params object[] data)
        {
            if (condition)
                Common.Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        /// <summary>
        /// Returns true only when the label converts to non-blank text and the argument implements
        /// IHandleObjectWithLabel. A null label skips conversion. A label that converts to "  "
        /// leaves the handle untouched and returns false.
        /// </summary>
        protected bool ApplyLabel(object argument, object label)
        {
            bool result = false;

            var labeltext = label != null
                ? ExpressionConverter.ConvertToString(EC, label)
                : null;

            if (!string.IsNullOrWhiteSpace(labeltext) && argument is QUASADEX.Interfaces.IHandleObjectWithLabel handle)
            {
                handle.Label = labeltext;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Any conversion exception becomes an ArgumentException with code E2252-26, naming this
        /// operation, the parameter and the argument. The original exception is kept as
        /// InnerException.
        /// </summary>
        protected string ConvertToStringParameter(object argument, string parametername)
        {
            try
            {
                return ExpressionConverter.ConvertToString(EC, argument);
            }
            catch (Exception x)
            {
                throw new ArgumentException($"E2252-26: operation [{this}] parameter [{parametername}] conversion failed for argument [{argument}].", x);
            }
        }

        /// <summary>
        /// Same wrapping as the string conversion, with code E2253-28 for failed Int32 conversions.
        /// </summary>
        protected int ConvertToInt32Parameter(object argument, string parametername)
        {
            try
            {
                return ExpressionConverter.ConvertToInt32(EC, argument);
            }
            catch (Exception x)
            {
                throw new ArgumentException($"E2253-28: operation [{this}] parameter [{parametername}] conversion failed for argument [{argument}].", x);
            }
        }

        /// <summary>
        /// Delegates to CommandResultConverter.NormalizeResults without further handling.
        /// </summary>
        protected object NormalizeResults(object argument)
            => CommandResultConverter.NormalizeResults(argument);
    }

    /// <summary>
    /// Base for uri mapping operations.
    /// </summary>
    public abstract class UriMapperOperation : StandardOperation
    {
        /// <summary>
        /// Adds no state; construction matches StandardOperation.
        /// </summary>
        public UriMapperOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal) { }

        /// <summary>
        /// Read on every access, unlike the cached switches in StandardOperation, and driven only
        /// by the URI mapper trace flag.
        /// </summary>
        protected virtual bool Verbose
              => Common.ClassTrace.IsTraceEnabled(typeof(QUASADEX.Diagnostics.MessageUriMapperTraceFlag));

        /// <summary>
        /// Logs one line per resolution while Verbose holds, with the severity chosen from the
        /// outcome. If an error is set, the severity is Error. With no error and a null result, it
        /// is Warning and the line shows "(not found)". Otherwise it is Information with the result
        /// in brackets, followed by the URI.
        /// </summary>
        protected void Trace(QUASADEX.Interfaces.IUrlResolutionContext urc, object result, Exception error)
        {
            if (Verbose)
            {
                var severity = error != null ? Common.LogSeverity.Error : (result == null ? Common.LogSeverity.Warning : Common.LogSeverity.Information);

                Common.Log.Create(severity).WithHeader("R3617-08: resolve {0,-60} <= {1}", result == null ? "(not found)" : $"[{result}]", urc.URI).WithExceptionData(error).Submit();
            }
        }

        /// <summary>
        /// Result stays null when Resolve throws. The exception is recorded for tracing and then
        /// rethrown with its stack trace intact. The finally block traces both success and failure,
        /// but only when ShowVerbose and Verbose are both true.
        /// </summary>
        public object ResolveURI(object argument, QUASADEX.Interfaces.IUrlResolutionContext urc)
        {
            object result = null;
            Exception error = null;

            try
            {
                result = Resolve(argument, urc);
            }
            catch (Exception x)
            {
                error = x;
                throw;
            }
            finally
            {
                if (ShowVerbose)
                    Trace(urc, result, error);
            }

            return result;
        }

        /// <summary>
        /// Implemented by each mapper; the value passed to ResolveURI as argument arrives here as
        /// the first parameter.
        /// </summary>
        protected abstract object Resolve(object result, QUASADEX.Interfaces.IUrlResolutionContext urc);
    }
}
