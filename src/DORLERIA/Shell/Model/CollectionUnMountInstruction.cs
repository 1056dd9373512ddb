/*
 * Implements the unmount command: every plain token is collected as a path, and ExecuteAsync
 * unmounts them one at a time in the given order.
 */
using System.Threading.Tasks;
using DORLERIA.Shell.Abstract;
using DORLERIA.Namespaces;
using DORLERIA.Shell.Attributes;
using DORLERIA.Security.Data;
using DORLERIA.Streams.Data;
using DORLERIA.Collections;
using Common;

namespace DORLERIA.Shell.Model
{
	[CommandName("collection-unmount", "unmount")]
	public class CollectionUnMountInstruction : InstructionModelAsync
	{
        public List<PathSpecModel> FileNames { get; }

        public CollectionUnMountInstruction() : base()
		{
			this.FileNames = new List<PathSpecModel>();
		}

		public static CollectionUnMountInstruction Parse(IEnumerable<string> tokens)
		{
			var i = 1;
			var instruction = new CollectionUnMountInstruction();

			foreach (var token in tokens)
			{
				if (1 == i)
				{
					// No switches are supported, so any token starting with "-" is rejected.
					if (token.StartsWith("-"))
					{
						switch (token)
						{
							default:
								throw new ArgumentException($"E4337-23: mount switch {token.Quote()} was not accepted.");
						}
					}
					else instruction.FileNames.Add(new PathSpecModel(token, false));
				}
			}

			return instruction;
		}


		public override async Task ExecuteAsync(IInstructionContext ic)
        {
			// Each unmount is awaited before the next starts, and a failure stops the remaining
			// ones. With no paths given, nothing happens.
			foreach (var filename in this.FileNames)
				await ic.Collections.UnMount(Common.PathBuilder.Parse(filename.PathString));
		}

	}
}
