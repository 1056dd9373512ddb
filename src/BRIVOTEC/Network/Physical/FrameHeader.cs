using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common;
using BRIVOTEC.Network.Exceptions;

namespace BRIVOTEC.Network.Physical
{
	/// <summary>
	/// Provides an encoding to the Frame Flags enum.
	/// </summary>
	internal static class FrameExtensions
	{
		public static string ToText(this FrameFlags flags)
		{
			StringBuilder response = new StringBuilder();

			foreach (FrameFlags e in Enum.GetValues(typeof(FrameFlags)))
			{
				// A zero-valued enum member never matches and is not printed.
				if ((e & flags) != 0)
				{
					// Each set flag is written as the first letter of its name, so flags sharing a
					// letter cannot be told apart.
					response.Append(e.ToString()[0]);
				}
			}
			return response.ToString();
		}
	}

	internal class FrameHeader
	{
		/// <summary>
		/// The Source Connection Number of the initiator. Used to identify the connection of	the packet for responses.
		/// </summary>
		public ushort SCN;

		/// <summary>
		/// The Recipient Connection Number (RCN) of the recipient. May give a hint as to which	connection is the target connection. The receiver does not have to interpret this hint.
		/// </summary>
		public ushort RCN;

		/// <summary>
		/// Contol flags.
		/// </summary>
		public FrameFlags Flags;

		/// <summary>
		/// An optional list of control elements.
		/// </summary>
		public List<object> ControlElements = new List<object>();

		/// <summary>
		/// The data (also called data) segment buffer of the frame.
		/// </summary>
		public byte[] Data;

		/// <summary>
		/// Gets the data reference of (serialized) data segment.
		/// </summary>
		public int DataOffset;

		/// <summary> 
		/// Gets the length of data segment.
		/// </summary>
		public int DataLength;

		public byte[] BufferToRelease;

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// Connection numbers are printed as four hex digits and the length right-aligned to
			// four characters.
			return string.Format("F({0:X4}, {1:X4}, {2,4}, {3,-4})", SCN, RCN, DataLength, Flags.ToText());
		}

		public FrameHeader WithControl(object element)
		{
			// Null elements are ignored so calls can be chained without checks.
			if (element != null)
			{
				ControlElements.Add(element);
			}
			return this;
		}
	}
}
