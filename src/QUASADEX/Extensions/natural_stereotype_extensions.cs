/*
 * Extension methods that give any execution context or execution target short calls for identity,
 * permissions, settings, content types, packages, diagnostics and service lookup. Most target-side
 * helpers build a command object, run it with Execute and unwrap the reply through the
 * ExecuteExtract family, which converts the raw result with CommandResultConverter. Context-side
 * helpers mostly walk the Parent chain of nested execution contexts to find a principal, a
 * capability interface or the top-level context. Identity lookups fall back in layers: the session
 * caller, then client or browser identities, then an "anonymous" reference or the target's default
 * identity.
 */
namespace QUASADEX.Extensions {

	using QUASADEX.Interfaces;

	using System;
	using global::System.Collections.Generic;
	using global::System.Linq;

	using QUASADEX.Commands;
	using QUASADEX.Commands.Session;
	using QUASADEX.Commands.Content;
	using QUASADEX.Commands.Security;

	using QUASADEX.RuntimeTypes;
	using QUASADEX.ContentTypes;

	using QUASADEX.StereoTypes;
	using QUASADEX.StereoTypes.Notifications;

	using Common;
	using QUASADEX.Commands.Console;
	using QUASADEX.Commands.Install;
	using QUASADEX.Converter;
	using QUASADEX.Commands.Deployment;
    using QUASADEX.Interfaces.Factory;
    using QUASADEX.Commands.Platform;
    using QUASADEX.Commands.Platform.Specifiers;
    using QUASADEX.Commands.Cube;
    using QUASADEX.Commands.Infrastructure;
    using QUASADEX.Trust;
    using QUASADEX.Commands.Trust;
    using QUASADEX.Commands.Logging.Performance;
    using QUASADEX.Commands.Logging;
    using QUASADEX.Commands.Workspace;
    using QUASADEX.Commands.Mail;
    using QUASADEX.Interfaces.Converter;
    using StereoTypes.Diagnostics;
    using static QUASADEX.Converter.CommonConverters;
    using QUASADEX.Commands.Identity;
    using QUASADEX.Commands.Database;

    
    public static class IExecutionContextExtensions
	{
        /// <summary>
        /// Resolved from ObjectFactory on every access rather than stored, so each GetPrincipal
        /// call asks the factory for the current ISecurityConverter.
        /// </summary>
        static QUASADEX.Interfaces.Converter.ISecurityConverter SecurityConverter
        {
            get
            {
                return Common.ObjectFactory.GetService<QUASADEX.Interfaces.Converter.ISecurityConverter>();
            }
        }

        /// <summary>
        /// Yields null when the context is not a session context, so callers must handle a missing
        /// caller.
        /// </summary>
        public static QUASADEX.Interfaces.IIdentityReference GetCaller(this IExecutionContext ec)
        {
            return (ec as QUASADEX.Interfaces.IExecutionContextSession)?.GetCaller();
        }

        /// <summary>
        /// Never returns null: it tries the session caller first, then the client target's identity
        /// at the Default reference kind, and finally builds an "anonymous" identity reference.
        /// </summary>
        public static QUASADEX.Interfaces.IIdentityReference GetClientIdentity(this IExecutionContext ec)
        {
            var caller = ec.GetCaller();
            if (caller == null)
            {
                // The client identity is consulted only when there is no session caller; a target
                // that is not a client target skips straight to the anonymous fallback.
                if (ec.Target is QUASADEX.Interfaces.IExecutionTargetClient client)
                {
                    if (client.ClientIdentity != null)
                    {
                        caller = client.ClientIdentity.GetIdentityReference(QUASADEX.Interfaces.PrincipalReferenceKind.Default);
                    }
                }
            }
            if (caller == null)
            {
                caller = new QUASADEX.Commands.Identity.IdentityReference("anonymous");
            }
            return caller;
        }

        /// <summary>
        /// Returns null unless the target carries a client and its network session is a web browser
        /// session; no fallback is attempted.
        /// </summary>
        public static Communication.Interfaces.IWebBrowserSession GetBrowserSession(this IExecutionContext ec)
        {
            Communication.Interfaces.IWebBrowserSession session = null;
            if (ec.Target is QUASADEX.Interfaces.IExecutionTargetWithClient et)
            {
                if (et.NetworkSession is Communication.Interfaces.IWebBrowserSession ws)
                {
                    session = ws;
                }
            }
            return session;
        }

