/*
 * Declares a constraint that carries a service ID and a URI as two BER-serialized fields, and puts
 * the URI into its text form.
 */
using System.Xml.Serialization;
using Serialization;
using Security.Identifiers;
using Security;
using Security.Serialization;

namespace Security.ECIC.Elements
{
	[BERProtocolSerialization((SecuritySerializationIdentifier)48)]
	public class ServiceEndPointConstraint: Constraint
    {
        [BERSerialization(2)]
        public string ServiceID;

        [BERSerialization(3)]
        public string URI;

        public override string ToString()
        {
            // Only the URI is added to the base text, never the ServiceID; a null URI gives empty
            // parentheses, because concatenating null yields an empty string.
            return base.ToString()+"("+this.URI+")" ;
        }
    }
}
