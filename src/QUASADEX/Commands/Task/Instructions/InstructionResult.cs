/*
 * Instruction outcome record sharing InstructionSequence with InstructionIndication, plus status,
 * data and error.
 */
using Common;
using QUASADEX.Commands.Storage.Parameters;

namespace QUASADEX.Commands.Task.Instructions
	{

	public class InstructionResult
		{
		public long InstructionSequence;
		public int StatusCode;
		public ContentSpecifier ReturnData;
		public object Error;
		}
	}
