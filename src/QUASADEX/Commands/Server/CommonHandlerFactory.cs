/*
 * Holds the settings parsed for a general HTTP handler factory: a setup command block in literal
 * braces, an identity to act as, a mode option and a list of authentication methods. The Method
 * rule sends each comma-separated method into AddAuthentication, so the list keeps the source
 * order and keeps duplicates.
 */
using DORLERIA;
using System.Collections.Generic;
using QUASADEX.Attributes;
using Common;

namespace QUASADEX.Commands.Server
{
    [SyntaxSpecification(@"
        Method = 
        (
            AuthenticationMethodSpecifier . AddAuthentication($) .
        |
            identifier-with-suffix . AddAuthentication(Translate($)) .
        )
        ;

        {
            '{'
                CommandSequence . Setup = $ .
            '}'
        | 
            AS 
            IdentitySpecifier . Credential = $ . 
        |
            FOR 
            (
                PROXY . Options = 1 .
            |
                MIXED . Options = 3 .
            )
        |
            AUTHENTICATION Method { ',' Method }
        }
    ")]
    public class CommonHandlerFactory : HttpHandlerFactory
    {
        public List<object> Authentication = new List<object>();

        public object Credential;

        public CommandSequence Setup;

        /// <summary>
        /// PROXY stores 1 and MIXED stores 3. Without a FOR clause the field keeps the int default
        /// of 0.
        /// </summary>
        public int Options;

        /// <summary>
        /// Called from the grammar actions. An identifier-with-suffix passes through Translate
        /// before it is added.
        /// </summary>
        private void AddAuthentication(object argument)
        {
            this.Authentication.Add(argument);
        }
    }
}
