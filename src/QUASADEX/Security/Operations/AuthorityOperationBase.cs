/*
 * Turns loosely typed certificate-authority arguments into authority handles and connectors, and
 * runs three operations on top of them: reporting an authority's status with optional freshness
 * checks, activating a certificate request, and creating and starting a certificate authority.
 * AuthorityOperationBase rewrites an argument one step at a time (string, URI, endpoint, domain,
 * service binding, handle) until it reaches the wanted form. When no authority handle is
 * registered for a domain, it builds a remote handle over a connector. Each operation is set up
 * with fluent With... calls before Execute. The status and creation operations open a journal and
 * close it in a finally block.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Network;
using QUASADEX.Interfaces;
using QUASADEX.Logging;
using QUASADEX.Operations;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Security.Abstract;
using QUASADEX.Security.Connectors;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Collections;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Locators;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Platform;
using QUASADEX.Security.Remoting;
using QUASADEX.Commands.Content;
using QUASADEX.Commands.Content.Specifiers;
using Common;
using QUASADEX.ContentTypes;
using QUASADEX.ContentTypes.Security;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Results;
using Common.Collections;
using QUASADEX.Handles;
using QUASADEX.Configuration.CommandTypeSets;
using QUASADEX.Converter;
using QUASADEX.Converter.Rules;
using Security;
using Security.Interfaces.KeyStores;
using Security.ECIC;
using Security.Interfaces;
using QUASADEX.Security.Operations;

#pragma warning disable 1591

namespace QUASADEX.Security.Operations
{
  /// <summary>
  /// Shared conversion helpers for operations that need an authority handle or a connector to one.
  /// </summary>
  internal abstract class AuthorityOperationBase : SecurityOperation
  {
    public AuthorityOperationBase(IExecutionContext ec, OperationJournalWriter journal = null) :
        base(ec, journal)
    { }
    /// <summary>
    /// Each pass of the loop replaces the argument with a form nearer a connector, and the loop
    /// ends only on an IAuthorityConnector. For example, a host-name string becomes an
    /// InternetDomainSpecifier, then its resolved IDomainHandle, then the first authority endpoint
    /// in its manifest, then an execution target, and finally a RemoteAuthorityConnector. The first
    /// matching case wins, so the order of the cases decides how an object of several types is
    /// treated.
    /// </summary>
    protected IAuthorityConnector ValidateConnector(object argument, AuthorityConnectorParameters p)
    {
      IAuthorityConnector instance = null;
      // Both inputs are required; p is handed to whichever connector the chain ends up building.
      p = p ?? throw new ArgumentNullException();
      argument = argument ?? throw new ArgumentNullException();
      while (instance == null)
      {
        // Every intermediate form is journaled, so the journal records the whole conversion chain.
        Journal.Write("ConnectorArgument", argument);
        switch (argument)
        {
          case IAuthorityConnector a:
            instance = a;
            break;

          // A handle is wrapped directly and acts as the current Actor, with no network step.
          case IAuthorityHandle a:
            argument = new DirectAuthorityConnector(a, Actor, p);
            break;

          // A reached execution target is wrapped as a remote connector, with EC.Target as the
          // local side.
          case IExecutionTarget a:
            argument = new RemoteAuthorityConnector(EC.Target, a, p);
            break;

          case IAssetIdentifier _:
            argument = new AssetIdentifierToRConversionRule<IAuthorityHandle>()
                .Apply(EC, argument);
            break;

          // Strings that pass the host-name check become domain specifiers; all other strings are
          // parsed as URIs.
          case string a:
            argument = ValidateConnectorString(a);
            break;

          case Uri _:
            argument = new UriToEndPointConversionRule()
                .Apply(EC, argument);
            break;

          case NetworkEndPointDescriptor a:
            argument = ConnectNetworkEndpoint(a);
            break;

          // Only the first endpoint of a locator is tried; an empty locator is rejected here.
          case ServiceLocator a:
            argument = a.EndPoints.FirstOrDefault() ??
                throw new ArgumentException("E2863-79: specified service locator did not contain any endpoints.");
            break;

          case HostedIdentityLocator a:
            argument = SelectHostedIdentityService(a);
            break;

          case DomainSpecifier a:
            argument = ConvertDomainSpecifier(a);
            break;

          case IDomainHandle a:
            argument = ConvertDomainHandle(a);
            break;

          case IServiceBinding a:
            argument = ConnectServiceBinding(a);
            break;

          // Any type without a case stops the chain with a conversion exception naming the
          // connector type.
          default:
            throw new ControllerConversionException(this, argument, typeof(AuthorityConnector), 108);
        }
      }
      Journal.Write("Connector", instance);
      return instance;
    }
    /// <summary>
    /// The first loop reduces the argument to a DomainSpecifier or an IAuthorityHandle, and then a
    /// domain is mapped to a handle. A globally registered handle is used if there is one;
    /// otherwise a remote authority is built for the domain name as realm. For a string, the email
    /// check runs first, so a name containing '@' yields the domain after its first '@', while a
    /// bare host name is used whole.
    /// </summary>
    protected IAuthorityHandle ValidateAuthority(object argument, bool allowdefault = false)
    {
      DomainSpecifier ds = null;
      DomainServiceSpecifier dss;
      IAuthorityHandle result = null;
      object item;
      object auth_binding = null;
      while (true)
      {
        if (argument == null)
        {
          // With allowdefault the platform domain is substituted, and the next pass accepts it as
          // a DomainSpecifier.
          if (allowdefault)
            argument = SelectDefaultAuthority();
          else
            throw new ArgumentException("E2175-07: authority argument required.");
        }
        else if (argument is DomainSpecifier)
          break;
        else if (argument is string)
        {
          if (NameValidation.ValidateEmailName((string)argument))
          {
            argument = new InternetDomainSpecifier(((string)argument)
                .Split('@').Skip(1).First());
          }
          else if (NameValidation.ValidateHostName((string)argument))
            argument = new InternetDomainSpecifier((string)argument);
          else
            throw new ArgumentException("E2127-12: expected email or host-name");
        }
        else if (argument is IAssetIdentifier)
        {
          // The extracted value goes through the loop again, so it must end up as a handle or a
          // domain.
          argument = new AssetIdentifierMultiExtractionRule(new[] {
            typeof(IAuthorityHandle)
          }).Apply(EC, argument);
        }
        else if (argument is IAuthorityHandle)
          break;
        else
          throw new ArgumentException($"E2177-06: unable to convert [{argument}] into a certificate-authority.");
      }
      if (argument is DomainSpecifier)
      {
        ds = (DomainSpecifier)argument;
        dss = new DomainServiceSpecifier()
        {
          Domain = ds,
          Specifier = new AuthorityServiceSpecifier()
        };
        // The domain itself is the connector argument by default; a registered authority service
        // binding replaces it below, so the connector uses the binding's first endpoint instead of
        // resolving the domain manifest.
        auth_binding = ds;
        if (TryQueryAssetForAuthorityName(dss, out item))
        {
          result = item as IAuthorityHandle;
          if (result != null)
          { }
          else if (item is IServiceBinding)
            auth_binding = item;
        }
        // Reached when nothing was registered or when only a binding was found.
        if (result == null)
          result = CreateRemoteAuthority(auth_binding, ds.Name);
      }
      else if (argument is IAuthorityHandle)
        result = (IAuthorityHandle)argument;
      else
        throw new InvalidOperationException($"E2177-07: unexpected inability using [{argument}].");
      return result;
    }
    /// <summary>
    /// Returns the first registered asset that is an authority handle, or a service binding for the
    /// authority service. Bindings for other services are skipped with a warning, and other asset
    /// types are skipped silently. The result is true only when such an item was found.
    /// </summary>
    protected bool TryQueryAssetForAuthorityName(object selector, out object result)
    {
      result = null;
      var items = Target.QueryGlobalAssets(selector);
      foreach (var item in items)
      {
        if (item is IAuthorityHandle)
        {
          result = item;
          break;
        }
        else if (item is IServiceBinding)
        {
          var binding = (IServiceBinding)item;
          if (binding.Service is AuthorityServiceSpecifier)
          {
            result = item;
            break;
          }
          else
            Warning($"W2192-03: service binding [{item}] was not used for [{selector}].");
        }
      }
      return result != null;
    }
    /// <summary>
    /// The authority this target runs for the domain of a name (an email's domain, a host name
    /// itself; no name: the platform domain); unlike <see cref="ValidateAuthority"/> no remote
    /// authority stands in for a missing local one.
    /// </summary>
    protected ILocalAuthorityHandle SelectLocalAuthority(string name)
    {
      // No name means the platform domain, an email-shaped name means the text after its last '@',
      // and any other name is used as a domain as it is. The cast holds because
      // SelectDefaultAuthority builds an InternetDomainSpecifier.
      var domain = name == null ? ((InternetDomainSpecifier)SelectDefaultAuthority()).Name
          : NameValidation.ValidateEmailName(name) ? name.Split('@').Last() : name;
      var selector = new DomainServiceSpecifier()
      {
        Domain = new InternetDomainSpecifier(domain),
        Specifier = new AuthorityServiceSpecifier()
      };
      // A registered remote handle or a service binding fails this pattern and ends in the
      // exception below.
      if (TryQueryAssetForAuthorityName(selector, out var item) && item is ILocalAuthorityHandle local)
        return local;
      throw new AuthorityNotFoundException("E2174-40: no authority for domain " + domain.Quote() + " runs on [" + Target + "].");
    }
    private object ConnectServiceBinding(IServiceBinding argument)
    {
      // Only the binding's first endpoint is connected; First throws when the binding lists none.
      return ConnectNetworkEndpoint(argument.EndPoints.First());
    }
    private object ValidateConnectorString(string argument)
    {
      if (NameValidation.ValidateHostName(argument))
        return new InternetDomainSpecifier(argument);
      else
        return new StringToUriConversionRule().Apply(EC, argument);
    }
    /// <summary>
    /// Evaluates the endpoint, rejects it when it names the session's own host, journals it, and
    /// opens an execution target restricted to the security command type set.
    /// </summary>
    private IExecutionTarget ConnectNetworkEndpoint(NetworkEndPointDescriptor ep)
    {
      ep = NetworkConverter.EvaluateEndPoint(EC, ep);
      ValidateNetworkRequestApplicable(ep);
      Journal.Write("AuthorityEndPoint", ep);
      var target = NetworkConverter.ConnectExecutionTarget(EC, ep, Actor, (ITypeSet)new SecurityCommandTypeSet());
      return target;
    }
    private void ValidateNetworkRequestApplicable(NetworkEndPointDescriptor ep)
    {
      // s0 is null when the session is not a network session or carries no requested URI, and then
      // no check is made.
      string s0 = (EC.Options.RemoteSession as NetworkSessionDescriptor)?.URIRequested;
      string s1 = NetworkConverter.ConvertToURL(EC, ep);
      // An endpoint whose host name equals the host the current session was requested on is
      // refused with a configuration error.
      if ((s0 != null) && UriConverter.AreHostNamesEqual(s0, s1))
      {
        throw new AuthorityConfigurationException(
            "E2178-01: certificate authority unavailable at " +
            s1.Quote() + ".");
      }
    }
    private ServiceLocator SelectHostedIdentityService(HostedIdentityLocator locator)
    {
      // Takes the first listed service that matches the authority service type, and throws when
      // there is none.
      var result = ServiceLocatorConverter.SelectService(locator.Services, typeof(AuthorityServiceSpecifier)).FirstOrDefault();
      if (result == null)
        throw new AuthorityNotFoundException("E2108-04: hosted identity locator does not contain an authority service locator.");
      return result;
    }
    private NetworkEndPointDescriptor ConvertDomainHandle(IDomainHandle domain)
    {
      // Only endpoints that the domain manifest lists for the authority service count; the first
      // one is used.
      var searchpoints = ServiceLocatorConverter.ExtractEndPoints(domain.Manifest, new AuthorityServiceSpecifier());
      if (!searchpoints.Any())
      {
        throw new AuthorityNotFoundException(
            "E2174-35: domain " + domain.Name.Quote() +
            " does not offer an authority service.");
      }
      var result = searchpoints.First();
      return result;
    }
    private IDomainHandle ConvertDomainSpecifier(DomainSpecifier argument)
    {
      IDomainHandle result;
      // The domain is resolved by running a manifest resolve command on the execution target.
      var command = new DomainManifestResolveCommand();
      command.Domain = argument;
      EC.Target.ExecuteExtract(command, out result);
      return result;
    }
    private IAuthorityHandle CreateRemoteAuthority(object domspec, string realm)
    {
      IAuthorityHandle result;
      // Any failure while building the connector, such as a domain without an authority service,
      // is rethrown as a connector error that names the realm.
      try
      {
        IAuthorityConnector connector;
        var parameters = new AuthorityConnectorParameters();
        // The realm travels to the connector through its parameters.
        parameters.Realm = realm;
        connector = ValidateConnector(domspec, parameters);
        result = new RemoteAuthorityHandle(Target, connector);
      }
      catch (Exception x)
      {
        throw new AuthorityConnectorException(
            "E2576-02: authority " + realm.Quote() + " remote connector error.", x);
      }
      return result;
    }
    private object SelectDefaultAuthority()
    {
      CatalogDomainInfo result;
      {
        // The platform domain is read from the current target and wrapped as an internet domain
        // specifier.
        Target.ExecuteExtract(
            new PlatformDomainGetCommand(),
            out result);
      }
      return new InternetDomainSpecifier(result.Domain);
    }
  }
  /// <summary>
  /// Reports an authority's certificate and supported domains, then runs the requested freshness
  /// actions; Execute returns every result in the order it was added.
  /// </summary>
  internal class AuthorityStatusOperation : AuthorityOperationBase
  {
    public AuthorityStatusOperation(
        IExecutionContext ec,
        OperationJournalWriter journal = null) :
        base(ec, journal)
    {
      _arguments = new List<object>();
      _actions = new Queue<Action>();
      _results = new List<object>();
    }
    public AuthorityStatusOperation WithAuthority(object argument)
    {
      _argumentauthority = argument;
      return this;
    }
    public AuthorityStatusOperation WithArguments(List<object> arguments)
    {
      _arguments.AddRange(arguments);
      return this;
    }
    /// <summary>
    /// Only string arguments are read, case-insensitively; others are skipped. Actions are queued
    /// in argument order, and an unknown string throws before any action runs.
    /// </summary>
    private void ValidateArguments()
    {
      foreach (var argument in _arguments)
      {
        var item = argument;
        if (item is string)
        {
          var action = ((string)item).ToLower();
          switch (action)
          {
            case "freshness-check":
              // false only reports freshness; true below also re-signs stale principals.
              _actions.Enqueue(() => FreshnessCheck(false));
              break;

            case "freshness-validate":
              _actions.Enqueue(() => FreshnessCheck(true));
              break;

            default:
              throw new ArgumentException(
                  $"E2253-10: authority status argument {action.Quote()} was not supported.");
          }
        }
      }
    }
    private readonly List<object> _arguments;
    private readonly Queue<Action> _actions;
    private readonly List<object> _results;
    private object _argumentauthority;
    private IAuthorityHandle _authority;
    /// <summary>
    /// Resolved on first use and cached; the default authority is not allowed, so a missing
    /// authority argument throws.
    /// </summary>
    protected IAuthorityHandle Authority
    {
      get => _authority ?? (_authority = ValidateAuthority(_argumentauthority));
    }
    public object[] Execute()
    {
      var startverbose = ShowVerbose;
      var log = Log.CreateDebug()
          .WithHeader("M2197-09: authority status ...");
      CreateJournal();
      try
      {
        ValidateAuthority(_argumentauthority);
        ValidateArguments();
        // The certificate information is always the first result, ahead of anything the queued
        // actions add.
        var result =
            new AuthorityCertificateInformation();
        result.Certificate = Authority.Identity?.GetCertificateContent();
        result.Domains = Authority.SupportedDomains.ToArray();
        AddResult(result);
        // Actions run in queue order and each adds its own results.
        while (_actions.Any())
          _actions.Dequeue()();
        log = log.WithHeader("M2197-09: {0}",
            "authority status " +
            Authority.Identity.Name.Quote() + " successful.");
      }
      catch (Exception x)
      {
        // The failure is logged with its summary and then rethrown unchanged; the journal is
        // closed in the finally block either way.
        log = log.WithHeader("E2197-10: {0}",
            "authority [" + _argumentauthority + "] status failed:\n" +
            x.ToSummaryString());
        throw;
      }
      finally
      {
        EndJournal(log, startverbose);
      }
      return _results.ToArray();
    }
    private void AddResult(object argument) => _results.Add(argument);
    /// <summary>
    /// Needs the authority identity as a principal, which is used to load the queried certificates.
    /// Every query result is stepped toward a principal: raw bytes become a typed binary specifier,
    /// that is loaded as a certificate, and a certificate is loaded through the identity into a
    /// principal. Results of any other type are logged and dropped.
    /// </summary>
    private void FreshnessCheck(bool resign)
    {
      var ident = Authority.Identity as IPrincipalHandle ??
          throw new ArgumentException(
              "E2253-21: authority principal required.");
      var principals = new List<IPrincipalHandle>();
      AuthorityFreshnessStatusCollection collection;
      foreach (var item in Authority.QueryCertificates(new AuthorityCertificateSearchArgument()))
      {
        object item2 = item;
        while (true)
        {
          if (item2 is IPrincipalHandle)
          {
            principals.Add((IPrincipalHandle)item2);
            break;
          }
          else if (item2 is ICertificate)
            item2 = ident.LoadCertificate(EC, (ICertificate)item2);
          else if (item2 is byte[])
          {
            var spec = new BinaryContentSpecifier((byte[])item2);
            spec.ContentType = new ECICertificateContentType();
            item2 = spec;
          }
          else if (item2 is BinaryContentSpecifier)
            item2 = new ECICertificateFactory().Load(((BinaryContentSpecifier)item2).Data);
          else
          {
            Log.Warning("E2253-22: authority status query result [" +
                item2 + "] was not used.");
            break;
          }
        }
      }
      Log.Information("M2253-23: CA freshness check {0} certificate(s) ...",
          principals.Count);
      // The collection is added to the results before it is filled, so any re-sign results added
      // later follow it.
      AddResult(collection =
          new AuthorityFreshnessStatusCollection());
      foreach (var p in principals)
      {
        // The principal is refreshed before IsFresh is read, so the reported state reflects the
        // latest data.
        p.Refresh(PrincipalRefreshOption.All);
        var item2 = new AuthorityFreshnessStatusResult();
        {
          item2.Identity =
              p.GetIdentityReference(PrincipalReferenceKind.Explicit);
          item2.IsFresh = p.IsFresh;
        }
        // A stale principal in validate mode is re-signed and marked updated. Otherwise a fresh
        // principal is marked present and a stale one notfound.
        if (!item2.IsFresh && resign)
        {
          item2.WasGenerated = ReIssueFreshness(p);
          item2.State = ObjectState.updated;
        }
        else
          item2.State = (p.IsFresh) ? ObjectState.present : ObjectState.notfound;
        collection.Items.Add(item2);
      }
    }
    /// <summary>
    /// Runs a freshness sign command with this authority as signer and the principal as subject,
    /// then adds the sign result to the results.
    /// </summary>
    private bool ReIssueFreshness(IPrincipalHandle principal)
    {
      AuthorityFreshnessSignResult result;
      var command =
          new AuthorityFreshnessSignCommand();
      {
        command.Signer = Authority;
        command.Subject = principal;
      }
      Target.ExecuteExtract(out result, command);
      AddResult(result);
      return true;
    }
  }
  /// <summary>
  /// Activates a certificate request by setting its activation code and running its protocol from
  /// the start.
  /// </summary>
  internal class CertificateActivateOperation : SecurityOperation
  {
    private CertificateActivateCommand _node;
    private ICertificateRequestHandle _request;
    protected ICertificateRequestHandle Request
    {
      get => ValidateRequest();
    }
    public CertificateActivateOperation(
        IExecutionContext ec,
        OperationJournalWriter journal = null) :
        base(ec, journal)
    { }
    public CertificateActivateOperation WithNode(
        CertificateActivateCommand node)
    {
      _node = node;
      return this;
    }
    public ICertificateRequestHandle Execute()
    {
      // The request is resolved inside the try block, so a missing request also surfaces as an
      // activation error.
      try
      {
        Request.SetActivationCode(_node.ActivationCode);
        Request.RunProtocol(Request.Protocol.Start());
      }
      catch (Exception x)
      {
        throw new CertificateActivationException(
            "E2177-02: certificate activation error.", x);
      }
      return Request;
    }
    /// <summary>
    /// The request comes from the node's Request value once and is then cached; a conversion that
    /// yields null throws.
    /// </summary>
    private ICertificateRequestHandle ValidateRequest()
    {
      return _request ??
          (_request = SecurityConverter.ConvertToCertificateRequest(EC, _node.Request) ??
          throw new ArgumentException(
              "E2177-01: certificate request required."));
    }
  }
  /// <summary>
  /// Builds an authority handle from the node's certificate principal, parameters, suffixes, label,
  /// logs and public endpoints, then starts it.
  /// </summary>
  internal class CertificateAuthorityCreateOperation : SecurityOperation
  {
    private IPrincipalHandle _principal;
    private readonly List<IAuthorityLogHandle> _logs;
    private List<NetworkEndPointDescriptor> _endpoints;
    protected IPrincipalHandle AuthorityIdentity
    {
      get => ValidateAuthorityIdentity();
    }
    protected CertificateAuthorityCreateCommand Node
    {
      get;
      private set;
    }
    public CertificateAuthorityCreateOperation(
        IExecutionContext ec,
        OperationJournalWriter journal = null) :
        base(ec, journal)
    {
      _logs = new List<IAuthorityLogHandle>();
    }
    public CertificateAuthorityCreateOperation WithNode(
        CertificateAuthorityCreateCommand node)
    {
      Node = node;
      return this;
    }
    public IAuthorityHandle Execute()
    {
      AuthorityHandle authority;
      IPrincipalHandle iident;
      IEnumerable<ISecurityPrincipal> keystoreman;
      AuthorityParameters parameters;
      ILogMessageTemplate logger = Log
          .CreateDebug()
          .WithHeader("M2197-23: certificate authority creation ...");
      var verbose = true;
      CreateJournal();
      Key key;
      try
      {
        // These three validations must run before the handle is built, because the loops below
        // read _logs and _endpoints.
        iident = ValidateAuthorityIdentity();
        ValidateAuthorityLogs();
        ValidatePublicEndPoints();
        // Absent or empty key store managers give an empty list rather than null.
        if ((Node.KeyStoreManagers != null) && Node.KeyStoreManagers.Any())
        {
          keystoreman = Node.KeyStoreManagers
              .Select(s =>
              SecurityConverter.ConvertToPrincipalHandle(EC, s, default, default(IKeyStoreHandle)))
              .ToList();
        }
        else
          keystoreman = new ISecurityPrincipal[0];
        key = iident.GetPublicKey();
        // The authority's own public key is marked trusted in its key store before the handle is
        // built.
        iident.GetService<IKeyStoreTrust>().SetTrusted(key, true);
        parameters = new AuthorityParameters();
        parameters.DisableActivationMessageSending = ExpressionConverter.
                ConvertToBoolean(EC, Node.DisableActivationMessageSending, true);
        parameters.EnableAnonymousSubscribers = Node.EnableAnonymousSubscribers;
        parameters.StaticActivationCode = Node.ActivationCode;
        parameters.DisableFreshnessPublication = Node.DisableFreshnessPublication;
        parameters.AcceptHostNames = Node.AcceptHostNames;
        parameters.Catalog = Node.Catalog;
        if (Node.ActivationSender != null)
        {
          parameters.ActivationSender = MailConverter
              .ConvertToRecipientSpecifier(EC, Node.ActivationSender);
        }
        authority = new AuthorityHandle(iident, parameters);
        foreach (var m in Node.Suffixes)
          authority.AddSuffix(m);
        authority.TrustedKeyStoreManagers = keystoreman;
        ApplyLabel(authority, Node.Label);
        foreach (var item in _logs)
          authority.AddAuthorityLog(item);
        foreach (var item in _endpoints)
          authority.AddPublicEndPoint(item);
        // Start is called only after every suffix, log and endpoint has been added.
        authority.Start();
        logger = logger
            .WithEventCode(this,
            "CertificateAuthorityCreate")
            .WithSeverity(LogSeverity.Debug)
            .WithHeader(
            "M2060-19: certificate authority {0} created handle {1} using key {2}.",
            iident.PrimaryName.Quote(),
            authority.ID,
            key.ID.To20String());
      }
      catch (Exception x)
      {
        // The failure is logged at error severity, then rethrown wrapped; the journal is still
        // closed in the finally block.
        logger = logger
            .WithHeader(
            "E2253-26: certificate authority creation failed:\n{0}",
            x.ToSummaryString())
            .WithExceptionData(x)
            .WithSeverity(LogSeverity.Error);
        verbose = true;
        throw new ApplicationException(
            "E2253-26: certificate authority creation failed.", x);
      }
      finally
      {
        EndJournal(logger, verbose);
      }
      return authority;
    }
    /// <summary>
    /// The principal is converted from the node's certificate once and then cached.
    /// </summary>
    private IPrincipalHandle ValidateAuthorityIdentity()
    {
      return _principal ??
          (_principal = SecurityConverter.ConvertToPrincipalHandle(EC, Node.Certificate));
    }
    /// <summary>
    /// Each call appends to _logs, so it runs once per Execute.
    /// </summary>
    private void ValidateAuthorityLogs()
    {
      IAuthorityLogHandle l;
      foreach (var item in Node.AuthorityLogs)
      {
        l = SecurityConverter.ConvertToAuthorityLog(EC, item);
        _logs.Add(l);
      }
    }
    /// <summary>
    /// Endpoints are converted once and cached for the later loop.
    /// </summary>
    private void ValidatePublicEndPoints()
    {
      if (_endpoints == null)
        _endpoints = Node.PublicEndPoints.Select(ValidateEndPoint).ToList();
    }
    /// <summary>
    /// Converts an argument to an endpoint, then evaluates it the same way as the connector path
    /// does.
    /// </summary>
    private NetworkEndPointDescriptor ValidateEndPoint(object argument)
    {
      var ep = NetworkConverter.ConvertToEndPoint(EC, argument);
      ep = NetworkConverter.EvaluateEndPoint(EC, ep);
      return ep;
    }
  }
}
