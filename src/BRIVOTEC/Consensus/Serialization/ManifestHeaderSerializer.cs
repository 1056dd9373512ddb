/*
 * Writes a manifest header as a marker byte of 1, then a flag byte (bit 1 for Action, bit 2 for
 * ContentType), then only the strings whose flags are set. Deserialize reads the two bytes, then
 * those strings in the same order.
 */
using System;
using System.IO;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Network.Logical.Serialization;

namespace BRIVOTEC.Consensus.Serialization
{
		public class ManifestHeaderSerializer
		{
				public static void Serialize(ManifestMessageHeader header, Stream destination)
				{
						var properties = (byte)0;
						using (var writer = new MessageWriter(destination, true))
						{ 
								properties |= header.Action != null
										? (byte)1 : (byte)0;

								properties |= header.ContentType != null
										? (byte)2 : (byte)0;

								// With Action set and ContentType null, the output is bytes 1 and
								// 1 followed by the Action string.
								writer.Write((byte)1);
								writer.Write((byte)properties);

								if ((properties & 1) != 0) writer.Write(header.Action);
								if ((properties & 2) != 0) writer.Write(header.ContentType);
						}
				}
				public static ManifestMessageHeader Deserialize(Stream source)
				{
						var result = new ManifestMessageHeader();
						using (var reader = new MessageReader(source, true))
						{
								byte properties = 0;
								var marker = reader.ReadByte();
								properties = reader.ReadByte();

								// The reads must stay in the same order as the writes in
								// Serialize. Any absent field is left as created by the
								// ManifestMessageHeader constructor.
								if ((properties & 1) != 0) result.Action = reader.ReadString();
								if ((properties & 2) != 0) result.ContentType = reader.ReadString();
						}

						return result;
				}
		}
}
