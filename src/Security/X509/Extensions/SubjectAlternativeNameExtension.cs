/*
 * Reads and writes the subject alternative name extension as a SEQUENCE of GeneralName entries.
 */
using Security.X500;
using Common;
using Serialization.BER;
using System.Collections.Generic;
using System.Linq;
namespace Security.X509.Extensions
{
    class SubjectAlternativeNameExtension : EncodedExtension
    {
        public override ObjectIdentifier ID =>
            ObjectIdentifiers.SubjectAlternativeNameExtension;
        public readonly List<GeneralName> Names = new List<GeneralName>();

        protected override void WriteNode()
        {
            Node = BERNode.CreateSequence();
            Node.Nodes.AddRange(Names.Select(n => n.ToNode()));
        }

        protected override void ReadNode()
        {
            // Clearing and refilling keeps the readonly Names instance, so references held by
            // callers see the parsed names.
            Names.Clear();
            Names.AddRange(Node.Nodes.Select(n => new GeneralName(n)));
        }

    }
}
