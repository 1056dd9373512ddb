/*
 * Publishes an actor's identity elements (its certificate, other certificates, credentials,
 * display name, description, presence and mail relay settings) to a catalog. WithNode must be
 * called before Execute, because the lazy access control, element and action lists all read Node.
 * Each element is resolved into exactly one deferred action: conversions repeat until a
 * publishable type is reached. Certificates and credentials are attached directly. The other
 * elements are wrapped in a publication descriptor by PublishElement. Attach results collect in a
 * shared list that Execute returns.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Elements;
using QUASADEX.Commands.Mail.Elements;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Storage;
using QUASADEX.ContentTypes.Applications;
using QUASADEX.ContentTypes.Security;
using QUASADEX.ContentTypes.Text;
using QUASADEX.Converter.Rules;
using QUASADEX.Diagnostics;
using QUASADEX.Extensions;
using QUASADEX.Identity.Abstract;
using QUASADEX.Interfaces;
using QUASADEX.RuntimeTypes;
using QUASADEX.StereoTypes.Information;
using Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace QUASADEX.Identity.Operations {

	/// <summary>
	/// the algorithm for a basic identity publish operations is:
	/// [1] WHILE there are elements in the operations specification
	/// [1.1] in this order,
	/// [1.2] dispatch to the appropriate stereotype handler
	/// [1.3] run the appropriate operations for that stereotype
	/// [1.4] store results for user feedback
	/// END
	/// </summary>
	
	
	

	internal class IdentityPublishOperation
	: IdentityOperation
	{
		/// <summary>
		/// Built on first access to Actions by flattening Elements. Reading it forces Elements, and
		/// through that Node, to be evaluated.
		/// </summary>
		readonly Lazy<ActionDescriptor[]> _actions = null;
		/// <summary>
		/// Never cleared, so a second call to Execute on the same instance returns the results of
		/// both runs.
		/// </summary>
		readonly List<Object> _results = null;
		/// <summary>
		/// Converted once from Node.AccessControl. When it yields null, ComputeInformationACL and
		/// ComputeCredentialACL pick defaults instead.
		/// </summary>
		readonly Lazy<AccessControlSpecifier> _acl = null;
		readonly Lazy<Object[]> _elements = null;

		#region classes

		/// <summary>
		/// Wraps a parameterless delegate. The closures capture their element, so work such as
		/// ValidateCredential runs only when Execute invokes the action, not while the list is
		/// built.
		/// </summary>
		protected class ActionDescriptor
		{
			public Action Action { get; }
			public ActionDescriptor(Action action) { Action = action; }
		}

		#endregion

		#region properties
		// C# used to have an issue with referring to properties from lamda functions embedded into initialization expressions
		// putting these reader properties here as a workaround for the compiler issue

		protected AccessControlSpecifier ACL { get { return _acl.Value; } }

		protected ActionDescriptor[] Actions { get { return _actions.Value; } }

		protected IdentityPublishCommand Node { get; private set; }

		/// <summary>
		/// Lower-cases the actor's qualified name. For example, "Desk@Host" gives
		/// "quasadex:announcement:desk@host", which serves as the prefix for derived IDs and
		/// presence keys.
		/// </summary>
		protected String AnnounceURI { get { return "quasadex:announcement:" + ActorRequired.QualifiedName.ToLower(); } }

		protected override Object DefaultCatalog
		{ get { return new DefaultStorageLocator(); } }

		protected Object[] Elements { get { return _elements.Value; } }


		/// <summary>
		/// Verbose output is on if the base class enables it or if tracing is enabled for
		/// IdentityPublishTraceFlag.
		/// </summary>
		protected override bool ShowVerbose
		{ get { return (base.ShowVerbose || ClassTrace.IsTraceEnabled(typeof(IdentityPublishTraceFlag))); } }

		public override bool UseDefaultIdentity { get { return true; } }

		#endregion

		#region initialization


		/// <summary>
		/// Only the lazy factories are created here; none of them can run until WithNode has set
		/// Node.
		/// </summary>
		public IdentityPublishOperation(IExecutionContext ec) : base(ec, null)
		{
			_acl = new Lazy<AccessControlSpecifier>(ValidateAccessControl);
			_elements = new Lazy<Object[]>(() =>ValidateElements().ToArray());
			_actions = new Lazy<ActionDescriptor[]>(() => ValidateActions().ToArray());
			_results = new List<Object>();
		}

		#endregion

		#region publishing mechanics

		/// <summary>
		/// Emits a highlighted log entry only when ShowVerbose is true; otherwise the call does
		/// nothing.
		/// </summary>
		protected void Trace (String message, params Object[] data)
		{
			if (this.ShowVerbose)
				Log.CreateHighlight()
						.WithHeader(@"[{0,-30}] {1}", this, message)
						.WithData(data)
						.Submit();
		}

		/// <summary>
		/// Copies the command's actor and catalog into the operation and returns this, so Execute
		/// can be chained.
		/// </summary>
		public IdentityPublishOperation WithNode (IdentityPublishCommand node)
		{
			this.Node = (node);
			SetActor((Node.Actor));
			SetCatalog((Node.Catalog));
			return (this);
		}

		/// <summary>
		/// Reading Actions evaluates the whole action list before the first action runs. An
		/// unsupported element therefore throws before anything is published, although
		/// credential-result commands have already executed by then. The first failing action stops
		/// the rest.
		/// </summary>
		public Object[] Execute ()
		{
			ILogMessageTemplate log = null;

			// Captured before the try so that EndJournal in the finally block gets the same value
			// whichever way the method exits.
			bool verbose = ShowVerbose;

			log = Log.CreateDebug()
						.WithHeader(@"M2077-22: identity publish ...");

			this.CreateJournal();
			try
			{
				foreach (ActionDescriptor action in Actions)
					action.Action();

				// The count reported is the number of actions, which equals the number of elements
				// because each element yields one action.
				log = log.WithHeader(@"M2077-22: identity {0} published {1} element(s):", Actor?.Name.Quote(),
																							Actions.Length)
						.WithData(Elements.Select(e => e.ToString().SQLIDQuote()).ToSeparatorList())
						.WithData(_results.ToSeparatorList("\n"));
			}
			catch (Exception e)
			{
				// The log is switched to error severity so the finally block records the failure
				// in the journal before the wrapped exception propagates.
				log = log.WithSeverity(LogSeverity.Error)
						.WithHeader("E2161-63: identity {0} publication failed:\n{1}", Actor?.Name.Quote(),
																						e.ToSummaryString())
						.WithExceptionData(e);
				// The original exception is kept as the inner exception of the
				// PublicationException.
				throw new QUASADEX.Exceptions.PublicationException(@"E2161-63: identity publication failed.", e);
			}
			finally
			{
				EndJournal(log, verbose);
			}
			return (_results.ToArray());
		}
	 
		private AccessControlSpecifier ValidateAccessControl()
		{
			return (AccessControlConverter.ConvertToAccessControl(EC, Node.AccessControl, true));
		}

		// the identity element for our enumerations is a list containing a single certificate information element

		private IEnumerable<Object> ValidateElements ()
		{
			// Copies the command's elements. A null or empty list becomes a single
			// PublicKeyCertificateInformation, so a bare publish sends the actor's own
			// certificate.
			List<Object> elements = new List<Object>();
			
			if (Node.Elements != null)
				elements.AddRange(Node.Elements);
		
			if (!elements.Any())
				elements.Add(new PublicKeyCertificateInformation());
		
			Trace(@"M3606-04: elements to publish:", elements.ToSeparatorList("\n"));
			return (elements);
		}

		/// <summary>
		/// SelectMany keeps element order, so the actions run in the same order as the
		/// specification lists the elements.
		/// </summary>
		private IEnumerable<ActionDescriptor> ValidateActions ()
		{
			return (Elements.SelectMany(ValidateElementActions));
		}

		/// <summary>
		/// An iterator whose loop keeps rewriting the argument until a branch assigns an action.
		/// Int64 values, object references, asset identifiers and credential-result commands are
		/// converted, and the result is re-tested on the next pass. Any other type throws
		/// ArgumentException. Branch order decides ties: a value that is both a credential and a
		/// principal is published as a credential.
		/// </summary>
		IEnumerable<ActionDescriptor> ValidateElementActions (Object argument)
		{
			ActionDescriptor action = null;

			while (action == null)
			{
				if (argument is PublicKeyCertificateInformation)
					action = (new ActionDescriptor(PublishOwnCertificate));
			
				else 
				
				if (argument is ICredentialObject credential)
					action = (new ActionDescriptor(() => PublishCredential(ValidateCredential(credential))));
			
				else 
				
				if (argument is MailRelaySettingsElement mailrelay)
					action = (new ActionDescriptor(() => PublishMailRelaySettings(mailrelay)));
			
				else 
				
				if (argument is IPrincipalHandle principal)
				{
					// For interface-typed operands, == compares references, so a different handle
					// for the same principal takes the PublishOtherCertificate path.
					if (principal == Actor)
						action = (new ActionDescriptor(PublishOwnCertificate));
					else
						action = (new ActionDescriptor(() => PublishOtherCertificate(principal)));
				}
				else 
			
				if (argument is ICommandWithCredentialResult)
				{
					#pragma warning disable CS0252
					// A command without an actor inherits this operation's actor before it is
					// executed.
					if ((argument as ICommandWithCredentialResult).Actor == null)
						(argument as ICommandWithCredentialResult).Actor = Actor;
					#pragma warning restore CS0252
					// The command is executed now, while the action list is being built, and its
					// credential result is classified on the next pass.
					argument = ConvertToCredential(argument as ICommandWithCredentialResult);
				}
				else 
				if (argument is Int64)
							argument = new LongToObjectReferenceConversionRule().Apply((EC),
								(argument));
				else 
				if (argument is ObjectReference)
							argument = new ObjectReferenceDereferencingRule().Apply((EC),
								(argument));
				else 

				if (argument is IdentityDisplayNameElement displayname)
					action = (new ActionDescriptor(() => PublishDisplayName(displayname)));
			
				else 
				
				if (argument is IdentityDescriptionElement description)
					action = (new ActionDescriptor(() => PublishDescription(description)));
				else 
				if (argument is PresenceElement presence)
					action = (new ActionDescriptor(() => PublishPresence(presence)));
				else

				if (argument is IAssetIdentifier)
					argument = ExtractAssetIdentifier(argument as IAssetIdentifier);
				else

				
					throw new ArgumentException (@"E2378-12: identity element [" + argument?.ToString() + @"] was unsupported.");
			}

			yield return (action);
		} 
	
		/// <summary>
		/// Makes the credential exportable for the required actor; this runs inside the action, at
		/// execution time.
		/// </summary>
		private ICredentialObject ValidateCredential(ICredentialObject argument)
		{
			return (argument.MakeExportable(EC, ActorRequired, null));
		}

		/// <summary>
		/// Grants read access to both "public" and "anonymous".
		/// </summary>
		AccessControlSpecifier GetDefaultPublicAccessControl ()
		{
			return (new AccessControlSpecifier().WithReadAccess(@"public")
												.WithReadAccess(@"anonymous"));
		}

		/// <summary>
		/// An explicit ACL from the command always wins. Otherwise every stereotype currently falls
		/// through to the same public default.
		/// </summary>
		AccessControlSpecifier ComputeInformationACL (Type stereotype)
		{
			AccessControlSpecifier result = null;
			if ((result = ACL) == null)
			{
				if (typeof(MailRelaySettingsInformation).IsAssignableFrom(stereotype))
					result = GetDefaultPublicAccessControl();
				
				else
				if (typeof(PersonaCommonNameInformation).IsAssignableFrom(stereotype))
					result = GetDefaultPublicAccessControl();

				else
				if (typeof(PublicKeyCertificateInformation).IsAssignableFrom(stereotype))
					result = GetDefaultPublicAccessControl();
				else
					result = GetDefaultPublicAccessControl();
			}
			return (result);
		}

		/// <summary>
		/// An explicit ACL wins. Otherwise a public credential becomes readable by "public", and a
		/// non-public one grants write access only to the actor.
		/// </summary>
		AccessControlSpecifier ComputeCredentialACL (ICredentialObject credential)
		{
			AccessControlSpecifier result = null;
			if ((result = ACL) == null)
			{
				if (credential.IsPublic)
					result = new AccessControlSpecifier().WithReadAccess(@"public");
				else
					result = new AccessControlSpecifier().WithAccess(ActorRequired, new WriteAccess());
			}
			return (result);
		}

		/// <summary>
		/// Fills only missing fields, in dependency order. For example, with just InfoType set, ID
		/// becomes AnnounceURI plus that type's suffix, PublicationKey copies ID, and Qualifier is
		/// translated from ID.
		/// </summary>
		PublicationParameters PopulatePublishParameters(PublicationParameters p)
		{
			// InfoType is the one mandatory field because the ID suffix and the stereotype element
			// both depend on it.
			if (null == p.InfoType)
				throw new ArgumentNullException();

			if (p.ID == null)
				p.ID = AnnounceURI + IdentityConverter.GetInformationURISuffix((p.InfoType));
			if (p.PublicationKey == null)
				p.PublicationKey = p.ID;
			if (p.Qualifier == null)
				p.Qualifier = QualifierConverter.TranslateToQualifier(EC,p.ID);
			if (p.ContentType == null)
					p.ContentType = new EncodedPublicationContentType();

			return (p);
		}

		// publish an element of an identify as a information object

		void PublishElement (PublicationParameters p)
		{
			// Builds the item list, serialises it into a single content specifier, attaches it to
			// the catalog and then drops the actor's cached information for this stereotype.
			List<Object> items = new List<Object>();
			CatalogAttachWriteCommand attach;
			BinaryContentSpecifier snapshop = null;
			CatalogAttachResult publish_result;

			using (Journal.CreateBracket(@"PublishElement"))
			{ 
				p = PopulatePublishParameters(p);

				// log the information type

				Journal.Write(@"InformationType", p.InfoType);

				// for each element of this information stereotype, 
				// a list of protocol elements is publishd
				// the first two elements together with the stereotype name identify 
				// the information uniquely.
			
				items.Add(new PublicationKeyElement(p.PublicationKey));
				// Activator.CreateInstance needs a public parameterless constructor on InfoType,
				// or this line throws.
				items.Add(new StereoTypeElement() { Status = Activator.CreateInstance(p.InfoType) });
				// Caller arguments follow the key and stereotype elements, each passed through
				// PopulatePublicationElement first.
				items.AddRange(p.Arguments.Select(PopulatePublicationElement));
			
				items = (new List<Object> ( items.Select(e => PublicationConverter.ConvertToPublicationItem(EC, e)) ));
					
				snapshop = PublicationConverter.ConvertToContentSpecifier (EC,
					(new PublicationDescriptor(items)));
				// create the command that will attach the catalog element

				attach = new CatalogAttachWriteCommand()
				{
					Actor = ActorRequired,
					Storage = Catalog,
					Anchor = p.Qualifier,
					ContentType = (p.ContentType ?? new EncodedPublicationContentType()),
					Content = snapshop,
					ACL = ComputeInformationACL(p.InfoType),
				};
			
				Journal.Write(@"Command", attach);

				// execute and log the result

				publish_result = Attach(attach);
				Journal.Write(@"Result", publish_result);

				// Only the published stereotype is invalidated, so other cached identity
				// information stays intact.
				InvalidateIdentityInformation(ActorRequired, p.InfoType);

				Trace(@"M2560-05: published [" + p.InfoType.Name
											+ @"] for " + Actor.QualifiedName.Quote() + @":", items.ToDebugString());
			}
		}

		// format the elements from the stream in preparation for the publication

		private Object PopulatePublicationElement(Object argument)
		{
			// Modifies the element in place: text content without a content type defaults to plain
			// text. All other arguments pass through unchanged.
			if (argument is IdentityDescriptionElement)
			{
				IdentityDescriptionElement element = (argument as IdentityDescriptionElement);
				if (element.Content is TextContentSpecifier)
				{
					TextContentSpecifier content = (element.Content as TextContentSpecifier);
					content.ContentType = (content.ContentType ?? new PlainTextContentType());
				}
			}
			return (argument);
		}

		// publish the identity's own certificate

		private void PublishOwnCertificate()
		{
			// Refreshes the actor first, so the certificate content and KeyID used for the keyword
			// are current.
			Type stereotype = typeof(PublicKeyCertificateInformation);
			CatalogAttachResult result;
			CatalogAttachWriteCommand attach;
			ActorRequired.Refresh();
			
			attach = BeginAttach();

			// publish the certificate under a well know keyword
			IQualifier certificate_keyword = QualifierFactory.CreatePrincipalCertificateKeyword(ActorRequired.QualifiedName, ActorRequired.KeyID);
			
			Journal.Write(@"PublishOwnCertificate", certificate_keyword);
			attach.Anchor = certificate_keyword;

			//  save cert content
			attach.Content = ActorRequired.GetCertificateContent();
			// Replaces the ACL seeded by BeginAttach with the computed one, so the public default
			// applies when no ACL was given.
			attach.ACL = ComputeInformationACL(stereotype);
			#pragma warning disable CS0618
			// Executes directly on EC.Target rather than through Attach, so the AttachWrite
			// journal entries are skipped. The result is still added to _results below.
			EC.Target.ExecuteExtract(attach, out result);
			#pragma warning restore CS0618
			Trace(@"M3606-05: published identity " + ActorRequired.Name.Quote() + @" certificate.", certificate_keyword.ToDebugString());

			_results.Add(result);

			InvalidateIdentityInformation(ActorRequired, stereotype);
		}

		// publish another party's identity certificate - verbatim

		private void PublishOtherCertificate(IPrincipalHandle subject)
		{
			// Unlike the own-certificate path, this does not refresh the subject and does not
			// invalidate any cached information.
			CatalogAttachResult result;
			CatalogAttachWriteCommand attach = BeginAttach();

			//  publish the certificate under a well know keyword

			attach.Anchor = QualifierFactory.CreatePrincipalCertificateKeyword(subject.QualifiedName, subject.KeyID);
			attach.Content = subject.GetCertificateContent();
			attach.ACL = ComputeInformationACL(typeof(PublicKeyCertificateInformation));
			#pragma warning disable CS0618
			EC.Target.ExecuteExtract(attach, out result);
			#pragma warning restore CS0618
			Trace (@"M3606-06: published other " + subject.Name.Quote() + @" certificate.", (attach.Anchor as IQualifier)?.ToDebugString(),
																						result.Items.Select(e => e.Anchor).ToSeparatorList());
			_results.Add(result);
		}

		// publish all the elements of a credential object - including the ACL

		private void PublishCredential(ICredentialObject credential)
		{
			// The credential supplies its own anchor, content type and content. Only the ACL is
			// computed here.
			CatalogAttachResult result;
			CatalogAttachWriteCommand attach = new CatalogAttachWriteCommand()
			{
				Actor = ActorRequired,
				Anchor = credential.CatalogAnchor,
				ContentType = credential.ContentType,
				Content = credential.Content,
				Storage = this.Catalog
			};
			
			Journal.Write(@"Anchor", credential.CatalogAnchor);
			Journal.Write(@"CredentialObject", credential);

			attach.ACL = ComputeCredentialACL(credential);
			Journal.Write(@"ACL", attach.ACL);

			result = Attach(attach);

			Trace(@"M3606-13: published credential [" + credential + @"]:", attach.ToDebugString(), result.ToDebugString());
			// No stereotype types are passed, which leaves the scope of the invalidation to the
			// principal's InvalidateInformation.
			InvalidateIdentityInformation(ActorRequired);
		}

		// publish only the mail relay server settings

		private void PublishMailRelaySettings(MailRelaySettingsElement settings)
		{
			// A fixed ID and qualifier are set, so PopulatePublishParameters fills only
			// PublicationKey, which copies the ID.
			PublicationParameters p = new PublicationParameters();
			p.ID = @"quasadex:settings:mail";
			p.InfoType = typeof(MailRelaySettingsInformation);
			p.Qualifier = (QualifierFactory.CreateSettingsKeyword(ActorRequired.Name, null));
			p.ContentType = new SettingsPublicationContentType();
			PublishElement(p.WithArgument(settings));
		}

		// publish presence information
		private void PublishPresence(PresenceElement argument)
		{
			// Expressions inside the element are evaluated before its values are used to build the
			// publication key.
			argument = (PresenceElement)ExpressionConverter.EvaluateExpressions(EC, (argument));
			
			PublicationParameters p = new PublicationParameters();
			p.InfoType = typeof(PersonaPresenceInformation);
			p.PublicationKey = argument.BuildPublicationKey(AnnounceURI + ":" + p.InfoType.GetType().Name);

			p.Arguments.Add(argument); 

			PublishElement(p);
		}

		// publish the display name

		private void PublishDisplayName(IdentityDisplayNameElement argument)
		{
			// Only InfoType is set, so the ID, key and qualifier are all derived from AnnounceURI.
			// The common name travels as a TitleElement.
			PublicationParameters p = new PublicationParameters();
			p.InfoType = typeof(PersonaCommonNameInformation);

			PublishElement(p.WithArgument(new TitleElement() { Content = argument.CommonName }));
		}

		// publish the descriptoin
		private void PublishDescription(IdentityDescriptionElement argument)
		{
			// Converted up front. PopulatePublicationElement later adds the plain-text default to
			// text content that lacks a type.
			argument = (IdentityDescriptionElement)PublicationConverter.ConvertToPublicationItem(EC, argument);
			PublicationParameters p = new PublicationParameters();

			// description information may include the presence of other elements that
			// may be constructed and asigned under seperate keywords or as embedded content.
			p.InfoType = typeof(PersonaDescriptionInformation);

			PublishElement(p.WithArgument(argument));
		}
		#endregion

		#region internal utilities

		// Convert a command result to a credential object capturing the command result
		private ICredentialObject ConvertToCredential (ICommandWithCredentialResult command)
		{
			#pragma warning disable CS0618
			// Runs the command against Target and extracts its credential result; a failure inside
			// the command propagates to the caller.
			Target.ExecuteExtract<ICredentialObject>(command, out ICredentialObject result);
			#pragma warning restore CS0618
			return (result);
		}

		// return an attach builder for an identity type

		private CatalogAttachWriteCommand BeginAttach()
		{
			// Seeds storage, actor and the explicit ACL, which may be null. Callers then set the
			// anchor and content and may override the ACL.
			return (new CatalogAttachWriteCommand()
				{
					Storage = Catalog,
					Actor = ActorRequired,
					ACL = ACL,
				});
		}

		// save result

		CatalogAttachResult Attach (CatalogAttachWriteCommand attach)
		{
			// Journals both the command and its result and records the result for Execute's return
			// value.
			Journal.Write(@"AttachWrite", attach);
			#pragma warning disable CS0618
			Target.ExecuteExtract(attach, out CatalogAttachResult result);
			#pragma warning restore CS0618

			Journal.Write(@"AttachResult", result);

			AddResult(result);
			return (result);
		}

		private void AddResult (Object result)
		{
			_results.Add(result);
		}

		// attempt to automatically convert an asset in the specification
		// integer values represent a runtime object

		object ExtractAssetIdentifier (IAssetIdentifier argument)
		{
			IPrincipalHandle principal;
			ICredentialObject credential_object;

			// Tries a principal first, then a credential. Either result re-enters the
			// classification loop, and anything else throws ControllerArgumentException.
			if (Target.TryGet<IPrincipalHandle>(argument, out principal))
				return (principal);
			else
			if (Target.TryGet<ICredentialObject>(argument, out credential_object))
				return (credential_object);
			else
		
			throw new Exceptions.ControllerArgumentException(this, @"unable to extract something useful from " + argument?.ToString() + @".", 746);
		}

		// invalidate the cached information of the principal
		void InvalidateIdentityInformation (IPrincipalHandle principal, params Type[] types)
		{
			principal.InvalidateInformation(types);
		}
		#endregion

		// helper type for publish data
		private class PublicationParameters
		{
			/// <summary>
			/// These fields start as null and are filled by the caller or by
			/// PopulatePublishParameters.
			/// </summary>
			public String ID;
			public String PublicationKey;
			public Type InfoType;
			public IQualifier Qualifier;
			public ContentType ContentType;

			public PublicationParameters WithArgument (Object argument)
			{
				Arguments.Add(argument);
				return(this);
			}

			/// <summary>
			/// WithArgument appends to this list. Its entries are published after the key and
			/// stereotype elements.
			/// </summary>
			public List<Object> Arguments = new List<Object>();
		}

		}
	
	}
