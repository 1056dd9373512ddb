/*
 * Resolves a database handle for the given execution context.
 */
using Common;


namespace QUASADEX.Interfaces
{
    [ObjectFactory]
    public interface IDatabaseBinding
    {
        #region Members

        IDatabaseHandle GetDatabase(IExecutionContext ec) ;

        #endregion
    }
}
