using System;
using System.Collections.Generic;
using System.IO;

using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Physical.Elements;

namespace BRIVOTEC.Network.Logical.Serialization
{
	/// <summary>
	/// M4781: serializer of the network status, transmission status and service status messages
	/// and of the service resolver elements they carry.
	/// </summary>
	public class NetworkMessageSerializer : IMessageSerializer
	{
		/// <summary>
		/// Tag of a service resolver element inside network status contents.
		/// </summary>
		private const byte ServiceResolverElement = 1;

		public void Serialize(MessageWriter writer, Message message)
		{
			switch (message)
			{
				case NetworkStatusMessage nes:
					var contents = nes.Contents ?? new List<object>();
					writer.WriteRecordCount(contents.Count);
					foreach (object element in contents)
					{
						switch (element)
						{
							case ServiceResolverElement sre:
								writer.Write(ServiceResolverElement);
								SerializeServiceResolverElement(writer, sre);
								break;
							default:
								throw new NotSupportedException("E4781-01: network status element [" + element?.GetType().Name + "] was not supported.");
						}
					}
					writer.Write(nes.UserText ?? "");
					break;
				case TransmissionStatusMessage tsm:
					writer.Write((int)tsm.StatusCode);
					writer.Write(tsm.ReasonText ?? "");
					writer.Write(tsm.Session);
					writer.WriteAddressList(tsm.AdapterList ?? new List<NetworkAddress>());
					break;
				case ServiceStatusMessage ssm:
					writer.Write((int)ssm.StatusCode);
					writer.Write(ssm.ErrorMessage ?? "");
					break;
				default:
					throw new NotSupportedException("E4781-02: message [" + message?.GetType().Name + "] was not supported.");
			}
		}

		public Message Deserialize(MessageType type, MessageReader reader)
		{
			switch (type.TypeID)
			{
				case NetworkStatusMessage.TypeID:
					var nes = new NetworkStatusMessage();
					var count = reader.ReadRecordCount();
					for (int i = 0; i < count; i++)
					{
						var tag = reader.ReadByte();
						if (tag != ServiceResolverElement)
						{
							throw new InvalidDataException("E4781-03: network status element tag " + tag + " was not valid.");
						}
						nes.WithContent(DeserializeServiceResolverElement(reader));
					}
					nes.UserText = NullIfEmpty(reader.ReadString());
					return nes;
				case TransmissionStatusMessage.TypeID:
					return new TransmissionStatusMessage
					{
						StatusCode = (TransmissionStatusCode)reader.ReadInt32(),
						ReasonText = NullIfEmpty(reader.ReadString()),
						Session = reader.ReadInt64(),
						AdapterList = new List<NetworkAddress>(reader.ReadAddressList()),
					};
				case ServiceStatusMessage.TypeID:
					return new ServiceStatusMessage
					{
						StatusCode = (ServiceStatusCode)reader.ReadInt32(),
						ErrorMessage = NullIfEmpty(reader.ReadString()),
					};
				default:
					throw new NotSupportedException("E4781-04: message type 0x" + type.TypeID.ToString("X4") + " was not supported.");
			}
		}

		public void SerializeServiceResolverElement(MessageWriter writer, ServiceResolverElement sre)
		{
			var endpoints = sre.Endpoints ?? new List<ServiceEndpointDescriptor>();
			writer.Write((byte)sre.Action);
			writer.Write(sre.ServiceName ?? "");
			writer.Write(sre.MaximumDepth);
			writer.Write((int)sre.StatusCode);
			writer.Write(sre.ErrorMessage ?? "");
			writer.WriteRecordCount(endpoints.Count);
			foreach (ServiceEndpointDescriptor sep in endpoints)
			{
				SerializeServiceEndpointDescriptor(writer, sep);
			}
		}

		public ServiceResolverElement DeserializeServiceResolverElement(MessageReader reader)
		{
			var sre = new ServiceResolverElement
			{
				Action = (ServiceResolverAction)reader.ReadByte(),
				ServiceName = NullIfEmpty(reader.ReadString()),
				MaximumDepth = reader.ReadInt32(),
				StatusCode = (ServiceResolverStatusCode)reader.ReadInt32(),
				ErrorMessage = NullIfEmpty(reader.ReadString()),
			};
			var count = reader.ReadRecordCount();
			for (int i = 0; i < count; i++)
			{
				sre.WithEndpoint(DeserializeServiceEndpointDescriptor(reader));
			}
			return sre;
		}

		public void SerializeServiceEndpointDescriptor(MessageWriter writer, ServiceEndpointDescriptor sep)
		{
			var bindings = sep.Bindings ?? new List<AdapterData>();
			writer.WriteAddress(sep.ServiceAddress);
			writer.WriteTimestamp(sep.ExpirationTime);
			writer.Write(sep.Origin != null);
			if (sep.Origin != null)
			{
				writer.WriteAddress(sep.Origin);
			}
			writer.WriteRecordCount(bindings.Count);
			foreach (AdapterData binding in bindings)
			{
				writer.WriteAdapterData(binding);
			}
		}

		public ServiceEndpointDescriptor DeserializeServiceEndpointDescriptor(MessageReader reader)
		{
			var sep = new ServiceEndpointDescriptor();
			sep.ServiceAddress = reader.ReadAddress();
			sep.ExpirationTime = reader.ReadTimestamp();
			if (reader.ReadBoolean())
			{
				sep.Origin = reader.ReadAddress();
			}
			var count = reader.ReadRecordCount();
			sep.Bindings = new List<AdapterData>(count);
			for (int i = 0; i < count; i++)
			{
				sep.Bindings.Add(reader.ReadAdapterData());
			}
			return sep;
		}

		private static string NullIfEmpty(string value) => string.IsNullOrEmpty(value) ? null : value;
	}
}
