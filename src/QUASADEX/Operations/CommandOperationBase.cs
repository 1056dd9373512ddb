/*
 * Works out which principal an operation acts as, on top of an execution context that subclasses
 * supply through EC. Actor is computed lazily by AcquireActor: an explicitly set principal wins,
 * and otherwise the context's acting principal is used only when UseDefaultIdentity is true.
 * SetActor replaces the explicit principal and rebuilds the lazy value, so the next read computes
 * it again. ActorRequired runs the same lookup but throws when it yields null.
 */
using QUASADEX.Diagnostics;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using Common;
using System;


namespace QUASADEX.Operations
{
    public abstract class CommandOperationBase : IExecutionContextOperation
    {
        /// <summary>
        /// Cached result of AcquireActor. SetActor replaces it so that a changed explicit principal
        /// is picked up on the next Actor read.
        /// </summary>
        Lazy<IPrincipalHandle>                                                  _getactor;
        IPrincipalHandle                                                        _actorexplicit;

        protected abstract IExecutionContext                                    EC { get; }
        protected               ISecurityConverter                              SecurityConverter => QUASADEX.Converter.CommonConverters.SecurityConverter;

        public virtual          bool                                            UseDefaultIdentity => false;
        public                  IPrincipalHandle                                Actor => _getactor.Value;
        protected               IPrincipalHandle                                ActorRequired => ValidateActorRequired();
        public                  IExecutionTarget                                Target => EC.Target;

        public CommandOperationBase ()
        {
            // Only the factory is bound here. AcquireActor first runs on Actor access, after
            // subclass construction, so the abstract EC and an overridden UseDefaultIdentity are
            // ready by then.
            _getactor = new Lazy<IPrincipalHandle>( AcquireActor );
        }

        public void SetActor ( object argument )
        {
            if ( argument != null )
            {
                // The argument is converted against the current context, so EC must already be
                // usable when SetActor is called.
                _actorexplicit = SecurityConverter.ConvertToPrincipalHandle(EC, argument);
                _getactor = new Lazy<IPrincipalHandle>( AcquireActor );
            }
            else
            {
                _actorexplicit = null;
                _getactor = new Lazy<IPrincipalHandle>( AcquireActor );
            }
        }

        protected IPrincipalHandle ValidateActorRequired ()
        {
            // Throws PrincipalRequiredException when there is no explicit principal and
            // UseDefaultIdentity is false, or when the context returns null.
            var  principal = _getactor.Value;

            if ( principal == null )
                throw new PrincipalRequiredException ( "E2050-19: principal required for [" + this + "] in [" + Target?.ToString() + "]." );

            return principal;
        }

        private IPrincipalHandle AcquireActor ()
        {
            var principal = _actorexplicit;

            if ( principal == null && UseDefaultIdentity )
                principal = EC.GetActingPrincipal();

            return principal;
        }
    }
}
