using Common;

namespace QUASADEX.Commands.Security
{
    /// <summary>
    /// Represents an operation that queries for the supported authentication methods in a 
    /// given domain
    /// </summary>
    [SyntaxSpecification(@"
        {
            DOMAIN dotted-string . Domain = MakeString($) .
        |
            GROUP general-string . Group = $ .
        }
    ")]
    public class AuthenticationMethodInquiryCommand : SecurityCommand, ICommandWithResult
    {
        /// <summary>
        /// Defines in which domain we are interested in
        /// </summary>
        public object Domain;

        /// <summary>
        /// Specifies in which authentication group we are interested in
        /// </summary>
        public string Group;
    }
}
