/*
 * Plain result of a promotion run: a success flag and a count of services being promoted.
 */
namespace Cube.Interface.Promotion
{
    public class CubeNetworkPromotionStatus
    {
        #region Methods

        /// <summary>
        /// For example, prints "CubeNetworkPromotionStatus(OK)" when Succeeded is true.
        /// </summary>
        public override string ToString() => GetType().Name + "(" + (Succeeded ? "OK" : "error") + ")";

        #endregion

        #region Attributes

        public int NumberOfServicesPromoting;
        public bool Succeeded;

        #endregion
    }
}
