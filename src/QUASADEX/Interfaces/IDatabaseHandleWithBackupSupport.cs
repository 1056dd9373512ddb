using QUASADEX.Interfaces;

namespace QUASADEX.Interfaces
{
    /// <summary>
    ///
    /// Implmented by <see cref=""/> database connections that are befinig offered a model specific backup agent
    ///
    /// <see cref="IDatabaseBackupAgent"/>
    /// </summary>
    public interface IDatabaseHandleWithBackupSupport:IDatabaseHandle
    {
        #region Members

        /// <summary>
        /// The catalog name is optional and defaults to null.
        /// </summary>
        IDatabaseBackupAgent GetBackupAgent(string catalogname = null);

        #endregion
    }
}
