using System;

using Security.Interfaces;

namespace Security.Serialization
{
	/// <summary>
	/// Security protocol terminal decorator class, this decorator operates on binary terminals and
	/// serializes and unserializes objects utilizing a protocol serializer.
	/// </summary>
	/// <remarks>
	/// Notes:
	/// 
	/// 1. This is an example class that demonstrates how to connect and operate a binary protocol terminal and
	/// serializer to create secure message protocol terminal.
	/// 
	/// 2. The actual implementation would depend upon the application so it is left to the implementer.
	/// 
	/// Alternatives: serializers and deserializers can be called for explicitly. 
	/// </remarks>
	public class SerializationWrapper : ISecurityProtocolTerminal
	{
		private ISecurityProtocolSerializer Serializer { get; }

		public ISecurityProtocolTerminal Terminal { get; }

		/// <summary>
		/// Create a secure messgae protocol terminal.
		/// </summary>
		/// <param name="terminal">Binary protocol terminal.</param>
		/// <param name="serializer">Protocol serializer for security message protocol.</param>
		/// <exception cref="ArgumentNullException">One of the arguments was null.</exception>
		public SerializationWrapper(ISecurityProtocolTerminal terminal, ISecurityProtocolSerializer serializer)
		{
			// Both dependencies are required, and a null for either one stops construction here.
			Terminal = terminal ?? throw new ArgumentNullException();
			Serializer = serializer ?? throw new ArgumentNullException();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The wrapped terminal is disposed whatever the value of disposing. The serializer is
		/// never disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			Terminal.Dispose();
		}

		public object Identifier => Terminal.Identifier;

		public SecurityProtocolDisposition Disposition => Terminal.Disposition;

		public object Start()
		{
			return Serializer.Serialize(Terminal.Start());
		}

		public object Process(object m)
		{
			// Null passes through in both directions, so the terminal can run without input and
			// can return no reply. Non-null input must be a byte array or the cast throws.
			object t = m == null ? null : Serializer.Deserialize((byte[]) m);
			object r = Terminal.Process(t);
			return r == null ? null : Serializer.Serialize(r);
		}

		/// <summary>
		/// Parameters and results pass to the wrapped terminal without serialization.
		/// </summary>
		public void SetParameter(string key, object value) => Terminal.SetParameter(key, value);

		public object GetResult(string key) => Terminal.GetResult(key);
	}
}
