/*
 * Holds subject alternative names as GeneralName objects: ReadNode replaces the list with one
 * entry per child of the sequence node, and WriteNode builds a new sequence from each name's
 * ToNode.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Serialization.BER;
using Security.X500;

namespace Security.X509.Extensions
{
    class SubjectAlternativeNameExtension : EncodedExtension
    {
		public override ObjectIdentifier ID
		{
			get { return ObjectIdentifiers.SubjectAlternativeNameExtension; }
		}

		public readonly List<GeneralName> Names = new List<GeneralName>();

		protected override void WriteNode()
		{
			this.Node = BERNode.CreateSequence();
			this.Node.Nodes.AddRange(this.Names.Select(e => e.ToNode()));
		}

		protected override void ReadNode()
		{
			this.Names.Clear();
			this.Names.AddRange(this.Node.Nodes.Select(n => new GeneralName(n)));
		}
	}
}
