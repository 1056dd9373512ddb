/*
 * Service remove command: the grammar adds each comma-separated name through AddServiceName and
 * takes a FORMAT label. WithServiceName and WithSingleFormat build the same state from code and
 * return this for chaining.
 */
using QUASADEX.Commands.Platform.Parameters;
using QUASADEX.Commands.Platform.Specifiers;
using Common;
using System.Collections.Generic;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Platform.Services
{
    [SyntaxSpecification(@"
        Name = LabelSyntax . AddServiceName($) . ;

        Name { ',' Name }
        [
            FORMAT LabelSyntax . Format = $ .
        ]
    ")]
    public class ServiceRemoveCommand : PlatformCommand
    {
		#region - - - Created by C# code  - - - 

        public ServiceRemoveCommand WithSingleFormat()
        {
            // Sets Format to the plain string single, whereas the grammar assigns whatever
            // LabelSyntax yields.
            Format = "single";

			return this;
		}

        public ServiceRemoveCommand WithServiceName(object name)
		{
			AddServiceName(name);
			return this;
		}

		#endregion

		private void AddServiceName(object argument) => ServiceNames.Add(argument);

        #region - - - Matched by Syntax - - - 

        public List<object> ServiceNames = new List<object>();

        public object Format;

        #endregion
    }
}
