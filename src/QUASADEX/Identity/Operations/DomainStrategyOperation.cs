/*
 * Configures and runs a queue of domain resolution strategy steps against an IDomainManager.
 * Callers chain WithManager, WithAcquirer and WithActions, then call Execute. Execute first turns
 * an acquirer argument into a service locator and queues a step that installs a default strategy
 * with it, then queues one step per keyword argument. The steps run in queue order from the shared
 * _actions list. Steps that read a strategy append to _results, which Execute collapses into null,
 * one object or an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.Exceptions;
using QUASADEX.Identity.Strategies;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Trust;


namespace QUASADEX.Identity.Operations
{
	/// <summary>
	/// A <see cref="DomainStrategyOperation"/> class instance
	/// </summary>
	internal class DomainStrategyOperation : StandardOperation
	{
		#region Properties

		protected IDomainManager Manager => _manager;

		/// <summary>
		/// Once the locator is set, reading this just returns the cached locator, so AcquirerSet
		/// can use it without queuing itself a second time.
		/// </summary>
		protected ServiceLocator AcquirerLocator => ValidateAcquirer();

		#endregion Properties



		#region Initialization

		public DomainStrategyOperation(IExecutionContext ec, OperationJournalWriter journal = null)
			: base(ec, journal)
		{
			_arguments = new List<Object>();
			_actions = new List<Action>();
			_results = new List<Object>();
		}

		#endregion Initialization



		#region Methods

		public DomainStrategyOperation WithManager(IDomainManager manager)
		{
			_manager = manager;
			return this;
		}

		public DomainStrategyOperation WithAcquirer(Object argument)
		{
			_acquirerargument = argument;
			return this;
		}

		/// <summary>
		/// Arguments are only stored here; they are checked and mapped to steps when Execute runs
		/// ValidateActions.
		/// </summary>
		public DomainStrategyOperation WithActions(IEnumerable<Object> arguments)
		{
			_arguments.AddRange(arguments);
			return this;
		}

		public Object Execute()
		{
			try
			{
				// Acquirer handling runs first so the strategy it installs is already in place
				// when a later step such as strategy-get reads it. Any failure in validation or in
				// a step is rethrown as a DomainStrategyException.
				ValidateAcquirer();
				ValidateActions();

				// perform actions
				foreach(var action in _actions)
				{
					action();
				}
			}
			catch(Exception ex)
			{
				throw new DomainStrategyException("E2177-18: domain strategy operation failed.", ex);
			}
			finally
			{
				;
			}

			// compute result
			switch(_results.Count)
			{
				case 0:
					return null;
				case 1:
					return _results.First();
				default:
					return _results.ToArray();
			}
		}

		private ServiceLocator ValidateAcquirer()
		{
			// implicit strategy
			// - result = predefined strategy
			if(_acquirerargument != null && _locator == null)
			{
				// convert argument to service locator declaration
				_locator = ServiceLocatorConverter.ConvertToServiceLocator(EC, _acquirerargument);

				// evaluate any known expressions
				_locator = (ServiceLocator) ExpressionConverter.EvaluateExpressions(EC, _locator);

				// define default operation
				AddAction(AcquirerSet);
			}

			return _locator;
		}

		private void ValidateActions()
		{
			foreach(var argument in _arguments)
			{
				// Keyword Argument
				if(argument is String)
				{
					var keyword = (String) argument;

					// Keywords match regardless of case. An unknown keyword or any non-string
					// argument raises NotSupportedException before any step has run.
					switch(keyword.ToLower())
					{
						case "strategy-get":     AddAction(StrategyGet);      break;
						case "acquisition-enable": AddAction(AcquisitionEnable); break;
						default: throw new NotSupportedException("E2177-14: domain strategy action " + keyword.Quote() + " not supported.");
					}
				}
				// Declaration Argument
				else
				{
					throw new NotSupportedException("E2177-14: domain strategy action [" + argument + "] not supported.");
				}
			}

			// on empty set
			if(_actions.Any() == false)
			{
				_actions.Add(StrategyGet);
			}
		}

		private void AcquirerSet()
		{
			// set default strategy
			Manager.SetResolutionStrategy(EC, new DefaultDomainResolutionStrategy(AcquirerLocator));
		}

		private void AcquisitionEnable()
		{
			Manager.SetResolutionStrategy(EC, new SuperiorDomainResolutionStrategy());
		}

		private void StrategyGet()
		{
			AddResult(Manager.GetResolutionStrategy(EC));
		}


		private void AddAction(Action action)
		{
			_actions.Add(action);
		}

		private void AddResult(Object result)
		{
			_results.Add(result);
		}

		#endregion Methods



		#region Fields

		// arguments
		private readonly List<Object>     _arguments;
		private readonly List<Action>     _actions;
		private readonly List<Object>     _results;

		// anchor
		private Object                   _acquirerargument;

		// manager 
		private IDomainManager           _manager;

		// acquirer
		private ServiceLocator            _locator;

		#endregion Fields

	}

}
