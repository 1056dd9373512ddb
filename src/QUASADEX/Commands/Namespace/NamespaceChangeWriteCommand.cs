namespace QUASADEX.Commands.Namespace
{
    /// <summary>
    /// Writes ChangeSet into Destination and gives the change set written.
    /// </summary>
    public class NamespaceChangeWriteCommand : NamespaceCommand, ICommandWithResult
    {
        public object Destination;

        public object ChangeSet;

        /// <summary>
        /// The paths of ChangeSet are relative to Destination.
        /// </summary>
        public bool Relative;

        public DORLERIA.Interfaces.ITransferContext TransferContext;
    }
}
