/*
 * Reads and writes the CRL distribution points extension as a SEQUENCE of DistributionPoint
 * entries through the EncodedExtension hooks.
 */
using Security.X500;
using Common;
using Serialization.BER;
using System.Collections.Generic;
using System.Linq;

namespace Security.X509.Extensions
{
    /// <summary>
    /// identifies  how  CRL  information  is  obtained.
    /// </summary>
    public class CRLDistributionPointsExtension : EncodedExtension
    {
        public override ObjectIdentifier ID
        {
            get { return ObjectIdentifiers.CRLDistributionPointsExtension; }
        }
        public IList<DistributionPoint> Points { get { return _points; } }
        List<DistributionPoint> _points = new List<DistributionPoint> { };
        protected override void ReadNode()
        {
            Node.ValidateTag(UniversalTags.SEQUENCE);
            // The list is replaced rather than refilled, so a collection obtained from Points
            // before RawData was set does not see the parsed points.
            _points = new List<DistributionPoint>(Node.Nodes.Select(n => new DistributionPoint(n)));
            
        }
        protected override void WriteNode()
        {
            Node = BERNode.CreateSequence(_points.Select(p => p.ToNode()).ToArray());
        }
       
    }
}
