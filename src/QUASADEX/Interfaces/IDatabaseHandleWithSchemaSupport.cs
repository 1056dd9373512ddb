using System;


using QUASADEX.Interfaces;

namespace QUASADEX.Interfaces
{
    /// <summary>
    ///
    /// Implmented by <see cref=""/> database connections that are befinig offered a model specific schema
    ///
    /// </summary>
    public interface IDatabaseHandleWithSchemaSupport:IDatabaseHandle
    {
        #region Members

        bool IsSchemaInstalled(Type schematype);

        /// <summary>
        /// Marks the schema as installed so IsSchemaInstalled reports it.
        /// </summary>
        void SetSchemaInstalled(Type schematype);

        #endregion
    }
}
