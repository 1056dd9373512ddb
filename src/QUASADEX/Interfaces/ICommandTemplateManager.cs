/*
 * Extends the template factory with a Load step that takes an untyped source object.
 */
using Common;


namespace QUASADEX.Interfaces
{
    [ObjectFactory]
    public interface ICommandTemplateManager : ICommandTemplateFactory
    {
        #region Members

        void Load(object source);

        #endregion
    }
}
