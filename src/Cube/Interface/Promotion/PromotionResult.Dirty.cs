/*
 * Wraps one promote reply: the address that answered and the service descriptors it returned.
 */
using Cube.Interface.Messages;
using Cube.Interface.Network;

namespace Cube.Interface.Promotion
{
    /// <summary>
    /// An object returned by IPromotion operations.
    /// </summary>
    public class PromotionResult
    {
        #region Constructors

        /// <summary>
        /// The response's Services array is stored as the same reference, not copied, so changes to
        /// either are seen by both.
        /// </summary>
        public PromotionResult(PromoteResponse response)
        {
            LNA = response.Sender;
            Descriptors = response.Services;
        }

        #endregion

        #region Attributes

        public Address LNA { get; }

        public PromotionServiceDescriptor[] Descriptors;

        #endregion
    }

    public class PromotionResultCollection
    {
        public PromotionResult[] Items;
    }
}