        /// <summary>
        /// Unlike GetClientIdentity, this looks only at the web browser session's client identity
        /// and ignores the session caller, falling back to "anonymous" otherwise.
        /// </summary>
        public static QUASADEX.Interfaces.IIdentityReference GetSessionCaller(this IExecutionContext ec)
        {
            QUASADEX.Interfaces.IIdentityReference caller = null;
            if (ec.Target is QUASADEX.Interfaces.IExecutionTargetWithClient et)
            {
                if (et.NetworkSession is Communication.Interfaces.IWebBrowserSession ws)
                {
                    if (ws.ClientIdentity != null)
                    {
                        caller = IdentityConverter.ConvertToIdentityReference(ws.ClientIdentity);
                    }
                }
            }
            if (caller == null)
            {
                caller = new QUASADEX.Commands.Identity.IdentityReference("anonymous");
            }
            return caller;
        }

        /// <summary>
        /// A principal stored directly on a principal context wins; otherwise one is looked up from
        /// the session caller, but only when that caller has a certificate, and may still end up
        /// null.
        /// </summary>
        public static QUASADEX.Interfaces.IPrincipalHandle GetCallingPrincipal(this IExecutionContext ec)
        {
            QUASADEX.Interfaces.IPrincipalHandle principal = null;
            if (ec is QUASADEX.Interfaces.IExecutionContextPrincipal epc)
            {
                principal = epc.Principal;
            }
            if (principal == null)
            {
                var caller = ec.GetCaller();
                if (caller != null && caller.Certificate != null)
                {
                    // The lookup runs inside a privilege section with owner access, so the
                    // resolution itself is not blocked by the caller's own permissions; the
                    // section ends when the using block disposes it.
                    using (new ExecutionContextPrivilegeSection(ec, new QUASADEX.Commands.Security.OwnerAccess()))
                    {
                        principal = ec.GetPrincipal(caller);
                    }
                }
                else
                {
                    principal = null;
                }
                if (principal != null)
                {
                    // Blocks until the looked-up principal reports ready, so callers receive a
                    // usable handle rather than one still loading.
                    principal.WaitReady();
                }
            }
            return principal;
        }

        /// <summary>
        /// Converts the argument with the security converter; when that yields null (for example
        /// with optional set and nothing to convert), the acting principal from the context chain
        /// is returned instead.
        /// </summary>
        public static QUASADEX.Interfaces.IPrincipalHandle GetPrincipal(this IExecutionContext ec, object argument, bool optional = false)
        {
            QUASADEX.Interfaces.IPrincipalHandle principal = SecurityConverter.ConvertToPrincipalHandle(ec, argument, optional, null);
            return principal ?? ec.GetActingPrincipal();
        }

        public static QUASADEX.Interfaces.ExecutionOptions GetExecutionOptions(this IExecutionContext ec)
        {
            return ec.Options;
        }

        public static QUASADEX.Interfaces.IDomainResolutionStrategy GetDomainResolutionStrategy(this IExecutionContext ec)
        {
            // The strategy comes from the target by running a DomainStrategyCommand and extracting
            // the reply as a resolution strategy.
            var resolution = ec.Target.ExecuteExtract<QUASADEX.Interfaces.IDomainResolutionStrategy>(new QUASADEX.Commands.Identity.DomainStrategyCommand());
            return resolution;
        }

        public static bool IsLocalFileSystemAccessGranted(this IExecutionContext ec)
        {
            return new AccessControlContextCheck(ec).IsPrivilegeGranted(new QUASADEX.StereoTypes.Privileges.LocalFileSystemAccessPrivilege());
        }

        /// <summary>
        /// The context is prepended to the caller's arguments, so CreateOperation&lt;X&gt;(ec, a,
        /// b) asks the factory for an X built from the array {ec, a, b}.
        /// </summary>
        public static T CreateOperation<T>(this IExecutionContext ec, params object[] arguments)
        {
            return Common.ObjectFactory.CreateInstance<T>(new[]{ec}.Concat(arguments).ToArray());
        }

        public static bool IsTableViewSupported(this IExecutionContext ec)
        {
            bool istable = false;
            bool exprequest = false;
            bool execoptions = false;
            // Only string capabilities are examined, and the match is exact and case-sensitive:
            // capabilities {"table-view", 3} give true, {"Table-View"} give false.
            if (ec.Request is var request && request?.Capabilities is IEnumerable<object> capabilities)
            {
                exprequest = capabilities.OfType<String>().Any(c => c == "table-view");
            }
            if (ec.Options is { } options)
            {
                execoptions = options.IsTableViewSupported;
            }

            // Either source is enough; a request capability turns table view on even when the
            // execution options do not.
            istable = exprequest || execoptions;
            return istable;
        }
    }

