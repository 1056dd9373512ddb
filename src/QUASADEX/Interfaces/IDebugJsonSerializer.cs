/*
 * Serializes any object to a JSON string for debugging output.
 */
using Common;

using QUASADEX.Interfaces;



namespace QUASADEX.Interfaces
{
    [ObjectFactory]
    public interface IDebugJsonSerializer
    {
        #region Members

        string Serialize(object o);

        #endregion
    }
}
