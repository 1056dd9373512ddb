/*
 * Turns each pairing-session operation into an event object and hands it to QueueEvent, with the
 * base built on the manager's target. All operations except AcceptorReset then block on
 * WaitAndValidate, so the caller resumes only after the queued step has been processed. GetStatus
 * reads its answer from the event's Result once that wait returns. AcceptorReset queues its event
 * and returns at once.
 */
using System.Data.Common;
using System.Linq;
using System.Net.Http;

using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;


using Common;
using Enumerable = System.Linq.Enumerable;

using Communication.Server.DIGID.Commands;

using Communication.Server.DIGID.Abstract;
using Communication.Server.DIGID.Implementation;
using Communication.Server.DIGID.Implementation.Pairing;

namespace Communication.Server.DIGID
{
	/// <summary>
	/// This class queues the steps of an identity pairing session as events.
	/// </summary>
	internal class PairingHandle : PairingHandle0Z
	{
		readonly OpenIdentityPairingManager _manager;

		/// <summary>
		/// Initializes a new instance of the <see cref="PairingHandle"/> class.
		/// </summary>
		public PairingHandle(OpenIdentityPairingManager manager)
		: base(manager.Target)
		{
			_manager = manager;
		}

		public override QUASADEX.StereoType GetKind()
		{
			return new PairingHandleStereoType();
		}
		
		public override object GetStatus(object kind)
		{
			// The event is held in a local so its Result can be read after the queued step is
			// processed, since the event object itself carries the answer back.
			var x = new QueryStatusEvent();
			
			// The wait must finish before Result is read on the next line.
			QueueEvent(x).WaitAndValidate();

			return x.Result;
		}

		public override void AcceptorInquiry(string identifierorlocator)
		{
			QueueEvent(new AcceptorInquiryEvent(identifierorlocator)).WaitAndValidate();
		}

		public override void AcceptorSelect(object selector)
		{
			QueueEvent(new AcceptorSelectEvent(selector)).WaitAndValidate();
		}

		public override void AcceptorReset()
		{
			// No wait follows here, so the caller can go on before the reset step has been
			// processed.
			QueueEvent(new AcceptorResetEvent());
		}

		public override void PasswordChallenge(object commitment, object purpose)
		{
			QueueEvent(new PasswordChallengeEvent(commitment, purpose)).WaitAndValidate();
		}

		public override void PasswordVerify(object verifier)
		{
			QueueEvent(new PasswordVerifyEvent(verifier)).WaitAndValidate();
		}

		public override void ActivateOptions()
		{
			QueueEvent(new ActivateOptionsEvent()).WaitAndValidate();
		}

		public override void ActivateRequest(string argument)
		{
			QueueEvent(new ActivateBeginEvent(argument)).WaitAndValidate();
		}

		public override void ActivateConfirm(string argument)
		{
			QueueEvent(new ActivateConfirmEvent(argument)).WaitAndValidate();
		}

		public override void SessionCommitment()
		{
			QueueEvent(new SessionCommitmentEvent()).WaitAndValidate();
		}

		public override void AcceptorToken(object authentication)
		{
			QueueEvent(new AcceptorTokenEvent(authentication)).WaitAndValidate();
		}

		public override void VerifyToken()
		{
	        QueueEvent(new TokenVerifyEvent()).WaitAndValidate();
		}
		
        public override void ServiceApplyResolver(IPairingLocationResolver resolver)
        {
        	// The resolver travels inside the event and is not used directly by this handle.
        	QueueEvent(new ServiceResolverEvent(resolver)).WaitAndValidate();
        }
	}
}
