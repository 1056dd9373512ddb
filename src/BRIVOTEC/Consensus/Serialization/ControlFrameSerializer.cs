using System;
using System.IO;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Network.Physical.Serialization;
using Serialization.S4450;

namespace BRIVOTEC.Consensus.Serialization
{
	/// <summary>
	/// Series of methods for serializing and deserializing objects from the 
	/// Control portion of CCCI.
	/// </summary>
	public static class ControlFrameSerializer
	{
		/// <summary>
		/// Serialize an object to Control portion of a CCCI Transport.
		/// </summary>
		/// <param name="destination">Destination stream.</param>
		/// <param name="argument">Object to serialize.</param>
		public static void Serialize(
			Stream destination, 
			Object argument)
		{
			// Bit 0 of this flags byte records which optional strings follow, so null strings take
			// no space on the wire.
			byte properties = 0;

			using(var writer = new NetworkFrameWriter(destination, true))
			{
				// Each frame starts with a type marker and then the flags byte; Deserialize reads
				// them back in that same order.
				switch(argument)
				{
					case ControlRequestHeader header:
					{
						writer.Write((byte) 1);

						properties |= header.Action != null 
							? (byte) 1 : (byte) 0;

						writer.Write(properties);

						if((properties & 1) != 0) writer.Write(header.Action);

						break;
					}
					case ControlResponseHeader header:
					{
						writer.Write((byte) 2);

						properties |= header.ErrorMessage != null 
							? (byte) 1 : (byte) 0;

						// Bit 1 marks ContentType. Both strings present give flags 3, and
						// ErrorMessage is then written before ContentType.
						properties |= header.ContentType != null
							? (byte) 2 : (byte) 0;

						writer.Write(properties);

						// Strings are written in bit order, and the reader must consume them in
						// the same order.
						if((properties & 1) != 0) writer.Write(header.ErrorMessage);
						if((properties & 2) != 0) writer.Write(header.ContentType);

						break;
					}
					default:
						throw new NotSupportedException("E4772-05: CCCI frame argument [" + argument + "] was not supported.");
				}
			}
		}

		/// <summary>
		/// Deserialize an object from the Control portion of a CCCI Transport.
		/// </summary>
		/// <param name="source">Source stream.</param>
		/// <returns>Deserialized object.</returns>
		public static Object Deserialize(Stream source)
		{
			Object result;

			using(var reader = new NetworkFrameReader(source, true))
			{
				var marker = reader.ReadByte();
				// The flags byte is read before the marker is checked, so an unknown marker still
				// consumes two bytes before the throw.
				var properties = reader.ReadByte();

				switch(marker)
				{
					case 1:
					{
						var header = new ControlRequestHeader();
						result = header;

						if((properties & 1) != 0) header.Action = reader.ReadString();
						break;
					}
					case 2:
					{
						var header = new ControlResponseHeader();
						result = header;

						if((properties & 1) != 0) header.ErrorMessage = reader.ReadString();
						// A property whose bit is clear stays null, which mirrors a null value on
						// the writer side.
						if((properties & 2) != 0) header.ContentType = reader.ReadString();
						break;
					}
					default:
						throw new NotSupportedException("E4772-04: CCCI frame type " + marker.ToString("X2") + " was not supported.");
				}
			}
			return result;
		}
	}
}
