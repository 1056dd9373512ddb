using Security;



namespace QUASADEX.Interfaces
{
    public interface IExecutionTargetClient
    {
        #region Members

        /// <summary>
        /// Usually exposed by Execution targets that have an object
        /// that exposes ISecurityPrincipal
        /// </summary>
        ISecurityPrincipal ClientIdentity { get; }

        /// <summary>
        /// Synchronizes the client state.
        /// </summary>
        void SynchronizeClient();

        #endregion
    }
}
