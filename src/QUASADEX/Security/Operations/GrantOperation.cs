/*
 * Applies or reports trust, access-control and domain-permission changes for an affected object,
 * which defaults to the target. Execute first sorts each argument into a queued action. For the
 * Status effect it then queues an inquiry, and it finally drains the queue in order under a
 * journal. The effect, the trust collection, the access-control object and the domain-permission
 * object are each resolved on first use and then cached. The apply methods change something only
 * when the effect is Apply. With Status they make no change, and only the inquiry fills the result
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Results;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.StereoTypes;
using QUASADEX.Trust;
using QUASADEX.Trust.Scopes;

using Common;


namespace QUASADEX.Security.Operations
{
	internal class GrantOperation : StandardOperation
	{
		/// <summary>
		/// Parsed from the effect argument with case ignored; Apply is used when no argument is
		/// given.
		/// </summary>
		protected enum EffectCode
		{
			Apply	,
			Status	,
		};

		private object					_affected;
		private object					_effectargument;
		private readonly List<object>	_arguments;
		private readonly Queue<Action>	_actions;
		private ITrustCollection		_trustcollection;
		private IObjectWithAccessControl	_accesscontrol;
		private IObjectWithDomainPermissions _domainpermissions;
		private readonly List<Commands.Trust.TrustElement> _trustelements;
		private readonly GrantResultCollection			_result;
		/// <summary>
		/// Null until ValidateEffect first runs, so an invalid effect throws only when it is first
		/// needed.
		/// </summary>
		private EffectCode?				_effect;

		/// <summary>
		/// Each access calls the matching Validate method, which returns the cached object after
		/// the first resolution.
		/// </summary>
		protected ITrustCollection			Collection				=> ValidateTrustCollection();
		protected IObjectWithAccessControl	AffectedAccessControlable	=> ValidateAccessControlable();
		protected EffectCode				Effect					=> ValidateEffect();

		private EffectCode ValidateEffect()
		{
			if(_effect == null)
			{
				EffectCode	result;
				string		intent	= ExpressionConverter.ConvertToString(EC, _effectargument);

				// A missing effect means Apply, while text that Enum.TryParse cannot read throws.
				if(intent == null)
				{
					result	= EffectCode.Apply;
				}
				else if(Enum.TryParse(intent, true, out result) == false)
				{
					throw new ArgumentException("E2528-02: grant effect " + intent.Quote() + " was not supported.");
				}

				_effect	= result;
			}

			return _effect.Value;
		}

		public GrantOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
			_actions			= new Queue<Action>();
			_arguments			= new List<object>();
			_result				= new GrantResultCollection();
			_trustelements		= new List<Commands.Trust.TrustElement>();
		}

		public GrantOperation WithEffect(object argument)
		{
			_effectargument		= argument;
			return this;
		}

		public GrantOperation WithAffected(object argument)
		{
			_affected			= argument;
			return this;
		}

		public GrantOperation WithArguments(List<object> items)
		{
			_arguments.AddRange(items);
			return this;
		}

		public GrantResultCollection Execute()
		{
			ILogMessageTemplate	log		= Common.Log.CreateDebug();
			bool				verbose	= ShowVerbose;

			log		= log.WithHeader("M2373-23: grant operation ...");

			CreateJournal(null);

			try
			{
                ValidateElements();

				// The inquiry is queued after every argument action, so it runs last.
				switch(Effect)
				{
					case EffectCode.Status	: _actions.Enqueue(Inquiry); break;
				}

                // Actions run in the order their arguments appeared; a throwing action stops the
                // rest and is wrapped in an ApplicationException.
                while (_actions.Any())
                {
                    _actions.Dequeue()();
                }

				log	= log.WithHeader("M2373-23: grant operation successful.");
			}
			catch(Exception e)
			{
				log		= log.WithSeverity(LogSeverity.Error).WithHeader("M2373-24: grant operation failed:\n{0}", e.ToSummaryString()).WithExceptionData(e);
				throw new ApplicationException("E2158-22: grant operation failed.", e);
			}
			finally
			{
				EndJournal(log, verbose);
			}

			return _result;
		}

        private void ValidateElements()
        {
            foreach(object argument in _arguments)
            {
                if(argument is Commands.Trust.TrustElement element)
                {
                    // Resolves the trust collection while sorting, so an affected object that
                    // cannot be converted fails before any change is applied.
                    ValidateTrustCollection();
                    _trustelements.Add(element);

                    // Only the first trust element queues ApplySetTrust, and all elements are
                    // later combined into one statement, so three elements add one trust entry.
                    if(_trustelements.Count == 1)
                    {
                        _actions.Enqueue(ApplySetTrust);
                    }
                }
				else if(argument is AccessControlSpecifier accesscontrol)
				{
					// The lambda captures this argument's specifier, so each access-control
					// argument is applied separately.
					_actions.Enqueue(() => ApplyAccessControl(accesscontrol));
				}
				else if(argument is DomainAccessPermission domainperm)
				{
					ValidateDomainAccessPermission(domainperm);
				}
                else
                {
                    throw new ArgumentException("E2158-20: unable to use [" + argument + "] as a trust extension.");
                }
            }
        }

        private ITrustCollection ValidateTrustCollection()
		{
			// Without an affected object, the trust collection comes from the target's identity
			// manager.
			return _trustcollection ?? (_trustcollection = (_affected == null ? Target.GetIdentityManager().GetService<ITrustCollection>() : SecurityConverter.ConvertToTrustCollection(EC, _affected)));
		}

		private IObjectWithAccessControl ValidateAccessControlable()
		{
			// The target itself stands in when no affected object was given.
			return _accesscontrol ?? (_accesscontrol = SecurityConverter.ConvertToObjectWithAccessControl(EC, _affected ?? Target));
		}

		private void ValidateDomainAccessPermission(DomainAccessPermission argument)
		{
			// The group is resolved while arguments are sorted, so an unusable subject fails
			// before any queued action runs.
			IGroupHandle group	= SecurityConverter.ConvertToGroup(EC, argument.Subject);

			_actions.Enqueue(() => ApplyDomainPermission(argument.Domain, argument.Intent, group));
		}

		private IObjectWithDomainPermissions ValidateObjectWithDomainPermissions()
		{
			return _domainpermissions ?? (_domainpermissions = SecurityConverter.ConvertToObjectWithDomainPermissions(EC, _affected, false));
		}

		private void ApplyDomainPermission(string domain, Intent intent, IGroupHandle group)
		{
			Journal.Write("ApplyDomainPermission", domain);

			switch(Effect)
			{
				case EffectCode.Apply	: ValidateObjectWithDomainPermissions().Grant(EC, domain, intent, group); break;
			}
		}

		private void ApplyAccessControl(AccessControlSpecifier argument)
		{
			argument	= SecurityConverter.ConvertToResidentACL(EC, argument);

			Journal.Write("ApplyAccessControl", argument);

            switch(Effect)
            {
                case EffectCode.Apply	: AffectedAccessControlable.SetAccessControl(true, argument); break;
            }
		}

        private void ApplySetTrust()
        {
            switch (Effect)
            {
                case EffectCode.Apply	:
					// The statement is built from all collected elements, in a global scope, when
					// the action runs.
					TrustStatement	trust	= TrustStatementConverter.ConvertTrustElementsToStatement(EC, _trustelements, null, new GlobalTrustScope());

					Journal.Write("ApplySetTrust", trust);

					Collection.Add(trust);
					break;
            }
        }

		private void Inquiry()
		{
			// Status is read only when this conversion yields an object; otherwise the result
			// collection stays empty.
			if(SecurityConverter.ConvertToObjectWithDomainPermissions(EC, _affected, true) != null)
			{
				_result.Results.AddRange(ValidateObjectWithDomainPermissions().GetStatus(EC, null));
			}
		}
	}
}
