/*
 * Single-bit values for frame header fields and frame flags; ControlData occupies bit 15.
 */
using System;

namespace BRIVOTEC.Network.Physical
{
	//  parse bitmap header
	public enum FrameBitmap {
		SLCN = 0x01,
		RLCN = 0x02,
		Flags = 0x04,
		Data = 0x08,
		ControlData = 0x8000
	}
	enum FrameFlags
	{
		Start = 0x0001,
		Final = 0x0002,
		Data = 0x0004
	}
}
