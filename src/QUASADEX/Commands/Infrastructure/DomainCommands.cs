/*
 * Declares two infrastructure commands: a manager-get command with an attribute-only syntax and no
 * fields, and a domain-acquire command carrying an untyped domain.
 */
using QUASADEX.Attributes;

using Common;

using QUASADEX.Commands.Platform; 
using QUASADEX.Commands.Identity;

namespace QUASADEX.Commands.Infrastructure
{
    [SyntaxSpecification]
    public class InfrastructureManagerGetCommand : InfrastructureCommand
    {
    }

    public class InfrastructureDomainAcquireCommand: InfrastructureCommand
    {
        public object Domain;
    }
}
