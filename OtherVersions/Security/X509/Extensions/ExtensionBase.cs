using System;
using Serialization;
using Common;
using Serialization.BER;
using Security.Interfaces.Certificates;

namespace Security.X509.Extensions
{
	/// <summary>
	/// Public key certificate extensions.
	/// </summary>
	public abstract class ExtensionBase : ICertificateExtension
	{		
		/// <summary>
		/// Object identifier that defines this extension.
		/// </summary>
		/// <value>The identifer.</value>
		public abstract ObjectIdentifier ID { get; }

		/// <summary>
		/// Leave false for most extensions. ToNode writes the flag only when true.
		/// </summary>
		public virtual bool Critical { get; set; }

		public virtual string DisplayName { get; set; }

		public abstract byte[] RawData { get; set; }

		/// <summary>
		/// Node of form: [sequence, oid, critical?, octetstring(rawdata)]
		/// </summary>
		public BERNode ToNode()
		{
			var node = BERNode.CreateSequence();
			node.Nodes.Add(BERNode.CreateObjectIdentifier(this.ID));
			// Critical is BOOLEAN DEFAULT FALSE, and DER omits values equal to their default.
			if (this.Critical)
				node.Nodes.Add(BERNode.CreateBoolean(true));
			node.Nodes.Add(BERNode.CreateOctetString(this.RawData));
			return node;
		}
	}
}