    public static class IExecutionContextIdentityExtensions
    {
        /// <summary>
        /// Searches from this context outward through its parents for the first principal context
        /// with a non-null principal, then falls back to the target's default identity.
        /// </summary>
        public static QUASADEX.Interfaces.IPrincipalHandle GetActingPrincipal(this IExecutionContext ec)
        {
            QUASADEX.Interfaces.IPrincipalHandle principal = null;
            // The target is captured before the loop because the loop reassigns ec and normally
            // leaves it null once the chain is exhausted.
            var target = ec.Target;
            principal = null;
            for(; (principal == null ) && ec != null; ec = ec.Parent)
            {
                principal = (ec as QUASADEX.Interfaces.IExecutionContextPrincipal)?.Principal;
            }
            if (principal == null)
            {
                target.ExecuteExtract<QUASADEX.Interfaces.IPrincipalHandle>(new QUASADEX.Commands.Identity.IdentityGetDefaultCommand(), out principal);
            }
            return principal;
        }

        /// <summary>
        /// Passes false to the target's default domain specifier lookup; this method adds nothing
        /// else.
        /// </summary>
        public static QUASADEX.Commands.Identity.DomainSpecifier GetHomeDomainSpecifier(this IExecutionContext ec)
        {
            return ec.Target.GetDefaultDomainSpecifier(false);
        }
    }

    public static class IExecutionContextNamespaceExtensions
	{
        public static QUASADEX.Interfaces.INamespaceHandle OpenRelative(this IExecutionContext ec, 
            QUASADEX.Interfaces.INamespaceHandle container, IEnumerable<string> segments)
        {
            // Relative opening is delegated to the target's namespace manager, with the context
            // passed along so the manager sees the current caller and options.
            var manager = ec.Target.GetNamespaceManager();
            QUASADEX.Interfaces.INamespaceHandle handle = manager.OpenRelative(ec, container, segments);
            return handle;
        }
        /// <summary>
        /// The namespace resolver service is looked up from ObjectFactory on each call;
        /// defaulttoroot is passed through unchanged.
        /// </summary>
        public static QUASADEX.Interfaces.INamespaceHandle ResolveNamespace(this IExecutionContext ec, object argument, bool defaulttoroot = false)
        {
            return Common.ObjectFactory.GetService<QUASADEX.Interfaces.Converter.INamespaceResolver>().ResolveNamespace(ec, argument, defaulttoroot);
        }
	}

	public static class IExecutionContextParameterExtensions
	{
        /// <summary>
        /// Returns the nearest context, this one or an ancestor, that implements T; unlike
        /// GetContainingContext it throws when none in the chain does.
        /// </summary>
        public static T GetContext<T>(this IExecutionContext ec)
        {
            while (ec != null)
            {
                if (ec is T tec)
                {
                    return tec;
                }
                ec = ec.Parent;
            }
            throw new ArgumentException("Error E2072-10: execution context does not support [" + typeof(T).Name + "].");
        }

        /// <summary>
        /// A null name skips identifier validation and is passed on as is; any non-null name must
        /// be a valid identifier or an ArgumentException is raised before anything is stored.
        /// </summary>
        public static void SetParameter(this IExecutionContext ec,string name, object  value)
        {
            if (name != null && !Common.NameValidation.ValidateIdentifier(name))
            {
                throw new ArgumentException("E2072-11: variable name must be an identifier.");
            }

            // Parameters are stored on the nearest context in the chain that supports them, not
            // necessarily on this one.
            var parameters = ec.GetContext<IExecutionContextParameters>();
            parameters.SetParameter(new VariableIdentifier(name), value);
        }

		/// <summary>
		/// Reads through the nearest variables context; a null or missing value yields default(T),
		/// which for value types is indistinguishable from a stored zero or false.
		/// </summary>
		public static T GetParameter<T>(this IExecutionContext ec, string name, bool optional = true)
		{
			var variables = ec.GetContext<IExecutionContextVariables>();
            var identifier = new VariableIdentifier(name);
            object o = variables.GetVariable(identifier, optional);
            if (o == null)
            {
                return default(T);
            }
            else if (o is T t)
            {
                return t;
            }
            else
            	throw new ArgumentException("Error E2072-12: parameter " + identifier + " is not a [" + typeof(T).Name + "].");
		}
	}

	public static class IExecutionContextTargetExtensions
	{
        /// <summary>
        /// Climbs to the context with no parent; a context without a parent returns itself, and ec
        /// must not be null.
        /// </summary>
        public static IExecutionContext GetTopLevelContext(this IExecutionContext ec)
        {
            while (ec.Parent != null)
            {
                ec = ec.Parent;
            }
            return ec;
        }

        public static bool TryGetParentTarget(this IExecutionContext ec, out IExecutionTarget target)
        {
            return ec.Target.TryGetParentTarget(out target);
        }

        /// <summary>
        /// Targets that do not implement permissions deny every role check and log a warning with a
        /// stack trace instead of throwing.
        /// </summary>
        public static bool IsCallerInRole(this IExecutionContext ec, Type roletype)
        {
            if (ec.Target is IExecutionTargetPermissions)
            {
                return ((IExecutionTargetPermissions)ec.Target).IsCallerInRole(ec, roletype);
            }
            else
            {
                Log.CreateWarning()
                    .WithHeader("R3560-01: target [" + ec.Target?.ToString()
                        + "] did not support permissions.").WithStackTrace().Submit();

                return false;
            }
        }

