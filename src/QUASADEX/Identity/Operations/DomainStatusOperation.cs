/*
 * Reports the status of one domain. The argument, or the target's default domain when no argument
 * is given, becomes a specifier that the manager looks up, and a found handle is converted into a
 * status result.
 */
using QUASADEX.Commands.Identity;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;

namespace QUASADEX.Identity.Operations
{
	internal class DomainStatusOperation
		: StandardOperation
	{
		private object _argument;
		private IDomainManager _manager;

		protected IDomainManager Manager => _manager;

		public DomainStatusOperation(IExecutionContext ec, OperationJournalWriter journal = null)
			: base(ec, journal)
		{
		}

		public DomainStatusOperation WithDomainManager(IDomainManager manager)
		{
			_manager = manager;

			return this;
		}

		public DomainStatusOperation WithArgument(object domain)
		{
			_argument = domain;

			return this;
		}

		public DomainStatusResult Execute()
		{
			DomainStatusResult _result;

			var _specifier = _argument == default ? Target.GetDefaultDomainSpecifier(false) : DomainConverter.ConvertToDomainSpecifier(EC, _argument);
			var _handle = Manager.Lookup(EC, _specifier, false, true);

			if (_handle != default)
			{
				_result = DomainConverter.ConvertHandleToStatusResult(EC, _handle);
			}
			else
			{
				// A domain the manager cannot find yields a result that keeps the requested
				// specifier with an unspecified state, instead of raising an error.
				_result = new DomainStatusResult
				{
					Specifier = _specifier,
					State = ObjectState.unspecified
				};
			}

			return _result;
		}
	}
}
