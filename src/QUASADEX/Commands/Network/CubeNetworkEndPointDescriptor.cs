using QUASADEX.Attributes;
using Common;
using System;

namespace QUASADEX.Commands.Network
{
    /// <summary>
    /// Tags 16 to 30 identify fields in serialized form. Reusing or renumbering a tag would break
    /// data written earlier.
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.SerializeCubeNetworkEndPointDescriptor)]
    public class CubeNetworkEndPointDescriptor : NetworkEndPointDescriptor
    {
        [SerializationSyntax(16L)]
        public string Address;

        [SerializationSyntax(17L)]
        public int Port;

        [SerializationSyntax(18L)]
        public string Contingent;

        [SerializationSyntax(19L)]
        public string DeviceName; // We keep name since this field is in the certificate (a device ID parameter), and we can look it up in the device store if we want specific values.

        [SerializationSyntax(20L)]
        public byte[] LogicalAddress;

        /// <summary>
        /// Levels rise in strictness: 1 is none, 2 is encryption on both ends, 3 adds required
        /// authentication.
        /// </summary>
        [SerializationSyntax(21L)]
        public int ServiceLevel;  // 1 is minimal (no encryption/server capable only), 2 = server and client encryption, 3 = authentication required.

        [SerializationSyntax(22L)]
        public byte[] CertificateData; 
                                                         
        [SerializationSyntax(23L)]
        public string Security;

        [SerializationSyntax(24L)]
        public string ServiceIdentifier;

        [SerializationSyntax(25L)]
        public byte[] TargetIdentifier;

        [SerializationSyntax(26L)]
        public bool SupportTCP;

        [SerializationSyntax(27L)]
        public DateTime IssuedTime;

        [SerializationSyntax(28L)]
        public bool IsPersistent;

        [SerializationSyntax(29L)]
        public string LocalAddress;

        [SerializationSyntax(30L)]
        public bool SupportUDP;

        #region - - - - - - - - - - - Constructors - - - - - - - - - - - - 

        public CubeNetworkEndPointDescriptor()
        {
        }

			#endregion

		#region - - - - - - - - - - - - Add - - - - - - - - - - - - 

		/// <summary>
		/// MemberwiseClone is shallow, so both copies share the LogicalAddress, CertificateData and
		/// TargetIdentifier arrays. Changing bytes in one changes the other.
		/// </summary>
		public CubeNetworkEndPointDescriptor Clone()
		{
			return (CubeNetworkEndPointDescriptor)MemberwiseClone();
		}
		#endregion
	}
}
