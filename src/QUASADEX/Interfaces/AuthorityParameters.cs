using QUASADEX.Commands.Mail;

namespace QUASADEX.Interfaces
{
  /// <summary>
  /// Inputs for connecting to an authority.
  /// </summary>
  public class AuthorityConnectorParameters
  {
    public string Realm;              // by default, the authority names domains using this realm
    public string RequestedName;
  }

  public class AuthoritySessionOptions
  {
    public IExecutionContext RequestingContext;

  }

  /// <summary>
  /// Authority creation settings. Every flag defaults to false, so the sending and publication
  /// behaviours are on unless disabled.
  /// </summary>
  public class AuthorityParameters
  {
    public bool AcceptHostNames;      // If true, authority will accept a host name request, creating a subdomain implicitly.
    public MailRecipientSpecifier ActivationSender;
    public bool DisableActivationMessageSending;  // Don't send the domain password to new subscribers.
    public bool DisableFreshnessPublication;      // Don't publish a new authority manifest on subscribe, suspend, or name.
    public bool EnableAnonymousSubscribers;       // Allow anonymous subscriptions.
    public string StaticActivationCode;           // static password.
    public string PublicURL;                      // If provided, authority's public address, this overrides what the platform reports.
    public dynamic Catalog;
  }

  public class AuthorityCertificateSearchArgument
  {
  }
}