		/// <summary>
		/// Walks the parent chain to the first context that supports variables and throws
		/// NotSupportedException when the chain ends without one.
		/// </summary>
		public static IExecutionContextVariables GetVariables(this IExecutionContext ec)
		{
			while (true)
			{
				if (ec is IExecutionContextVariables)
				{
					return (IExecutionContextVariables)ec;
				}
                if ((ec = ec.Parent) == null)
                {
                    throw new NotSupportedException("Error E2060-21: execution context does not support variables.");
                }
            }
		}

		/// <summary>
		/// Lazily yields each context's command from innermost to outermost, including nulls for
		/// contexts without a command; the chain is read only as the caller enumerates.
		/// </summary>
		public static IEnumerable<object> GetCommandStack(this IExecutionContext ec)
		{
			while (ec!= null)
			{
				yield return ec.Command;
				ec = ec.Parent;
			}
		}

        public static IEnumerable<string> GetCommandStackNames(this IExecutionContext ec)
        {
            // Null commands are dropped and each remaining command is reduced to its type name,
            // quoted through SQLIDQuote.
            return GetCommandStack(ec)
                    .Where(e => (e!= null))
                    .Select(e => e.GetType().Name.SQLIDQuote());
        }


        /// <summary>
        /// The non-throwing form of GetContext: returns default(T), usually null, when no context
        /// in the chain implements T.
        /// </summary>
        public static T GetContainingContext<T>(this IExecutionContext ec)
        {
            while (ec != null)
            {
                if (ec is T ret)
                {
                    return ret;
                }
                ec = ec.Parent;
            }
            return default(T);
        }
	}

    public static class IExecutionContextTrustExtensions
    {
        /// <summary>
        /// The principal is set as the query's actor so trust is judged for that principal rather
        /// than for the context's own caller.
        /// </summary>
        public static TrustStatement QualifyTrust(this IExecutionContext ec, QUASADEX.Interfaces.IPrincipalHandle principal, object subject, object intent = null)
        {
            TrustStatement response;
            TrustQualifyCommand query = new TrustQualifyCommand(subject, intent);
            query.Actor = principal;
            ec.Target.ExecuteExtract<TrustStatement>(query, out response);
            return response;
        }

        /// <summary>
        /// Accepts only when the statement is an AcceptStatement; any other statement type, or a
        /// null response, gives false.
        /// </summary>
        public static bool QualifyTrustAccept(this IExecutionContext ec, QUASADEX.Interfaces.IPrincipalHandle principal, object subject, object intent = null)
        {
            var ts = ec.QualifyTrust(principal, subject, intent);
            return ts is AcceptStatement;
        }
    }

    public static class IExecutionTargetAccessControlExtensions
    {
        /// <summary>
        /// Builds a granted or denied report from the flag and runs it on the target with null
        /// options; nothing is returned.
        /// </summary>
        public static void ReportAccess(this IExecutionTarget et, bool granted, QUASADEX.Interfaces.IPrincipalHandle caller,
                object context, object method)
        {
            // The cast to the base report type gives both ternary branches a common type so one
            // variable can hold either report.
            var report = granted ? 
                (Commands.Security.Report.AccessReport) new QUASADEX.Commands.Security.Report.AccessGrantedReport() 
                : new QUASADEX.Commands.Security.Report.AccessDeniedReport();
            report.Caller = caller;
            report.Instance = context;
            report.Method = method;
            et.Execute(report, null);
        }

        /// <summary>
        /// Same as the principal overload, except the caller is recorded as a plain string.
        /// </summary>
        public static void ReportAccess(this IExecutionTarget et, bool granted, string caller,
                object context, object method)
        {
            var report = granted ? 
                (Commands.Security.Report.AccessReport) new QUASADEX.Commands.Security.Report.AccessGrantedReport() 
                : new QUASADEX.Commands.Security.Report.AccessDeniedReport();
            report.Caller = caller;
            report.Instance = context;
            report.Method = method;
            et.Execute(report, null);
        }
    }

    public static class IExecutionTargetAuthenticationExtensions
    {
        /// <summary>
        /// The manager is obtained by running an acquire command on the target and extracting the
        /// reply.
        /// </summary>
        public static QUASADEX.Interfaces.IAuthenticationManager GetAuthenticationManager(this IExecutionTarget et)
        {
            return et.ExecuteExtract<QUASADEX.Interfaces.IAuthenticationManager>(new QUASADEX.Commands.Security.AuthenticationManagerAcquireCommand());
        }
    }

