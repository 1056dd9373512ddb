/*
 * Describes one service as offered at a logical address, with physical addresses, names, expiry
 * and metric. Clone gives a shallow copy, and ToString gives a short form for traces.
 */
using Cube.Interface.Network;
using System;

namespace Cube.Interface.Promotion
{
    /// <summary>
    /// Logical address servicing a substance.
    /// </summary>
    public class PromotionServiceDescriptor
    {
        #region Methods

        /// <summary>
        /// MemberwiseClone copies fields only, so the clone shares the PhysicalAddresses array and
        /// the Address object with the original.
        /// </summary>
        public PromotionServiceDescriptor Clone() => (PromotionServiceDescriptor)MemberwiseClone();

        #endregion

        #region Object methods

        public override string ToString()
        {
            // A null LogicalAddress prints as an empty first part.
            return GetType().Name + "(" + LogicalAddress?.To7String() + ", " + ServiceIdentifier + ")";
        }

        #endregion

        #region Attributes

        public string ServiceIdentifier;
        public Address LogicalAddress;
        public object[] PhysicalAddresses;
        public string HostName;
        public string DisplayName;
        public Int64 Expires;
        public int Metric;

        #endregion
    }
}
