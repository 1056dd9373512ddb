/*
 * Collects status arguments, either from repeated general strings in the grammar or from the
 * params constructor.
 */
using System.Collections.Generic;
using QUASADEX.Commands.Identity.Locators;
using Common;

namespace QUASADEX.Commands.Security;

[SyntaxSpecification(@"
        {
            general-string . AddArgument(MakeString($)) .
        }
    ")]
    public class SecurityStatusCommand : SecurityCommand
    {
        public List<object> Arguments = new List<object>();

        public SecurityStatusCommand()
        {
            
        }
        
        /// <summary>
        /// Arguments are appended in the order given; passing a null array makes AddRange throw
        /// ArgumentNullException.
        /// </summary>
        public SecurityStatusCommand(params object[] arguments)
        {
            this.Arguments.AddRange(arguments);
        }

        private void AddArgument(object argument)
        {
            this.Arguments.Add(argument);
        }
    }