    public static class IExecutionTargetConfigurationExtensions
    {
        /// <summary>
        /// Runs a configuration get command for the given identifier; optional is true by default,
        /// and the returned string is whatever the command result converts to.
        /// </summary>
        public static string GetSetting(this IExecutionTarget et, ConfigurationParameterIdentifier key, bool optional = true)
        {
            string value;
            et.ExecuteExtract<string>(out value, new PlatformConfigurationParameterGetCommand()
            {
                Identifier = key, 
                IsOptional = optional
            });
            return value;
        }

        /// <summary>
        /// Application settings and connection strings differ only in the identifier type wrapped
        /// around the key before GetSetting runs.
        /// </summary>
        public static string GetAppSetting(this IExecutionTarget et, string key, bool optional = true)
        {
            return et.GetSetting(new AppSettingsParameterIdentifier(){Name = key }, optional);
        }

        public static string GetConnectionString(this IExecutionTarget et, string key,  bool optional = true)
        {
            return et.GetSetting(new ConnectionStringParameterIdentifier() { Name = key }, optional);
        }
    }

    public static class IExecutionTargetConsoleExtensions
    {
        public static IConsoleManager GetConsoleManager(this IExecutionTarget et)
        {
            return et.ExecuteExtract<IConsoleManager>(new ConsoleManagerGetCommand());
        }

        /// <summary>
        /// Packs the URI and percentage into a progress item and sends it as a notification tagged
        /// with the console progress stereotype.
        /// </summary>
        public static void SendConsoleProgressNotification(this IExecutionTarget et, int percent, string uri, object source)
        {
            var notification = new ConsoleProgressReportItem() { URI = uri, PercentCompleted = percent };
            var stereotype = new ConsoleProgressNotificationStereoType();
            et.SendNotification(source, stereotype, notification);
        }
    }

    public static class IExecutionTargetContentTypeExtensions
	{
        public static IContentTypeMap GetContentTypeMap(this IExecutionTarget et)
        {
            IContentTypeMap map;
            et.ExecuteExtract<IContentTypeMap>(out map,
                new ContentTypeMapGetCommand());
            return map;
        }

        /// <summary>
        /// Reads the dictionary straight off the map, so a null map from the target would fail here
        /// rather than return null.
        /// </summary>
        public static Common.CommandDictionary GetContentTypeDictionary(this IExecutionTarget et)
        {
            IContentTypeMap map;
            et.ExecuteExtract<IContentTypeMap>(out map,
                new ContentTypeMapGetCommand());
            return map.ContentTypeDictionary;
        }

        /// <summary>
        /// Scans the query response in order and takes the first usable entry: a ready ContentType
        /// instance, or a Type deriving from ContentType that is instantiated through its
        /// parameterless constructor.
        /// </summary>
        public static ContentType GetContentTypeFromTypeDescriptor(this IExecutionTarget et, 
            QUASADEX.Commands.Content.ContentTypeDescriptor desc)
        {
            ContentType ret = null;
            ContentTypeQueryCommand query;
            query = new ContentTypeQueryCommand();
            query.Argument = desc;

            var tuple = et.ExecuteExtract<object[]>(query);
            var response = (object[])et.Execute(query);
            // Returns null when no entry qualifies, which the ByExtension and ByMimeType wrappers
            // turn into an unspecified content type.
            foreach (object o in response)
            {
                if (o is ContentType)
                {
                    ret = (ContentType)o;
                    break;
                }
                else if (o is Type && typeof(ContentType).IsAssignableFrom((Type)o))
                {
                    var t = (Type)o;
                    ret = (ContentType)Activator.CreateInstance(t);
                    break;
                }
            }
            return ret;
        }

		/// <summary>
		/// Never returns null: unmatched names or types fall back to an unspecified content type
		/// carrying the same file name and type string.
		/// </summary>
		public static ContentType GetContentTypeByExtension(this IExecutionTarget et, string filename, string ctype = null)
		{
            // Trailing slashes and backslashes are stripped so a path such as "docs/report.txt/"
            // is matched as "docs/report.txt"; a null file name stays null.
            filename = filename?.TrimEnd(new char[] { '/', '\\' });

            QUASADEX.Commands.Content.ContentTypeDescriptor desc = new QUASADEX.Commands.Content.ContentTypeDescriptor(filename, ctype);

            ContentType ret = et.GetContentTypeFromTypeDescriptor(desc);
            if (ret == null)
            {
                // create an empty content type for unspecified files
                ret = new UnspecifiedContentType(filename, ctype);
            }
            return ret;
		}

