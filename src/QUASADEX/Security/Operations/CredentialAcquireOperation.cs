/*
 * Obtains a credential for a requested service on behalf of the node's actor and returns the
 * gathered objects in a CredentialResult. WithNode must be called first, because the location,
 * service and action values are all read lazily from the node. Execute picks an action handler
 * based on the service type. For HTTP, the handler returns the actor's web cookie container, and
 * when interaction is allowed and an actor is known, it also returns an authenticated web client.
 * For SMTP relay and SSH, an identity inquiry finds stored credential content, which is then
 * loaded into a credential object. Everything that happens is written to the operation journal and
 * summarised in a single debug message.
 */
using QUASADEX.Catalog;
using QUASADEX.Catalog.Operations;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Diagnostics;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Language;
using QUASADEX.Language.Syntax;
using QUASADEX.Trust;
using QUASADEX.Operations;
using QUASADEX.Security.Credentials;
using Common;
using Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace QUASADEX.Security.Operations
{
	/// <summary>
	/// Provides services to obtain the credential for authenticating against a particular service.
	/// </summary>
	/// <seealso cref="QUASADEX.Operations.StandardOperation" />
	class CredentialAcquireOperation : StandardOperation
	{
		/// <summary>
		/// Each Lazy field runs its Validate method on first read and keeps the result. In the
		/// default Lazy mode an exception thrown by the factory is cached too, so a bad node
		/// argument fails the same way on every later read.
		/// </summary>
		private readonly Lazy<object> _servicerequested;
		private readonly Lazy<ActionDescriptor> _action;
		/// <summary>
		/// Progress notes added by AddMessage and ScheduleAction; BuildErrorMessage lists them one
		/// per line.
		/// </summary>
		private readonly List<String> _messages;
		private readonly Lazy<Uri> _location;

		protected CredentialAcquireOperation.ActionDescriptor Action { get => _action.Value; }
		/// <summary>
		/// Read from the node on every access, not cached, so it reflects the node as it is at that
		/// moment.
		/// </summary>
		protected Boolean Interact { get => Node.AllowInteraction; }
		protected String Location { get => _location.Value?.ToString(); }
		protected CredentialAcquireCommand Node { get; private set; }
		protected Object ServiceRequested { get => _servicerequested.Value; }

		#region Constructors

		public CredentialAcquireOperation(IExecutionContext ec, OperationJournalWriter journal = null)
			: base(ec, journal)
		{
			_action = new Lazy<ActionDescriptor>(ValidateAction);
			_servicerequested = new Lazy<Object>(ValidateServiceRequested);
			_location = new Lazy<Uri>(ValidateLocation);
			_messages = new List<String>();
		}

		#endregion Constructors
		#region Properties

		/// <summary>
		/// Verbose output is enabled either by the base setting or by turning on the
		/// CredentialAcquireTraceFlag class trace.
		/// </summary>
		protected override Boolean ShowVerbose { get => base.ShowVerbose || Common.ClassTrace.IsTraceEnabled(typeof(CredentialAcquireTraceFlag)); }

		#endregion Properties
		#region Methods

		/// <summary>
		/// Required before Execute: a null node throws here, and the node's actor becomes the
		/// operation's actor.
		/// </summary>
		public CredentialAcquireOperation WithNode(CredentialAcquireCommand node)
		{
			Node = node ?? throw new ArgumentNullException("node");
			SetActor(Node.Actor);
			return this;
		}

		/// <summary>
		/// Resolves the node's location argument into an absolute Uri, converting it step by step.
		/// For example, a LabelSyntax is turned into a string on the first pass, and the second
		/// pass parses that string. A relative string such as "a/b" throws. A null argument, or a
		/// conversion that yields null, ends the loop with a null result, which makes Location
		/// null.
		/// </summary>
		private Uri ValidateLocation()
		{
			var result = default(Uri);
			var argument = Node.Location;

			while (null == result)
			{
				if (argument == null)
					break;

				switch (argument)
				{
					case Uri v:
						result = v;
						break;
					case String v:
						if (!Uri.TryCreate(v, UriKind.Absolute, out result))
							throw new ArgumentException("E2649-05: credential location must be an URI.");
						break;
					case LabelSyntax _:
					case ExpressionSyntax _:
						argument = base.ExpressionConverter.ConvertToString(EC, argument);
						break;
					default:
						throw new ArgumentException($"E2489-03: credential location argument [{argument}] must be an URI.");
				}
			}

			return result;
		}

		private Object ValidateServiceRequested()
		{
			return Node.ServiceRequested ?? throw new ArgumentException($"E4086-14: credential acquisition requires service specification.");
		}

		/// <summary>
		/// Chooses the handler. HTTP with interaction enabled and a known actor runs
		/// AuthenticateECAP; any other HTTP request only returns the cookie container. SMTP relay
		/// and SSH run QueryServiceCredential with the service captured in the closure. Any other
		/// service type throws NotSupportedException.
		/// </summary>
		private ActionDescriptor ValidateAction()
		{
			var service = ServiceRequested;
			var result =
				service switch
				{
					HttpServiceSpecifier _ => (Interact && base.Actor != null) ? new ActionDescriptor(AuthenticateECAP, nameof(AuthenticateECAP)) : new ActionDescriptor(GetCookieContainer, nameof(GetCookieContainer)),
					SmtpRelayServiceSpecifier _ or
					SshServiceSpecifier _ => new ActionDescriptor((() => QueryServiceCredential(service)), nameof(QueryServiceCredential)),
					_ => throw new NotSupportedException($"E2242-13: unable to provide credential for service [{service.GetType().Name}].")
				};

			return result;
		}

		public CredentialResult Execute()
		{
			var result = new CredentialResult();
			var visualize = ShowVerbose;
			var debugmessage = default(ILogMessageTemplate);

			// The journal has to be opened before the try block, because the finally block always
			// closes it.
			CreateJournal();

			debugmessage = Common.Log.CreateDebug().WithHeader("E2148-32: credential-acquire ...").WithData(Node);

			try
			{
				// collect...

				result.Location = Location;
				Journal.Write(nameof(Interact), Interact);
				Journal.Write(nameof(Actor), Actor);
				// The handler is a lazy iterator, so ToArray is what actually runs its body, here
				// inside the try block.
				result.Items = Action.Action().ToArray();
				Journal.Write("Result", result.Items);

				// An empty item list counts as failure, but it does not throw.
				result.Status =
					(result.Items.Length > 0)
						? ObjectState.completed
						: ObjectState.failed;

				// compile...

				debugmessage = debugmessage.WithSeverity(Common.LogSeverity.Information)
					.WithHeader("E2148-32: credential-acquire completed successfully:")
					.WithData(new { Location, Actor?.Name, ServiceRequested }.ToDebugString());
			}
			catch (Exception E)
			{
				debugmessage = debugmessage.WithSeverity(Common.LogSeverity.Error)
					.WithHeader($"E2019-06: credential acquisition failed [{E.GetType().Name}]:")
					.WithExceptionData(E)
					.WithStackTrace();

				result.Status = ObjectState.failed;

				// Exceptions that already implement IGeneralException are rethrown unchanged; any
				// other exception is wrapped in a CredentialAcquireException that names the actor.
				if (E is IGeneralException)
					throw;
				throw new CredentialAcquireException($"E2019-06: credential acquire user {Actor?.Name?.Quote()} failed.", E);
			}
			finally
			{
				EndJournal(debugmessage, visualize);
			}

			return result;
		}

		/// <summary>
		/// Yields two items, in order: the actor's cookie container, then the authenticated client.
		/// ActorRequired means that a missing actor fails at this point.
		/// </summary>
		private IEnumerable<Object> AuthenticateECAP()
		{
			var actor = ActorRequired;
			var authuri = DeriveAuthenticatedServiceURI();
			var cookies = EC.Target.GetWebCookieManager(actor).GetCookieContainer();
			var client = cookies.QueryCredential(Location) as IWebClientAuthentication;

			// If no client is registered for the location, authentication runs inside the cookie
			// manager's Synchronize call. SynchronizeAuthentication checks the container again
			// before creating a client.
			if (client == null)
				cookies.Manager.Synchronize(cookies, () => client = SynchronizeAuthentication(cookies, actor, authuri));

			yield return cookies;
			yield return client;
		}

		private IEnumerable<Object> GetCookieContainer()
		{
			yield return EC.Target.GetWebCookieManager(base.Actor).GetCookieContainer();
		}

		/// <summary>
		/// Runs an identity inquiry where the actor is both the caller and the subject, scoped to
		/// Location and to the kind taken from the service. It records the inquiry and its result
		/// in the journal, then yields one loaded credential object.
		/// </summary>
		private IEnumerable<Object> QueryServiceCredential(Object service)
		{
			var inquiry = new IdentityInquiryCommand { Actor = ActorRequired, Argument = ActorRequired, Instance = Location }.WithKind(service);

			AddMessage($"identity inquiry service [{service}]");

			Journal.Write("Inquiry", inquiry);

			Target.ExecuteExtract<IdentityInformationResult>(out var idresult, inquiry, null);

			Journal.Write("Result", idresult);

			// Only the first CredentialContentElement in the inquiry result is used; any later
			// ones are ignored.
			var content = default(CredentialContentElement);

			// collect content...

			foreach (CredentialContentElement e in idresult.RequestedItems.OfType<CredentialContentElement>())
			{
				content = e;
				break;
			}

			// No matching content means a CredentialNotFoundException. The location part of the
			// message is included only when Location is not null.
			if (content == null)
				throw new CredentialNotFoundException($"E2243-15: credential acquire actor {((ISecurityPrincipal)Actor)?.Name.Quote()} kind [{inquiry.KindRequested.ToSeparatorList(", ")}]{((Location == null) ? string.Empty : $" location {Location.Quote()}")} was not found.");

			yield return LoadCredential(content);
		}

		private ICredentialObject LoadCredential(CredentialContentElement content)
		{
			var result = new CredentialFactory(EC, Journal).Load(ActorRequired, content);

			return result;
		}

		private void ScheduleAction(Func<IEnumerable<Object>> action, String name = null)
		{
			Journal.Write("ScheduleAction", name);
			_messages.Add(name);
		}

		private void AddMessage(String v)
		{
			_messages.Add(v);
		}

		/// <summary>
		/// Returns the client already registered under authuri, if there is one. Otherwise it
		/// creates an HTTP authentication client through the object factory and executes it. It
		/// requires that the client produced an authentication context, and registers the client in
		/// the container so that later lookups find it.
		/// </summary>
		private IWebClientAuthentication SynchronizeAuthentication(IWebCookieCollection cookies, IPrincipalHandle actor, String authuri)
		{
			if (cookies.QueryCredential(authuri) is not IWebClientAuthentication result)
			{
				result = Common.ObjectFactory.GetService<IAuthenticationClientFactory>().CreateHttpAuthenticationClient(new Uri(authuri), cookies, actor);
				result.Execute();

				if (result.Authentication == null)
					throw new InvalidOperationException($"E2953-12: credential acquisition client [{result}] did not return an authentication context.");

				cookies.RegisterCredential(authuri, result);
			}

			return result;
		}

		/// <summary>
		/// The authentication URI is simply the resolved location. This means the client lookup in
		/// AuthenticateECAP and the registration here use the same key.
		/// </summary>
		private String DeriveAuthenticatedServiceURI()
		{
			return Location;
		}

		/// <summary>
		/// Builds a text like "E2019-06: credential acquisition at &lt;quoted location&gt; failed:"
		/// followed by each collected message on its own line and the exception summary. The " at
		/// ..." part is left out when Location is null.
		/// </summary>
		private String BuildErrorMessage(Exception ex)
		{
			var sb = new StringBuilder("E2019-06: credential acquisition");

			if (Location != null)
				sb.Append(" at " + Location.ToString().Quote());
			sb.Append(" failed");

			if (_messages.Any())
				sb.Append(":\n" + _messages.ToSeparatorList("\n"));
			else
				sb.Append(":");

			sb.Append("\n" + ex.ToSummaryString());

			return sb.ToString();
		}

		#endregion Methods
		#region Types

		protected delegate IEnumerable<Object> ActionHandler();
		/// <summary>
		/// Pairs a handler that produces the result items with a label naming it.
		/// </summary>
		protected class ActionDescriptor
		{
			public ActionHandler Action { get; }
			public String Label { get; }

			public ActionDescriptor(CredentialAcquireOperation.ActionHandler action, String label)
			{
				Action = action;
				Label = label;
			}
		}
		#endregion Types
	}
}
