/*
 * Runs the authority side of anonymous enrollment. The first Request yields a subscriber name,
 * ephemeral key and optional requested class; the name is checked through IPrincipalAuthority, and
 * either an activation code is demanded or a certificate is issued at once. Later Requests carry
 * the code, and a wrong one repeats the demand. Issuing answers with the certificate and its
 * completion value, and a later Publish of the certificate is answered with a Ticket.
 */
using System;
using Common;
using Security;
using Security.ECAP.Elements;
using Security.ECAP.Messages;
using Security.ECAP.States;
using Security.Exceptions;
using Security.Reason;
using Security.Interfaces.Authorities;

namespace Security.ECAP
{
	internal class ECAProtocolAuthority : ECAProtocolServer
	{
		public string RequestedClass { get; private set; }

		public SubscriberElement SN { get; private set; }

		public string SubscriberName { get; private set; }

		public Key Alpha { get; private set; }

		public bool IsActivationRequired { get; set; }

		public ECAProtocolAuthority(IServiceProvider principal)
			: base(principal)
		{
		}

		protected override object ProcessOverride(object m)
		{
			// The first Request after the activation demand enters
			// AuthorityProcessSubsequentRequest, which stays current after a rejected code, so
			// later Requests take the second branch, where any message that is not a Request
			// throws InvalidCastException.
			if (State is AuthorityWaitRequest && m is Request request)
			{
				SetState(new AuthorityProcessSubsequentRequest());
				return ProcessNextRequest(request);
			}
			if (State is AuthorityProcessSubsequentRequest)
			{
				return ProcessNextRequest((Request)m);
			}
			if (State is AuthorityCanPublish && m is Publish publish)
			{
				return ProcessPublish(publish);
			}
			return base.ProcessOverride(m);
		}

		protected override object ProcessFirstRequest(Request request)
		{
			SetState(new AuthorityProcessFirstRequest());
			Validate(request.Elements);
			foreach (object validatedElement in ValidatedElements)
			{
				// Subscriber, alpha and sequence elements are expected; a requested class is
				// recorded, and anything else is logged with a warning rather than rejected.
				if (!(validatedElement is SubscriberElement) && !(validatedElement is AnonymousAlphaElement) && !(validatedElement is SequenceElement))
				{
					if (validatedElement is RequestedClassElement requestedClassElement)
					{
						RequestedClass = requestedClassElement.ClassIdentifier;
					}
					else
					{
						Warning("W2211-15: authority request element [" + validatedElement?.ToString() + "] was ignored.");
					}
				}
			}
			SN = ValidatedElements.GetElement<SubscriberElement>();
			Alpha = LoadKey(ValidatedElements.GetElement<AnonymousAlphaElement>());
			if (!ValidateSubscriberName(SN))
			{
				return CreateError(new InvalidSubscriberNameReason());
			}
			// The name returned by the authority's validation, not the raw element name, is used
			// from here on.
			if (this.GetService<IPrincipalAuthority>().IsActivationRequired(this, SubscriberName))
			{
				IsActivationRequired = true;
				this.GetService<IPrincipalAuthority>().SendActivationCode(this, SubscriberName);
				Message result = Construct(typeof(Status), new ActivationCodeRequiredReason());
				SetState(new AuthorityWaitRequest());
				return result;
			}
			return IssueCertificate();
		}

		private object ProcessNextRequest(Request request)
		{
			Validate(request.Elements);
			// Without an activation demand a later Request goes straight to issuing; with one, a
			// missing ActivationCodeElement throws from GetElement and a wrong code repeats the
			// ActivationCodeRequiredReason status with no state change.
			if (IsActivationRequired)
			{
				ActivationCodeElement element = ValidatedElements.GetElement<ActivationCodeElement>();
				if (!this.GetService<IPrincipalAuthority>().ValidateActivationCode(this, element.ActivationCode))
				{
					return Construct(typeof(Status), new ActivationCodeRequiredReason());
				}
			}
			return IssueCertificate();
		}

		private object IssueCertificate()
		{
			// Issue yields both the certificate and the completion value that the client installs
			// together with its own ephemeral key.
			ICertificate certificate = this.GetService<IPrincipalAuthority>().Issue(this, SubscriberName, Alpha, out byte[] completion);
			Message result = Construct(typeof(Status), new CertificateIssueReason(), new IssuedCertificateElement(certificate.GetBytes()), new ImplicitCertificateCompletionValue
			{
				RawData = completion
			});
			SetState(new AuthorityReady());
			return result;
		}

		private bool ValidateSubscriberName(SubscriberElement sn)
		{
			// Only an EmailSubscriberElement can pass, and a null result from the authority
			// rejects the name.
			if (sn is EmailSubscriberElement)
			{
				SubscriberName = this.GetService<IPrincipalAuthority>().ValidateSubscriberName(this, sn.Name);
				if (SubscriberName != null)
				{
					return true;
				}
			}
			return false;
		}

		private object ProcessPublish(Publish publish)
		{
			Validate(publish.Elements);
			CertificateElement element = ValidatedElements.GetElement<CertificateElement>();
			this.GetService<IPrincipalAuthority>().Publish(this, element.EncodedCertificate);
			Message result = Construct(typeof(Ticket));
			SetState(new AuthorityPublished());
			return result;
		}
	}
}
