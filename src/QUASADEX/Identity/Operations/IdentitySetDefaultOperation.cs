/*
 * Sets an identity manager's default identity from a command node. WithManager and WithNode must
 * be called before Execute. Execute converts the node's identity to a principal handle with the
 * security converter and passes it to the manager's SetDefaultIdentity.
 */
using QUASADEX.Converter.Rules;
using QUASADEX.Commands.Identity;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security;
using QUASADEX.Identity;
using QUASADEX.Identity.Manager;
using QUASADEX.Identity.Abstract;

namespace QUASADEX.Identity.Operations
{
    internal class IdentitySetDefaultOperation : IdentityOperation
    {

        protected IdentitySetDefaultCommand Node { get; private set; }


        public IdentitySetDefaultOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
        {
        }


        public IdentitySetDefaultOperation WithManager(IdentityManager argument)
        {
            // The manager is stored through the base operation, and Execute later reads it as
            // Manager.
            SetManager(argument);
            return this;
        }

        public IdentitySetDefaultOperation WithNode( IdentitySetDefaultCommand node )
        {
            Node = node;
            return this;
        }

        public void Execute()
        {
            // Conversion runs first, so if it throws, the manager is never called and its default
            // stays as it was.
            var argumentPrincipal = SecurityConverter.ConvertToPrincipalHandle(EC, Node.Identity);
            Manager.SetDefaultIdentity(argumentPrincipal);
        }

    }
}
