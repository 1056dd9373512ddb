/*
 * Reports certificate status for a subject, which may be a principal handle, a certificate, an
 * object with certificates, a string or another convertible value. Execute turns the requested
 * action names into two queues. Prepare actions run after the subject is resolved but before the
 * result is filled, and result actions run afterwards. Values the actions collect are appended to
 * the result items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security;
using QUASADEX.Extensions;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.StereoTypes;
using Security;
using Common;

namespace QUASADEX.Security.Operations
{
	class CertificateStatusOperation : StandardOperation
	{
		private CertificateStatusResult _result = new CertificateStatusResult();
		protected readonly Parameters P = new Parameters();
		protected object Argument => ValidateArgument();
		/// <summary>
		/// Throws when no principal was resolved, so "freshness" on a subject that resolves only to
		/// a certificate fails.
		/// </summary>
		protected IPrincipalHandle Principal => _principal ?? throw new InvalidOperationException("E2390-04: certificate status principal required.");
		private readonly List<object> _allresults = new List<object>();
		private readonly List<Action> _resultactions = new List<Action>();
		private readonly List<Action> _prepareactions = new List<Action>();
		private IPrincipalHandle _principal;
		private ICertificate _certificate;

		public CertificateStatusOperation(IExecutionContext ec, OperationJournalWriter journal = null)
			:
			base(ec, journal)
		{
		}

		public CertificateStatusOperation WithSubject(object argument)
		{
			P.Argument = argument;
			return this;
		}

		public CertificateStatusOperation WithActions(IEnumerable<object> actions)
		{
			P.Actions.AddRange(actions);
			return this;
		}

		public CertificateStatusResult Execute()
		{
			// Preset so the status reads as unavailable unless PopulateResult assigns another.
			_result.Status = new CertificateStatusUnavailable();
			try
			{
				ValidateActions();
				ExtractArgument();

				foreach (var prepareaction in _prepareactions)
				{
					prepareaction();
				}

				PopulateResult();

				foreach (var resultaction in _resultactions)
				{
					resultaction();
				}

				_result.Items.AddRange(_allresults);
			}
			finally
			{
			}

			return _result;
		}

		private void ValidateActions()
		{
			string currentaction;
			foreach (object argumentaction in P.Actions)
			{
				currentaction = ExpressionConverter.ConvertToString(EC, argumentaction);
				// Matching is case-insensitive, e.g. "Refresh" queues RefreshPrincipal; an unknown
				// name throws before any action runs.
				switch (currentaction.ToLower())
				{
					case "freshness":
						_resultactions.Add(ShowFreshness);
						break;
					case "refresh":
						_prepareactions.Add(RefreshPrincipal);
						break;
					default:
						throw new ArgumentException("E2390-02: certificate status action " + currentaction.Quote() + " was not accepted.");
				}
			}
		}

		private object ValidateArgument()
		{
			// Falls back to the acting principal when no subject was given.
			return (P.Argument ?? EC.GetActingPrincipal()) ?? throw new PrincipalRequiredException("E2158-29: certificate status argument required.");
		}

		/// <summary>
		/// Each pass either returns or replaces the argument. A string becomes a selector, an
		/// object with certificates becomes its first certificate, and other types go through
		/// SecurityConverter. IPrincipalHandle is tested before IObjectWithCertificates, so a
		/// principal handle is always taken as a principal.
		/// </summary>
		private void ExtractArgument()
		{
			var argument1 = Argument;

			while (true)
			{
				if (argument1 == null) return;

				switch (argument1)
				{
					case ServiceLocator _:
						throw new NotImplementedException("E2158-31: TODO: servicelocatorlookup");
					case string _:
						argument1 = IdentityConverter.ConvertToSelector((string)argument1);
						continue;
					case IPrincipalHandle _:
						SetPrincipal((IPrincipalHandle)argument1);
						return;
					case IObjectWithCertificates _:
						var certificate = ((IObjectWithCertificates)argument1).GetObjectCertificates()
							.FirstOrDefault();
						if (certificate == null) throw new ArgumentException("E2390-03: certificate status argument [" + argument1 + "] had no certificate.");
						argument1 = certificate;
						continue;
					case ICertificate _:
						SetCertificate((ICertificate)argument1);
						return;
					default:
						argument1 = SecurityConverter.ConvertToObjectWithCertificates(EC, argument1);
						continue;
				}
			}
		}

		private void SetPrincipal(IPrincipalHandle argument)
		{
			_principal = argument;
			_result.Reference = Principal.GetIdentityReference();
			// SetCertificate keeps an earlier certificate, so the first one set wins.
			SetCertificate(Principal.Certificate);
		}

		private void SetCertificate(ICertificate argument)
		{
			_certificate = _certificate ?? argument;
		}

		private void PopulateResult()
		{
			// The status is taken only when the principal's status is a CertificateStatus;
			// otherwise it is unavailable.
			_result.Status = _principal?.Status as CertificateStatus ?? new CertificateStatusUnavailable();
			if (_certificate != null)
			{
				_result.Items.Add(_certificate);
			}
		}

		private void RefreshPrincipal()
		{
			// As a prepare action, this runs before PopulateResult, so the reported status
			// reflects the refresh.
			_principal?.Refresh(QUASADEX.Interfaces.PrincipalRefreshOption.CertificateStatus);
		}

		private void ShowFreshness()
		{
			_allresults.Add(((IObjectWithTrustCollection)Principal).Trust.Summary);
		}

		protected class Parameters
		{
			public object Argument;
			public readonly List<object> Actions = new List<object>();

			public Parameters()
			{
			}
		}
	}
}
