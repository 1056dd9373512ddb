/*
 * Plain holder of one promotion endpoint's URI, which ToString prints.
 */
namespace Cube.Interface.Promotion
{
    public class PromotionEndPoint
    {
        #region Methods

        public override string ToString() => GetType().Name + "(" + URI + ")";

        #endregion

        #region Attributes

        public string URI;

        #endregion
    }
}
