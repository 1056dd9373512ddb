/*
 * Implements the "exit" and "quit" commands: parsing ignores every token, and running only sets
 * the instruction context's WasTerminated flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
namespace DORLERIA.Shell.Model;

[CommandName("exit", "quit")]
internal class SessionTerminateInstruction : Abstract.InstructionModel
{
	public static SessionTerminateInstruction Parse(IEnumerable<string> tokens)
	{
		return new();
	}

	public override void Execute(IInstructionContext ic)
	{
		ic.WasTerminated = true;
	}
}
