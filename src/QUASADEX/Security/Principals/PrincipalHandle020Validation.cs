/*
 * Adds validation tracking to the principal handle: base state handling runs first, and then any
 * transition into or out of a ValidatingPrincipalState is traced. Entering validation requests
 * freshness and tries to find a domain. Leaving it stores the UTC time of the change.
 */
#pragma warning disable
#pragma warning disable CS0067 // Unused warning from

using System;
using System.Linq;


using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Converter;
using QUASADEX.Trust;

using Cube;

using static QUASADEX.Security.Principals.PrincipalHandle000Abstract;

namespace QUASADEX.Security.Principals
{
	public abstract class PrincipalHandle020Validation : PrincipalHandle010State
	{
		/// <summary>
		/// Holds the default DateTime until a validating state has been left once.
		/// </summary>
		public override DateTime LastValidated => _lastvalidated;

		#region -- 0. --

		public PrincipalHandle020Validation(IExecutionTarget target) : base(target)
		{
		}

		#endregion

		#region -- IM2. State Implementation --

		protected override void OnStateChanged(PrincipalState sold, PrincipalState snew)
		{
			base.OnStateChanged(sold, snew);
			// Only moves between validating and non-validating states count; a move from one
			// validating state to another does neither.
			bool wasvalidating = sold is ValidatingPrincipalState;
			bool isvalidating = snew is ValidatingPrincipalState;

			if (isvalidating && !wasvalidating)
			{
				TraceValidation("validation starting ...");
				OnEnterValidation();
			}
			else if (!isvalidating && wasvalidating)
			{
				TraceValidation("validation completed [" + State + "].");
				_lastvalidated = System.DateTime.UtcNow;
			}
		}

		#endregion

		#region -- M3. Domain Discovery --

		private void OnEnterValidation()
		{
			// The freshness request is queued, not run here, so the domain lookup below runs
			// first.
			QueueEvent(new RequestFreshnessEvent(false));
			TryLookupDomainIf();
		}
		private void TryLookupDomainIf()
		{
			// The lookup runs only while the domain is still unvalidated, so later validations
			// leave an earlier result alone.
			if (DState is UnvalidatedDomain)
			{
				// If a domain name can be taken from PrimaryName it becomes an internet domain
				// specifier; otherwise the domain is marked as NoDomain.
				if (CommonConverters.DomainConverter.TryGetDomainName(PrimaryName, out string ns))
				{
					SetDomainSpecifier(new InternetDomainSpecifier(ns));
				}
				else
				{
					SetDomainState(new NoDomain());
				}
			}
		}

		#endregion

		private DateTime _lastvalidated;
	}
}