        /// <summary>
        /// Only the MIME type is set on the descriptor, so the match relies on it alone; the
        /// fallback carries no file name.
        /// </summary>
        public static ContentType GetContentTypeByMimeType(this IExecutionTarget et, string mimetype)
        {
            QUASADEX.Commands.Content.ContentTypeDescriptor desc = new QUASADEX.Commands.Content.ContentTypeDescriptor();
            desc.MimeType = mimetype;

            ContentType ret = et.GetContentTypeFromTypeDescriptor(desc);
            if (ret == null)
            {
                ret = new UnspecifiedContentType(null, mimetype);
            }
            return ret;
        }

        /// <summary>
        /// Conversion of the argument is left to the target's command handler; this method only
        /// wraps and extracts.
        /// </summary>
        public static ContentSpecifier ConvertToContentSpecifier(this IExecutionTarget et, object argument)
        {
            ContentSpecifier results;
            QUASADEX.Commands.Content.ConvertToContentSpecifierCommand command = new QUASADEX.Commands.Content.ConvertToContentSpecifierCommand();
            command.Argument = argument;
            et.ExecuteExtract<ContentSpecifier>(command, out results);
            return results;
        }
	}

    public static class IExecutionTargetContextExtension
    {
        public static bool IsNetworkTarget(this IExecutionTarget et)
        {
            return et is INetworkExecutionTarget;
        }

        /// <summary>
        /// Missing options are replaced by a fresh ExecutionOptions before a context factory is
        /// created for this target.
        /// </summary>
        public static IExecutionContext CreateContext(this IExecutionTarget target,
            ExecutionOptions options=null, IPrincipalHandle actor = null)
        {
            options = options ?? new ExecutionOptions();
            IExecutionContextFactory factory = Common.ObjectFactory.CreateInstance<IExecutionContextFactory>(target);
            IExecutionContext ret = factory.Create(null, options, actor);
            return ret;
        }
    }
    
    public static class IExecutionTargetCubeExtensions
    {
        public static ICubeNetworkManager GetCubeNetworkManager(this IExecutionTarget et)
        {
            return et.ExecuteExtract<QUASADEX.Interfaces.ICubeNetworkManager>(
                new QUASADEX.Commands.Cube.CubeNetworkManagerGetCommand());
        }

        /// <summary>
        /// The validator is created first, then the publication record is loaded with the given
        /// actor and validated; the same validator is returned after validation has run.
        /// </summary>
        public static IContingentManifestValidator LoadContingentManifest(this IExecutionTarget et, object argument, IPrincipalHandle actor=null)
        {
            IContingentManifestValidator validator;
            Common.ObjectFactory.CreateInstance<IContingentManifestValidator>(out validator);
            IReadOnlyPublicationRecord record = et.LoadPublication(argument, actor);
            validator.ValidateManifest(record);
            return validator;
        }
    }

    public static class IExecutionTargetDatabaseExtensions
    {
        public static QUASADEX.Interfaces.IDatabaseManager GetDatabaseManager(this IExecutionTarget et)
        {
            return et.ExecuteExtract<IDatabaseManager>(
                new DatabaseManagerGetCommand());
        }
    }

    public static class IExecutionTargetDeploymentExtensions
    {
        public static IPackageManager GetPackageManager(this IExecutionTarget et)
        {
            return et.ExecuteExtract<IPackageManager>(
                new QUASADEX.Commands.Deployment.PackageManagerGetCommand());
        }

        public static INamespaceHandle MountPackage(this IExecutionTarget et, object package)
        {
            return et.ExecuteExtract<INamespaceHandle>(
                new PackageMountCommand(package));
        }

        public static IPackageObject ResolvePackage(this IExecutionTarget et, object argument, object catalog = null)
        {
            return et.ExecuteExtract<IPackageObject>(
                new PackageResolveCommand() { 
                    Argument = argument,
                    Catalog = catalog
                });
        }

        public static IPackageObject LoadPackage(this IExecutionTarget et, object argument)
        {
            return et.ExecuteExtract<IPackageObject>(
                new PackageLoadCommand()
                {
                    Argument = argument
                });
        }
    }

    public static class IExecutionTargetDiagnosticExtensions
    {
        /// <summary>
        /// Sends every supplied item in one performance report command for the given source.
        /// </summary>
        public static void ReportPerformance(this IExecutionTarget et, object source, params PerformanceReportItem[] items)
        {
            et.Execute(new PerformanceReportCommand()
            {
                Source = source,
                Items = items,
            });
        }

        /// <summary>
        /// The item gets no explicit value kind, so it is reported with the item's default kind as
        /// an absolute count.
        /// </summary>
        public static void ReportPerformanceCount(this IExecutionTarget et, object source, 
            QUASADEX.StereoTypes.Diagnostics.PerformanceCounterStereoType counterid, 
            long absolutecount)
        {
            et.Execute(new PerformanceReportCommand()
            {
                Source = source,
                Items = new PerformanceReportItem[] {
                    new PerformanceReportItem(counterid, absolutecount)
                }
            });

        }

