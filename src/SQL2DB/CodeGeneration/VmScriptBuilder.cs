/*
 * Collects preamble and body instructions and, on first request, assigns their addresses and
 * resolves branch targets. From that one array it produces either encoded bytes or a text listing.
 * Because the array is computed once, instructions added after the first use of Listing or
 * ToByteArray are ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using SQL2DB.Interfaces;
using SQL2DB.Interop;
using SQL2DB.Op;
using SQL2DB.Op.Flow;

namespace SQL2DB.CodeGeneration
{
	internal class VmScriptBuilder
	{
		private readonly List<Instruction> _preamble = new List<Instruction>();
		private readonly Lazy<Instruction[]> _tobeencoded;
		private readonly List<Instruction> _body = new List<Instruction>();
		private readonly Lazy<string> _listing;

		public IInstructionEncoder Encoder { get; }

		public string Listing => _listing.Value;

		protected Instruction[] ToBeEncoded => _tobeencoded.Value;

		public VmScriptBuilder()
		{
			_tobeencoded = new Lazy<Instruction[]>(ValidateToBeEncoded);
			_listing = new Lazy<string>(ValidateListing);
			Encoder = new VmCodeWriter();
		}

		public VmScriptBuilder WithInstructions(IEnumerable<Instruction> inslist, bool preamble = false)
		{
			var list = preamble ? _preamble : _body;
			list.AddRange(inslist);
			return this;
		}

		private Instruction[] ValidateToBeEncoded()
		{
			int index = 0;
			// calculate initial addresses 
			var list = _preamble.Concat(_body).ToList();
			foreach (var instruction in list)
			{
				instruction.Address = index;
				// The encoder is called without a stream here and is used only for the length it
				// returns.
				index += Encoder.Encode(instruction, null);
			}

			// calculate branch distances
			foreach (var branch in _body.OfType<Branch>())
			{
				// Label.Location indexes the body list, and the body's addresses already include
				// the preamble. Only branches in the body are resolved.
				branch.TargetAddress = _body[branch.Label.Location].Address;
			}

			return list.ToArray();
		}

		private string ValidateListing()
		{
			int nextsp = 0;
			var sb = new StringBuilder();
			foreach (var instruction in ToBeEncoded)
			{
				if ((instruction.CommentsBefore.Any()))
				{
					sb.AppendLine(";");
					foreach (var comment in instruction.CommentsBefore)
					{
						sb.AppendLine(";   " + comment);
					}
					sb.AppendLine(";");
				}

				foreach (var label in instruction.LabelsBefore)
				{
					sb.AppendLine(label.Tag + ":");
				}

				// Each line shows a four-digit hex address, the running stack depth before the
				// instruction and the instruction text. After balances of +1, +1 and -1, the next
				// line shows 1.
				sb.AppendFormat("    {0:X4} {1,3} {2}", instruction.Address, nextsp, instruction.ToListingString());
				sb.AppendLine();
				nextsp += instruction.Balance;
			}

			return sb.ToString();
		}

		public byte[] ToByteArray()
		{
			using (var ms = new MemoryStream())
			{
				foreach (var instruction in ToBeEncoded)
				{
					 // Addresses and branch targets are fixed before this pass, so the bytes match
					 // the listing.
					 Encoder.Encode(instruction, ms);
				}
				return ms.ToArray();
			}
		}
	}
}
