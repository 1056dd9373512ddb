/*
 * Holds the WebSocketPool and ClientWebSocket types in a private static array, with no other
 * members.
 */
using System;
using Communication.Client.WebSocket;


namespace Communication.Configuration.Components
{
    internal class COMMUNICATION_WEBSOCKET_ComponentTypeSet
    {
        private static readonly Type[] _types = new Type[]
        {
			typeof(WebSocketPool),
			typeof(ClientWebSocket),

		};
    }
}
