/*
 * Runs the client side of anonymous enrollment. After the challenge it sends a Request with an
 * email subscriber name and a fresh ephemeral key, then reacts to the authority's Status. That
 * Status either asks for a password or activation code, which the caller sets before starting
 * again, or carries an issued certificate that is installed and published back. A Ticket answering
 * the Publish ends the flow in AnonymousReady.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Common;
using Security;
using Security.ECAP.Elements;
using Security.ECAP.Messages;
using Security.ECAP.States;
using Security.Exceptions;
using Security.Methods;
using Security.Reason;
using Security.Interfaces.Principals;

namespace Security.ECAP
{
	internal class ECAProtocolAnonymous : ECAProtocolClient
	{
		private string _ac;

		private string _password;

		private List<SecurityReason> _reasons;

		private List<SecurityMethod> _options;

		public string RequestedClass { get; set; }

		public string SubscriberName { get; set; }

		public Key Alpha { get; private set; }

		/// <summary>
		/// The setter accepts a value only while State is a CanSetActivationCode and throws
		/// otherwise, so the code must be set after the Status that asked for it.
		/// </summary>
		public string ActivationCode
		{
			get
			{
				return _ac;
			}
			set
			{
				if (State is CanSetActivationCode)
				{
					_ac = value;
				}
				else
				{
					throw new InvalidOperationException("activation code cannot be set in state " + State?.ToString() + ".");
				}
			}
		}

		public ISecurityPrincipal NewPrincipal { get; private set; }

		/// <summary>
		/// Guarded the same way, by CanSetPassword.
		/// </summary>
		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				if (State is CanSetPassword)
				{
					_password = value;
				}
				else
				{
					throw new InvalidOperationException("password cannot be set in state " + State?.ToString() + ".");
				}
			}
		}

		/// <summary>
		/// These three flags read the reasons and options stored by ProcessStatus, so they mean
		/// something only after a Status has been processed.
		/// </summary>
		public bool AcceptActivationCode
		{
			get
			{
				return _reasons.OfType<ActivationCodeRequiredReason>().Any();
			}
		}

		public bool CertificateIssue
		{
			get
			{
				return _reasons.OfType<CertificateIssueReason>().Any();
			}
		}

		public bool AcceptPassword
		{
			get
			{
				return _options.OfType<PasswordMethod>().Any();
			}
		}

		public ECAProtocolAnonymous(IServiceProvider principal)
			: base(principal, 0L)
		{
		}

		/// <summary>
		/// Starting again in AnonymousActivation or AnonymousPassword sends the value the caller
		/// has just set; other states defer to the base class.
		/// </summary>
		protected override object StartOverride()
		{
			if (State is AnonymousActivation)
			{
				return SendRequest();
			}
			if (State is AnonymousPassword)
			{
				return SendRequest();
			}
			return base.StartOverride();
		}

		protected override object ProcessOverride(object m)
		{
			if (State is AnonymousRequestSent || State is AnonymousFirstRequest)
			{
				if (m is Status status)
				{
					return ProcessStatus(status);
				}
			}
			else if (State is AnonymousPublishWait && m is Ticket ticket)
			{
				return ProcessTicket(ticket);
			}
			return base.ProcessOverride(m);
		}

		protected override object OnChallengeReceived()
		{
			return SendInitialRequest();
		}

		private object SendInitialRequest()
		{
			// Alpha is kept because installing the issued certificate in ProcessStatus needs it
			// together with the completion value.
			Alpha = CreateEphemeral();
			IEnumerable<Element> source = new Element[2]
			{
				new EmailSubscriberElement
				{
					Name = SubscriberName
				},
				new AnonymousAlphaElement
				{
					RawData = Alpha.RawData
				}
			};
			if (RequestedClass != null)
			{
				source = source.Concat(new RequestedClassElement[1]
				{
					new RequestedClassElement
					{
						ClassIdentifier = RequestedClass
					}
				});
			}
			Message result = Construct(typeof(Request), source.ToArray());
			SetState(new AnonymousFirstRequest());
			return result;
		}

		private object SendRequest()
		{
			List<object> list = new List<object>();
			if (State is AnonymousPassword)
			{
				list.Add(new CredentialElement
				{
					Password = Password
				});
			}
			else
			{
				list.Add(new ActivationCodeElement
				{
					ActivationCode = ActivationCode
				});
			}
			Message result = Construct(typeof(Request), list.ToArray());
			SetState(new AnonymousRequestSent());
			return result;
		}

		private object ProcessStatus(Status status)
		{
			Validate(status.Elements);
			_reasons = ValidatedElements.OfType<SecurityReason>().ToList();
			_options = ValidatedElements.OfType<SecurityMethod>().ToList();
			SetState(new AnonymousResponseProcess());
			// Checks run in fixed priority: a password option beats an activation-code reason,
			// which beats certificate issue; e.g. a Status with both PasswordMethod and
			// ActivationCodeRequiredReason moves to AnonymousPassword. Returning null sends
			// nothing and waits for the caller.
			if (AcceptPassword)
			{
				SetState(new AnonymousPassword());
				return null;
			}
			if (AcceptActivationCode)
			{
				SetState(new AnonymousActivation());
				return null;
			}
			if (CertificateIssue)
			{
				SetState(new AnonymousReceiveCertificate());
				// GetElement demands exactly one of each, so a missing or duplicated certificate
				// or completion value throws.
				IssuedCertificateElement element = ValidatedElements.GetElement<IssuedCertificateElement>();
				ImplicitCertificateCompletionValue element2 = ValidatedElements.GetElement<ImplicitCertificateCompletionValue>();
				NewPrincipal = this.GetService<IPrincipalCertificates>().InstallCertificate(element.EncodedCertificate, Alpha, element2.RawData);
				Message result = Construct(typeof(Publish), new CertificateElement(NewPrincipal.GetEncodedCertificate()));
				SetState(new AnonymousPublishWait());
				return result;
			}
			throw new SecurityProtocolException("unhandled situation, reasons " + _reasons.ToSeparatorList() + ", options " + _options.ToSeparatorList() + ".");
		}

		/// <summary>
		/// Only the arrival of the Ticket matters; its contents are not read.
		/// </summary>
		private object ProcessTicket(Ticket ticket)
		{
			SetState(new AnonymousReady());
			return null;
		}
	}
}
