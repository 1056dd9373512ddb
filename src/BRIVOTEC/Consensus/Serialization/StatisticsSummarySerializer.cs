using System;
using System.Collections.Generic;
using System.IO;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Network.Physical.Serialization;
using Serialization.S4450;

namespace BRIVOTEC.Consensus.Serialization
{
	/// <summary>
	/// Series of methods for serializing statistics summaries to and from streams.
	/// </summary>
	public static class StatisticsSummarySerializer
	{
		/// <summary>
		/// Current version of serialization. Decouple from protocol version.
		/// </summary>
		public const ushort CurrentVersion = 5215;

		/// <summary>
		/// Serialize a statistics summary to a stream.
		/// </summary>
		/// <param name="output">Destination stream.</param>
		/// <param name="summary">Statistics summary to serialize.</param>
		public static void Serialize(
			Stream output,
			StatisticsSummary summary)
		{
			using(var writer = new NetworkFrameWriter(output, true))
			{
				// The version is written first, so a reader with a different CurrentVersion
				// rejects the frame before parsing any field.
				writer.Write(CurrentVersion);
				writer.Write(summary.ContingentName);
				writer.WriteTimestamp(summary.Timestamp);
				writer.WriteBuffer(summary.Address);
				writer.Write(summary.KeyIdentifier);
				writer.Write(summary.NetworkName);
				writer.Write(summary.TotalNumberOfKeys);
				writer.Write(summary.IntervalQuotient);
				writer.Write(summary.AffinityAverage);
				// The bucket count is written as a variable-length integer ahead of the pairs.
				// Each pair holds an affinity double and then a key count.
				writer.WriteVarInt32(summary.Buckets.Length);
				foreach(var bucket in summary.Buckets)
				{
					writer.Write(bucket.Affinity);
					writer.Write(bucket.NumberOfKeys);
				}
			}
		}

		/// <summary>
		/// Deserialize a statistics summary from a stream.
		/// </summary>
		/// <param name="input">Source stream.</param>
		/// <returns>Deserialized statistics summary.</returns>
		public static StatisticsSummary Deserialize(Stream input)
		{
			var result = new StatisticsSummary();

			using(var reader = new NetworkFrameReader(input, true))
			{
				var v = reader.ReadUInt16();
				// Only an exact version match is accepted. Changing the layout without bumping
				// CurrentVersion would misread the fields that follow.
				if(v != CurrentVersion)
				{
					throw new NotSupportedException("E4773-01: serialization version " + v + " was not supported.");
				}

				result.ContingentName = reader.ReadString();
				result.Timestamp = reader.ReadTimestamp();
				result.Address = reader.ReadBuffer();
				result.KeyIdentifier = reader.ReadString();
				result.NetworkName = reader.ReadString();
				result.TotalNumberOfKeys = reader.ReadInt32();
				result.IntervalQuotient = reader.ReadInt32();
				result.AffinityAverage = reader.ReadDouble();
				var n = reader.ReadVarInt32();
				// A negative count is rejected. A zero count gives an empty Buckets array, not
				// null.
				if(n < 0)
				{
					throw new InvalidDataException("E4773-02: statistics bucket count " + n + " was not valid.");
				}
				var buckets = new List<StatisticsBucket>();
				for(var i = 0; i < n; i++)
				{
					var bucket = new StatisticsBucket();
					bucket.Affinity = reader.ReadDouble();
					// NumberOfKeys is read as a 64-bit integer, so the writer's field must also
					// serialize as 8 bytes.
					bucket.NumberOfKeys = reader.ReadInt64();
					buckets.Add(bucket);
				}
				result.Buckets = buckets.ToArray();
			}
			return result;
		}
	}
}
