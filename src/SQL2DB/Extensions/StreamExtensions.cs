using System;
using System.IO;

namespace SQL2DB.Extensions;

/// <summary>
/// Stream writes of the engine's encodings that Common.StreamExtensions lacks.
/// </summary>
public static class StreamExtensions
{
	/// <summary>
	/// Writes the two bytes of value, low byte first.
	/// </summary>
	public static void WriteInt16(this Stream s, short value)
	{
		s.WriteByte((byte)value);
		s.WriteByte((byte)(value >> 8));
	}
}
