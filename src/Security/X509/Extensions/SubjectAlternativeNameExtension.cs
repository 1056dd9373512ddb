using Security.X500;
using Common;
using Serialization.BER;
using System.Collections.Generic;
using System.Linq;
namespace Security.X509.Extensions
{
    /// <summary>
    /// Write-only: no ReadNode, so parsing leaves Names empty.
    /// </summary>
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

    }
}
