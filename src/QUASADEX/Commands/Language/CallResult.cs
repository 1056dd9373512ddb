/*
 * Holds the outcome of a call: the integer exit code plus the output and error content, rendered
 * by the named HTML converter.
 */
using QUASADEX.Attributes; 
using QUASADEX.Language.Abstract;
using QUASADEX.Language.Commands;
using QUASADEX.Language.Syntax;
using QUASADEX.Interfaces;    

using Common;

namespace QUASADEX.Commands.Language
{
    namespace Results
    {
        [HtmlConverter("LanguageToHtmlConverter")]
        public class CallResult
        {
            public int ExitCode;
            public ContentSpecifier Output;
            public ContentSpecifier Error;
        }
    }
}
