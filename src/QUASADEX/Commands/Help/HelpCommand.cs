using System.Collections.Generic;
using Common;

namespace QUASADEX.Commands.Help
{
    /// <summary>
    /// Command that shows help for the given names
    /// </summary>
    [SyntaxSpecification(@"
        { 
            general-string . AddName($) . 
        }
    ")]
    public class HelpCommand : ICommandBase
    {
        /// <summary>
        /// Names for which help is requested
        /// </summary>
        public List<string> Names = new List<string>();

        /// <summary>
        /// Adds a name to the list
        /// </summary>
        /// <param name="name">Name to add</param>
        private void AddName(string name)
        {
            // Names keep the order given, and no names means a general help request.
            Names.Add(name);
        }
    }
}
