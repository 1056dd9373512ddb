/*
 * Prints every entry of the command parser's map, sorted by name, with the name of the type that
 * declares the mapped member.
 */
using System.Text;
using DORLERIA.Namespaces;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using DORLERIA.Shell.Commands;

namespace DORLERIA.Shell.Model
{
	[CommandName("command-listing", "cl")]
	class CommandListingInstruction : InstructionModel
	{
		public static CommandListingInstruction Parse(IEnumerable<string> token)
		{
			return new CommandListingInstruction();
		}

		public override void Execute(IInstructionContext ic)
		{
			var sb = new StringBuilder();

			sb.AppendLine("-- command-listing:");

			foreach (var map in CommandParser.CommandMap.OrderBy(p => p.Key))
			{
				// Aliases appear as separate rows, so one command type can be listed several
				// times.
				sb.AppendFormat("  {0,-30} -> {1}", map.Key, map.Value.DeclaringType.Name);
				sb.AppendLine();
			}

			ic.Print(sb.ToString());
		}
	}
}
