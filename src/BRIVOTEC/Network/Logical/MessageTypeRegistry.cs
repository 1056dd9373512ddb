/*
 * Maps message type IDs to serializer types in one shared instance, seeded with three network
 * status message types. All access locks the dictionary. MessageContext deserializes an incoming
 * relay message only when its nonzero type ID is found here.
 */
namespace BRIVOTEC.Network.Logical;

using BRIVOTEC.Network.Logical.Serialization;
using BRIVOTEC.Network.Logical.Messages;
using System;
using System.Collections.Generic;
using System.Linq;

public class MessageTypeRegistry
	{
	private readonly Dictionary<ushort, Type> _typeidmap = new();


	public static MessageTypeRegistry Instance { get; } 


	static MessageTypeRegistry()
		{
		Instance = new MessageTypeRegistry();
		}



	private MessageTypeRegistry()
		{
		Register(typeof(NetworkStatusMessage), typeof(NetworkMessageSerializer));
		Register(typeof(TransmissionStatusMessage), typeof(NetworkMessageSerializer));
		Register(typeof(ServiceStatusMessage), typeof(NetworkMessageSerializer));
		}


	public void Register(Type messagetype, Type serializertype)
		{
		Register(MessageClass.GetMessageType(messagetype).TypeID, serializertype);
		}


	public void Register(ushort typeid, Type serializertype)
		{
		lock(_typeidmap)
			{
			// A duplicate ID keeps its first serializer, and later registrations are ignored
			// without error.
			if(!_typeidmap.ContainsKey(typeid))
				{
				_typeidmap.Add(typeid, serializertype);
				}
			}
		}


	public Type? Lookup(ushort typeid)
		{
		lock(_typeidmap)
			{
			// An unregistered ID yields null.
			_typeidmap.TryGetValue(typeid, out Type? serializertype);
			return serializertype;
			}
		}
	}
