/*
 * Data record for one instruction: sequence number, code, content parameters and a NotBefore time.
 */
using System;
using Common;
using QUASADEX.Commands.Storage.Parameters;

namespace QUASADEX.Commands.Task.Instructions
	{

	public class InstructionIndication
		{
		public long InstructionSequence;
		public object InstructionCode;
		public ContentSpecifier Parameters;
		public DateTime NotBefore;
		}
	}
