/*
 * Plain holder pairing a parameter list with an untyped body object.
 */
using Common;

using QUASADEX.Language.Abstract;

namespace QUASADEX.Language.Syntax
{
    public class FunctionDeclarationSyntax
    {
        public ParameterListSyntax ParameterList;

        public object Body;
    }
}
