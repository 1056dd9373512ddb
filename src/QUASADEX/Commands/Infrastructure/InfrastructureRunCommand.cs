/*
 * Defines a run command whose grammar accepts zero or more labels, passing each one to
 * WithUseCase, which appends it to the UseCases list.
 */
using System.Collections.Generic;
using Common;

using QUASADEX.Attributes;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Infrastructure;
using I=QUASADEX.Language.Syntax;
using QUASADEX.Commands.Platform;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Infrastructure
{
    [SyntaxSpecification(@"
        {
            LabelSyntax . WithUseCase($) .
        }
    ")]
    public class InfrastructureRunCommand : InfrastructureCommand, ICommandWithResult
    {
        public InfrastructureRunCommand WithUseCase(object argument)
        {
            // The list is created on the first label, so a command parsed with no use cases keeps
            // UseCases null rather than empty.
            this.UseCases = this.UseCases ?? new List<object>();
            this.UseCases.Add(argument);

            return this;
        }
        
        public List<object> UseCases;
    }
}
