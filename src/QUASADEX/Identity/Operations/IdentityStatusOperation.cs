/*
 * Resolves a principal and builds a result array describing it. Callers set an argument and
 * modifiers fluently, then call Execute. Execute resolves and caches the principal, turns each
 * modifier into an action, and falls back to a single status action when no modifier is given. The
 * actions then run in modifier order and append to a shared result list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.StereoTypes;
using QUASADEX.Trust;
using QUASADEX.Exceptions;

using Common;
using Security;

namespace QUASADEX.Identity.Operations
{
    internal class IdentityStatusOperation : StandardOperation
    {
        #region Fields

        /// <summary>
        /// An identifier that SecurityConverter turns into a principal. When it is null or
        /// unresolved, the current Actor is used.
        /// </summary>
        private object _argument;
        private readonly List<object> _modifiers;
        private readonly List<Action> _actions;
        private readonly List<object> _results;

        #endregion

        #region Fields - Adornments

        /// <summary>
        /// Cached by the first ValidatePrincipal call, so every action sees the same handle.
        /// </summary>
        private IPrincipalHandle _principal;

        #endregion

        #region Properties

        /// <summary>
        /// Every read goes through ValidatePrincipal, but the cache means the argument is resolved
        /// only once.
        /// </summary>
        protected IPrincipalHandle Principal => ValidatePrincipal();

        public override bool UseDefaultIdentity => true;

        #endregion

        #region Constructors

        public IdentityStatusOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
        {
            _modifiers = new List<object>();
            _results = new List<object>();
            _actions = new List<Action>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// WithArgument() specifies the principal identification parameter. 
        /// </summary>
        public IdentityStatusOperation WithArgument(object argument)
        {
            _argument = argument;

            return this;
        }

        /// <summary>
        /// WithModifiers() specifies the modifiers.
        /// </summary>
        public IdentityStatusOperation WithModifiers(List<object> modifiers)
        {
            _modifiers.AddRange(modifiers);

            return this;
        }
        
        /// <summary>
        /// Execute() here renders the operation.
        /// </summary>
        public object[] Execute()
        {
            try
            {
                // Resolves the principal before parsing modifiers, so a missing principal throws
                // before any modifier is checked.
                ValidatePrincipal();
                ValidateModifiers();

                // if there are no actions, we establish a default
                if (!_actions.Any())
                {
                    // With no modifiers, the default action yields exactly one status result.
                    _actions.Add(GetIdentityStatus);
                }

                foreach (Action action in _actions)
                {
                    // Actions run in the order the modifiers were given. For example,
                    // "refresh","status" forces a refresh and then adds one status, and a repeated
                    // modifier runs twice.
                    action();
                }
            }
            finally
            {
            }

            // Results stay in the order the actions appended them. An information list can add
            // several entries for one action.
            return _results.ToArray();
        }

        private void AddResult(object result) => _results.Add(result);
        
        private void ValidateModifiers()
        {
            foreach (object modifier in _modifiers)
            {
                // A null modifier is converted as an empty string. Matching below ignores case
                // because the text is lowercased here.
                string option = ExpressionConverter.ConvertToString(EC, modifier ?? string.Empty);
                option = option.ToLower();

                switch (option)
                {
                    case "information-list":
                    case "info":
                        _actions.Add(GetInformationList);
                        break;

                    case "refresh":
                        _actions.Add(RevalidatePrincipal);
                        break;

                    case "status":
                        _actions.Add(GetIdentityStatus);
                        break;

                    default:
                        // Any other modifier throws. Actions already added for earlier modifiers
                        // do not run, because Execute never reaches its loop.
                        throw new ArgumentException("E2378-11: identity status modifier " + option.Quote() + " was not accepted.");
                }
            }
        }

        private IPrincipalHandle ValidatePrincipal()
        {
            // Tries the cached handle, then the converted argument, then Actor, and throws
            // PrincipalRequiredException only when all three are null.
            return _principal = _principal
                ?? SecurityConverter.ConvertToPrincipalHandle(EC, _argument) 
                ?? Actor
                ?? throw new PrincipalRequiredException("E2160-09: no current principal.");
        }

        private void GetIdentityStatus()
        {
            AddResult(IdentityConverter.ConvertToIdentityStatus(EC, Principal));
        }

        private void GetInformationList()
        {
            // Passes null to GetInformation and adds each returned item as a separate result.
            _results.AddRange(Principal.GetInformation(null));
        }

        private void RevalidatePrincipal()
        {
            // Forces a refresh and adds no result, so "refresh" on its own returns an empty array.
            Principal.Refresh(PrincipalRefreshOption.Force);
        }

        #endregion
    }
}
