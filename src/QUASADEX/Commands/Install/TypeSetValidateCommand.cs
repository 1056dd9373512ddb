/*
 * Defines a validation command whose TypeSet is a name string or, for ALL, the long 0 stored by
 * SetAll. This is the same zero that the listing command stores for ALL.
 */
using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using Language = QUASADEX.Language;
using Common;
using QUASADEX.Language.Syntax;
using QUASADEX.Language.Commands;

namespace QUASADEX.Commands.Install
{
    [SyntaxSpecification(@"
        (
            general-string . TypeSet = MakeString($) .
            |
            ALL . SetAll() .
        )      
    ")]
    public class TypeSetValidateCommand : TypeSetCommand, ICommandWithResult
    {
        void SetAll() { this.TypeSet = 0L; }

        public object TypeSet;
        
    }
}
