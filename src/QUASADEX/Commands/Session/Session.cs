namespace QUASADEX.Commands.Session
{
  using Attributes;


	// Session specifier.

	[Common.SyntaxSpecification(@"
        (
            identifier-with-suffix . Argument = Translate($) .
        |
            url-string . Argument = MakeString($) .
        |
            FROM 
            (
                ICommandWithTargetResult . Argument = $ . 
            |
                '(' ICommandWithTargetResult . Argument = $ . ')'
            )
        |
            SessionIdentifierSearchArgument . Argument = $ .
        )
    ")]
  public class ExecutionTargetSpecifier : Specifier
  {
    public object Argument;
  }
  
	// General handle for a session identifier.

	[Common.SyntaxSpecification(@"
        number . Number = MakeLong($) .
    ")]
  public class HandleSpecifier
  {
    /// <summary>
    /// Parsed from a number and kept as long.
    /// </summary>
    public long Number;
  }

  // Interface specifier.
  
	[Common.SyntaxSpecification(@"
        general-string . TypeSetReference = MakeString($) .
    ")]
  public class InterfaceSpecifier : Specifier
  {
    public object TypeSetReference;
  }

  // Accepted inbound and outbound messages.
  
  [Common.SyntaxSpecification]
  public class SessionAccessListCommand : SessionCommand { }

  // Session protocol version announcement from client to server where routing should
  // point to the server, or from the server to the client without requiring further
  // user interaction. Needed to complete the bidirectional commandhandler to client
  // connection and for additional routing configuration by the client. Can indicate
  // further requests from the client - such as an inquiry.

  [Attributes.SerializationSyntax( (Attributes.SyntaxIdentifier)30 )]
  [Common.IncludeType( typeof(SessionInquiryMessage) )]
  public class SessionAnnounceMessage : CommandMessage
  {
    /// <summary>
    /// Tags start at 16 to stay clear of tags used by the CommandMessage base.
    /// </summary>
    [Attributes.SerializationSyntax( 16 )]
    public BinaryIdentifier AdapterIdentifier;
    
    [Attributes.SerializationSyntax( 17 )]
		public Routing.TargetRoutingInfo[] Routing;
  }

  public class SessionAssetSharingCommand : SessionCommand { }

  /// <summary>
  /// Needs only minimal access, since it must run before the caller has authenticated.
  /// </summary>
  [Attributes.SerializationSyntax( (Attributes.SyntaxIdentifier)18 )]
  [Attributes.PermissionRequirement( typeof(Commands.Security.MinimalAccess) )]
  public class SessionAuthenticateCommand 
  {
    /// <summary>
    /// Opaque token bytes; their format is left to the authentication exchange.
    /// </summary>
    [Attributes.SerializationSyntax( 1 )]
    public byte[] Data;

    // The context (i.e.) endpoint where this token should be presented to;
    // the login endpoint without any scope further specified. Further restrictions
    // to the login can set after the authentication.
    
    [Attributes.SerializationSyntax( 2 )]
    public object Context;
  }

  [Attributes.SerializationSyntax( (Attributes.SyntaxIdentifier)19 )]
  public class SessionAuthenticateResult
  {
    [Attributes.SerializationSyntax( 1 )]
    public byte[] Data;
  }
  
  public class SessionCallbackRegisterCommand : SessionCommand
  {
    public object Callback;
    /// <summary>
    /// True registers the callback, false removes it.
    /// </summary>
    public bool Register;
  }

	[Common.SyntaxSpecification(@"
        (
            identifier-with-suffix . Destination = Translate($) .
        |
            FILE NamespacePathSpecifier . Destination = $ .
        |
            Anchor . Destination = $ . 
        |
            number . Destination = MakeLong($) .
        )
        (
            START . Start = 1 .
        |
            '{' 
            CommandSequence . Commands = $ .
            '}'
        )
    ")]
  public class SessionCaptureCommand : SessionCommand
  {
    public object Destination;
    public object Commands;
    public bool Start;
  }
  
	/// <summary>
	/// FINAL is optional; without it IsFinal stays false.
	/// </summary>
	[Common.SyntaxSpecification(@"
        [ FINAL . IsFinal = 1 . ]
    ")]
  public class SessionCaptureCommitCommand : SessionCommand
  {
    public bool IsFinal;
  }

  public abstract class SessionCaptureItem {}
}
