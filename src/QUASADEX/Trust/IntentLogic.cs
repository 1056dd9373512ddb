using System.Collections.Generic;

using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Abstract;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust.Validators;

namespace QUASADEX.Trust
{
	/// <summary>
	/// The rules a trust collection qualifies intents by: the validator rooting an intent, the
	/// intents a signer needs to vouch for one, and the delegation paths to a superior subject.
	/// </summary>
	internal class IntentLogic
	{
		private readonly ITrustIntentValidator _freshness = new FreshnessIntentValidator();
		private readonly ITrustIntentValidator _name = new NameOfIntentValidator();
		private readonly ITrustIntentValidator _principal = new PrincipalIntentValidator();
		private readonly ITrustIntentValidator _trustlist = new TrustListSignerValidator();

		/// <summary>
		/// Returns the validator for the intent, or null when the intent has none.
		/// </summary>
		public ITrustIntentValidator GetIntentValidator(object intent)
		{
			switch (intent)
			{
				case Freshness _: return _freshness;
				case INameIntent _: return _name;
				case AcceptPrincipal _: return _principal;
				case TrustListSigner _: return _trustlist;
				default: return null;
			}
		}

		/// <summary>
		/// A signer vouches only for an intent it is trusted with itself.
		/// </summary>
		public IEnumerable<object> GetSignerIntents(object intent)
		{
			yield return intent;
		}

		/// <summary>
		/// A subject is delegated to by the signer of its implicit certificate in its domain, or by
		/// a general delegation.
		/// </summary>
		public IEnumerable<object> GetDelegation(object intent, string domainname)
		{
			if (domainname != null)
				yield return new IsImplicitChildOf(domainname);
			yield return new GeneralDelegation();
		}

		/// <summary>
		/// The superior subject must hold the intent that is delegated.
		/// </summary>
		public IEnumerable<object> GetSuperIntent(object intent)
		{
			yield return intent;
		}
	}
}
