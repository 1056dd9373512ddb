/*
 * Holds a single untyped argument to convert; it has no grammar and no base class.
 */
using QUASADEX.Attributes; 
using QUASADEX.Language.Commands;
using QUASADEX.Interfaces;    
using QUASADEX.Language.Syntax;

using Common;

namespace QUASADEX.Commands.Language
{
    public class ConvertToObjectCommand
    {
        public object Argument;
    }
}
