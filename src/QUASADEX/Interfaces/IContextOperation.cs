using QUASADEX;
using QUASADEX.Commands;


namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Links a command request to the operation and command built from it.
    /// </summary>
    public interface IContextOperation
    {
        #region Members

        /// <summary>
        /// This produces the service command
        /// viz whatever is specified against the
        /// <seealso cref="CommandRequest"/>
        /// operation argument
        /// </summary>
        object Operation { get; }

        CommandRequest Request { get; }


        /// <summary>
        /// The command built by SetCommand.
        /// </summary>
        object Command { get; }



        /// <summary>
        /// Sets the context command translation of the request
        /// </summary>
        /// <param name="request">The actual request. If null then
        /// the Operation element prototype shall be reset otherwise it
        /// assumed to have already been done</param>
        /// <returns>The argument request or built for or already assigned to this object</returns>
        object SetCommand(object request);
        #endregion
    }
}
