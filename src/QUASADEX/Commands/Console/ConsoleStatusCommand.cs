/*
 * Status request whose syntax collects any number of labels through WithArgument. OriginalURI is
 * set from code.
 */
using System.Collections.Generic;

namespace QUASADEX.Commands.Console
{
    [Common.SyntaxSpecificationAttribute(@"
        { 
            LabelSyntax . WithArgument($) .
        }
    ")]
	public class ConsoleStatusCommand : QUASADEX.Commands.Console.ConsoleCommand
	{
		public string OriginalURI;
		
		/// <summary>
		/// Arguments is initialized inline, so the null check matters only if Arguments was later
		/// set to null. Each call appends the argument and returns this.
		/// </summary>
		public QUASADEX.Commands.Console.ConsoleStatusCommand WithArgument(string argument)
		{
			this.Arguments = this.Arguments ?? new System.Collections.Generic.List<object>();
			this.Arguments.Add(argument);
			return this;
		}

		public System.Collections.Generic.List<object> Arguments = new System.Collections.Generic.List<object>();
	}
}
