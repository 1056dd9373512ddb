/*
 * Handles trust evidence for the principal handle: statements are added to the collection event's
 * results, and evidence requests are turned into inquiry events. A request must come from outside
 * the handle's event processing. Otherwise it fails with a list of the calling methods.
 */
#pragma warning disable
#pragma warning disable CS0067 // Unused warning from

using System;
using System.Diagnostics;
using System.Linq;


using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Converter;
using QUASADEX.Interfaces;
using QUASADEX.Trust;

using Cube;

using static QUASADEX.Security.Principals.PrincipalHandle000Abstract;

namespace QUASADEX.Security.Principals
{
	public abstract class PrincipalHandle021Evidence : PrincipalHandle020Validation
	{
		#region -- 0. --

		public PrincipalHandle021Evidence(IExecutionTarget target) : base(target)
		{
		}

		#endregion

		#region -- 3. Collection --

		protected sealed override void AddEvidence(TrustCollectionEventArgs e, TrustStatement s)
		{
			// Each statement goes straight into the collection arguments' results.
			e.AddResult(s);
		}
		protected sealed override void EvidenceRequired(object sender, TrustCollectionEventArgs e)
		{
			if (IsProcessing)
			{
				// Builds a list of up to 40 distinct type-and-method names from the current call
				// stack for the error message.
				string frames = new StackTrace().GetFrames()
					.Select(f => f.GetMethod().DeclaringType?.ToString() + "." + f.GetMethod().Name)
					.Distinct()
					.Take(40)
					.ToSeparatorList("\n-- ");
				throw new InvalidOperationException("E2581-02: principal [" + this + "] evidence was requested in event processing:\n-- " + frames);
			}

			ValidateEventProcessing(false);
			// The collection arguments are wrapped in an EvidenceInquiryEvent and passed on to
			// OnEvidenceRequired.
			OnEvidenceRequired(new
				EvidenceInquiryEvent(e));
		}
		#endregion
	}
}
