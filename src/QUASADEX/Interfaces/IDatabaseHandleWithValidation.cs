using QUASADEX.Interfaces;

namespace QUASADEX.Interfaces
{
    /// <summary>
    ///
    /// Met by database connections that can validate the
    /// status of the connection where validation means
    /// that a handshakes occurrs on the other end
    ///
    /// For example SQL connection classes can be validated
    /// on the server is running and the server is able
    /// to authenticate the session.
    ///
    /// </summary>
    public interface IDatabaseHandleWithValidation: IDatabaseHandle
    {
        #region Members

        void ValidateConnection();

        #endregion
    }
}
