/*
 * Describes how to reach a target: its identifier, network endpoints, publication keywords,
 * adapter identifiers, surrogate, service identifier, service types and catalog anchor, in slots 1
 * to 8. AT and KEYWORD clauses may repeat, and each appends to its list through a private Add
 * method. ToString builds a short label from the parts that are set.
 */
using QUASADEX.StereoTypes;
using Common;
using System.Collections.Generic;
using System.Linq;
using QUASADEX;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Session
{
    [SyntaxSpecification(@"
        {
            AT NetworkEndPointDescriptor . AddLocation($) . 
        |
            KEYWORD LabelSyntax . AddPublicationKeyword($) .
        }
    ")]
    [SerializationSyntax(SyntaxIdentifier.TargetLocatorTag)]
    public sealed class TargetLocator
    {
        [SerializationSyntax(1)]
        public BinaryIdentifier TargetIdentifier;

        /// <summary>
        /// Locations, PublicationKeywords and AdapterLNAs start as empty lists, but ServiceTypes
        /// starts null.
        /// </summary>
        [SerializationSyntax(2)]
        public List<NetworkEndPointDescriptor> Locations = new List<NetworkEndPointDescriptor>();

        [SerializationSyntax(3)]
        public List<object> PublicationKeywords = new List<object>();

        [SerializationSyntax(4)]
        public List<BinaryIdentifier> AdapterLNAs = new List<BinaryIdentifier>();

        [SerializationSyntax(5)]
        public BinaryIdentifier Surrogate;

        [SerializationSyntax(6)]
        public string ServiceIdentifier;

        [SerializationSyntax(7)]
        public List<object> ServiceTypes;

        [SerializationSyntax(8)]
        public BinaryIdentifier CatalogAnchor;

        /// <summary>
        /// Leaves TargetIdentifier null. The other constructor sets it.
        /// </summary>
        public TargetLocator()
        {
        }

        public TargetLocator(BinaryIdentifier id)
        {
            this.TargetIdentifier = id;
        }

        public override string ToString()
        {
            // Null parts are dropped before joining. If the identifier's data renders as X, the
            // keywords are a and b, and ServiceIdentifier is null, the result is "TargetLocator(X,
            // a, b)". A null TargetIdentifier is checked first, so Data is read only on an
            // existing identifier.
            return this.GetType().Name + "(" +
                new object[]
                {
                    this.TargetIdentifier == null ? null : this.TargetIdentifier.Data?.To7String(),
                    this.PublicationKeywords?.ToSeparatorList(", "),
                    this.ServiceIdentifier
                }.Where(e => e != null).ToSeparatorList(", ") + ")";
        }

        /// <summary>
        /// Called only by the AT clause of the grammar, appending in source order.
        /// </summary>
        private void AddLocation(NetworkEndPointDescriptor ep)
        {
            this.Locations.Add(ep);
        }

        /// <summary>
        /// Called by the KEYWORD clause. Duplicate keywords are kept.
        /// </summary>
        private void AddPublicationKeyword(object argument)
        {
            this.PublicationKeywords.Add(argument);
        }
    }
}