        /// <summary>
        /// Unlike ReportPerformanceCount, the item is marked as a duration so the value is read as
        /// elapsed time.
        /// </summary>
        public static void ReportPerformanceDuration(this IExecutionTarget et, object source, 
            QUASADEX.StereoTypes.Diagnostics.PerformanceCounterStereoType counterid,
            double duration)
        {
            et.Execute(new PerformanceReportCommand()
            {
                Source = source,
                Items = new PerformanceReportItem[] {
                    new PerformanceReportItem(counterid, duration ){ 
                        ValueKind = PerformanceValueKind.Duration }
                }
            });
        }

        /// <summary>
        /// The method object itself serves as the counter identifier here, instead of a counter
        /// stereotype.
        /// </summary>
        public static void ReportPerformanceMethodDuration(this IExecutionTarget et, object source, 
            object method,
            double duration)
        {
            PerformanceReportItem item = new PerformanceReportItem()
            {
                CounterIdentifier = method,
                Argument = duration,
                ValueKind = PerformanceValueKind.Duration
            };

            et.Execute(new PerformanceReportCommand()
            {
                Source = source,
                Items = new PerformanceReportItem[] {item}  
            });
        }
    }

    public static class IExecutionTargetExecuteExtensions
    {
        public static QUASADEX.Interfaces.ICommandTemplateFactory GetInfrastructureManager(this IExecutionTarget et)
        {
            return et.ExecuteExtract<QUASADEX.Interfaces.ICommandTemplateFactory>(
                new QUASADEX.Commands.Infrastructure.InfrastructureManagerGetCommand());
        }

        public static QUASADEX.Interfaces.IExtensionManager GetExtensionManager(this IExecutionTarget et)
        {
            return et.ExecuteExtract<QUASADEX.Interfaces.IExtensionManager>(
                new QUASADEX.Commands.Platform.PlatformExtensionManagerGetCommand());
        }

        /// <summary>
        /// True only for child targets whose parent is set; targets that are not children count as
        /// unparented.
        /// </summary>
        public static bool IsParented(this IExecutionTarget et)
        {
            return (et as IExecutionTargetChild)?.Parent != null;
        }

