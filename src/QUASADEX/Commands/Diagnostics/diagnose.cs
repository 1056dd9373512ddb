/*
 * Defines the diagnose command and the records that describe waitable contexts per thread and
 * handle. The command's grammar collects one or more comma-separated general strings into
 * Arguments, in source order.
 */
using System;
using System.Collections.Generic;
using Common;

namespace QUASADEX.Commands.Diagnostics
{
	[SyntaxSpecification(@"
        Argument = general-string . AddArgument($) . ;
        
        Argument { ',' Argument }
    ")]
	public class DiagnoseCommand : ICommandBase, ICommandWithResult
	{
		void AddArgument(string argument) => Arguments.Add(argument);

		/// <summary>
		/// Adds an argument and returns the same instance so calls can be chained. Duplicates are
		/// kept, so WithArgument("a").WithArgument("a") leaves two entries.
		/// </summary>
		public DiagnoseCommand WithArgument(string argument)
		{
			AddArgument(argument);
			return this;
		}

		public List<string> Arguments = new List<string>();
	}
}

namespace QUASADEX.Commands.Diagnostics.Results
{
	public class WaitableContextCollection : RecordSource<WaitableContextResult>
	{
		public WaitableContextResult[] Contexts;

		public override IEnumerable<object> GetRecords() => Contexts;
	}

	public class WaitableContextResult
	{
		public int ThreadID;
		public long HandleID;
		public Type Implementation;
		public Type Command;
		public Type ContextType;
		public object Context;
		public object Event;
	}
}
