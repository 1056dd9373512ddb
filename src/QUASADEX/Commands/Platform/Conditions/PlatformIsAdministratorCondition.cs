/*
 * Administrator check condition with an empty grammar attribute and no fields.
 */
using Common;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Parser;

namespace QUASADEX.Commands.Platform.Conditions
{
    [SyntaxSpecification] 
    public class PlatformIsAdministratorCondition : IConditionSyntax
    {
    }
}
