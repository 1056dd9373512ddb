/*
 * Requests a console resource by identifier, with optional content and a list of actions built up
 * through WithAction.
 */
using System.Collections.Generic;

namespace QUASADEX.Commands.Console
{
	public class ConsoleResourceCommand : QUASADEX.Commands.Console.ConsoleCommand, QUASADEX.Commands.ICommandWithResult, QUASADEX.Commands.ICommandBase
	{
		public System.Collections.Generic.List<object> Actions;

		public string ResourceIdentifier;

		public object Content;

        /// <summary>
        /// A null action is ignored. The list is created on first use, and the method returns this
        /// instance so calls can be chained.
        /// </summary>
        public QUASADEX.Commands.Console.ConsoleResourceCommand WithAction(string action)
		{
			if(action != null)
			{
				this.Actions = this.Actions ?? new System.Collections.Generic.List<object>();
				this.Actions.Add(action);
			}
			return this;
		}
    }
}
