using Security.X500;
using Common;
using Serialization.BER;
using System.Collections.Generic;
using System.Linq;

namespace Security.X509.Extensions
{
    /// <summary>
    /// Implements X.509 v3 extension type bound to carry information about
    /// distribution point information.
    /// </summary>
    /// <remarks>
    /// See https://tools.ietf.org/html/rfc3280#section-4.2.1.14
    /// </remarks>
    public class CRLDistributionPointsExtension : EncodedExtension
    {
        private List<DistributionPoint> _points = new List<DistributionPoint>();

        #region Construction

        /// <summary>
        /// Construct an uninitialized extension type instance.
        /// </summary>
        public CRLDistributionPointsExtension()
        {
        }

        /// <summary>
        /// Gets the object identifier of the extension.
        /// </summary>
        public override ObjectIdentifier ID => ObjectIdentifiers.CRLDistributionPointsExtension;

        /// <summary>
        /// Gets the distribution points of the instance.
        /// </summary>
        public IList<DistributionPoint> Points => _points;

        #endregion
        #region Formatter access

        protected override void ReadNode()
        {
            Node.ValidateTag(UniversalTags.SEQUENCE);
            // Reading replaces the points list, so the Points reference taken before RawData was
            // set no longer reflects the extension.
            _points = new List<DistributionPoint>(Node.Nodes.Select(n => new DistributionPoint(n)));
        }
        protected override void WriteNode()
        {
            Node = BERNode.CreateSequence(_points.Select(p => p.ToNode()).ToArray());
        }

        #endregion
    }
}