        /// <summary>
        /// Targets that are not stack targets report a depth of 0.
        /// </summary>
        public static int NestingDepth(this IExecutionTarget et)
        {
            if (et is QUASADEX.Interfaces.IExecutionTargetStack)
            {
                return ((QUASADEX.Interfaces.IExecutionTargetStack)et).NestingDepth;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Non-child targets and children without a parent both give false with parent set to null.
        /// </summary>
        public static bool TryGetParentTarget(this IExecutionTarget et, out IExecutionTarget parent)
        {
            parent = (et as IExecutionTargetChild)?.Parent;
            return (parent != null);
        }

        /// <summary>
        /// Follows parents until none is left; a target with no parent is its own root.
        /// </summary>
        public static IExecutionTarget GetRootTarget(this IExecutionTarget et)
        {
            IExecutionTarget parent;
            while (et.TryGetParentTarget(out parent))
            {
                et = parent;
            }
            return et;
        }

        /// <summary>
        /// The target must implement IExecutionTargetStack, since the direct cast throws
        /// InvalidCastException for any other target.
        /// </summary>
        public static bool TryGetOriginalTarget(this IExecutionTarget et, BinaryIdentifier targetid, out IExecutionTarget original)
        {
            return ((IExecutionTargetStack)et).TryGetNestedTarget(targetid, out original);
        }

        /// <summary>
        /// Central helper behind most methods here: a null target throws at once, missing options
        /// default to NoCapture, and the raw Execute result is converted to T by
        /// CommandResultConverter.
        /// </summary>
        public static T ExecuteExtract<T>(this IExecutionTarget et, object command, QUASADEX.Interfaces.ExecutionOptions options = null)
		{
			if (et == null) throw new ArgumentNullException("et");
            options = options ?? ExecutionOptions.NoCapture;
			T scalar;
			object result = et.Execute(command, options);
			scalar = CommandResultConverter.ExtractResult<T>(result);
			return scalar;
		}

        /// <summary>
        /// This overload takes no options, so the command always runs with NoCapture.
        /// </summary>
        public static void ExecuteExtract<T>(this IExecutionTarget et, object command, out T result)
        {
            result = et.ExecuteExtract<T>(command);
        }

        public static void ExecuteExtract<T>(this IExecutionTarget et, out T result, object command, QUASADEX.Interfaces.ExecutionOptions options = null)
        {
            result = et.ExecuteExtract<T>(command, options);
        }

		public static QUASADEX.Interfaces.IPrincipalHandle GetDefaultIdentity(this IExecutionTarget et)
        {
            QUASADEX.Interfaces.IPrincipalHandle handle;
            et.ExecuteExtract<QUASADEX.Interfaces.IPrincipalHandle>(
                new QUASADEX.Commands.Identity.IdentityGetDefaultCommand(), out handle);
            return handle;
        }

        /// <summary>
        /// The argument is attached to an identity reference create command and the reply is
        /// extracted as an identity reference.
        /// </summary>
        public static IIdentityReference ConvertToIdentityReference(this IExecutionTarget et, object argument)
        {
            IIdentityReference ir;
            et.ExecuteExtract<IIdentityReference>(out ir, 
                new QUASADEX.Commands.Identity.IdentityReferenceCreateCommand().WithArgument(argument));
            return ir;
        }

        /// <summary>
        /// The argument becomes the specifier of an access control define command, and the
        /// resulting list is extracted from the reply.
        /// </summary>
        public static IAccessControlList CreateACL(this IExecutionTarget et, object argument)
        {
            return et.ExecuteExtract<IAccessControlList>(new AccessControlDefineCommand()
                {  Specifier = argument
                });
        }
    }

	public static class IExecutionTargetExtensions
	{				
        /// <summary>
        /// Note the argument order: the requested name and the service name are passed to the
        /// specifier in reverse of this method's parameter order.
        /// </summary>
        public static bool CheckServicePermission(this IExecutionTarget et, object origin,
            QUASADEX.Interfaces.IPrincipalHandle caller, string servicename, string namerequested, params string[] scopes )
        {
            return et.CheckServicePermission(origin, caller,  
                new QUASADEX.Commands.Security.ServicePermissionSpecifier(namerequested, 
                    servicename, scopes));
        }

        /// <summary>
        /// The specifier's subject becomes the requested name and its service the service name; the
        /// answer is the IsGranted flag of the check result.
        /// </summary>
        public static bool CheckServicePermission(this IExecutionTarget et, object origin, 
            QUASADEX.Interfaces.IPrincipalHandle caller, ServicePermissionSpecifier spec )
        {                                                                        
            QUASADEX.Commands.Security.Results.ServicePermissionResult result;        
            et.ExecuteExtract<QUASADEX.Commands.Security.Results.ServicePermissionResult>(
                out result,
                 new ServicePermissionCheckCommand() { Caller = caller, 
                    NameRequested = spec.Subject, ServiceName = spec.Service, Origin = origin }.WithScopes(spec.Scopes)
                );
            return result.IsGranted;
        }

		public static QUASADEX.Interfaces.IDomainManager GetDomainManager(this IExecutionTarget et)
        {
            return et.ExecuteExtract<QUASADEX.Interfaces.IDomainManager>(
                new QUASADEX.Commands.Identity.DomainManagerGetCommand());
        }

        /// <summary>
        /// Returns the raw Execute result without extraction, so the caller gets whatever shape the
        /// convert command produces.
        /// </summary>
        public static object ResolveToHandles(this IExecutionTarget et, object argument)
        {
            return et.Execute(new SessionHandleCommandConvert() { Argument = argument });
        }

        public static void InstallComponent(this IExecutionTarget et, Type componenttype)
        {
            // Installation runs with Setup options rather than the NoCapture default used by
            // ExecuteExtract.
            et.Execute(new InstallComponentCommand().WithTypeRef(new DynamicTypeReference(componenttype)), QUASADEX.Interfaces.ExecutionOptions.Setup);
        }

        public static QUASADEX.Interfaces.IAddressBook GetAddressBook(this IExecutionTarget et)
        {
            return et.ExecuteExtract<QUASADEX.Interfaces.IAddressBook>(new AddressBookAcquireCommand());
        }

        public static QUASADEX.Interfaces.IMailRouterHandle GetMailRouter(this IExecutionTarget et)
        {
            QUASADEX.Interfaces.IMailRouterHandle handle;
            et.ExecuteExtract<QUASADEX.Interfaces.IMailRouterHandle>(out handle, new MailRouterGetCommand());
            return handle;
        }

        public static QUASADEX.Interfaces.IMailBoxHandle GetMailBox(this IExecutionTarget et)
        {
            return et.ExecuteExtract<QUASADEX.Interfaces.IMailBoxHandle>(new MailBoxGetCommand());
        }

        /// <summary>
        /// The factory is created anew on each call, and the owner is passed before the task URI
        /// and label, unlike this method's parameter order.
        /// </summary>
        public static IProgressReporter CreateProgressReporter(this IExecutionTarget et, String taskuri, String label, object owner = null)
        {
            return Common.ObjectFactory.CreateInstance<QUASADEX.Interfaces.IProgressReporterFactory>()
                .CreateProgressReporter(et, owner, taskuri, label);
        }
    }
}
