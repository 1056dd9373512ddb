/*
 * Supplies the command base interface and the family of command-with-result interfaces as one
 * ITypeSet. BasicCommandTypeSet nests an instance of it, so these interfaces reach that composite
 * through this set.
 */
namespace QUASADEX.Configuration.CommandTypeSets
{

    /// <summary>Provides the types of the command interfaces type set.</summary>
    public class CommandInterfacesTypeSet : Common.ITypeSet
    {
        /// <summary>
        /// Although named _type, this field holds the whole list. ICommandBase and
        /// ICommandWithResult come from QUASADEX.Commands and the remaining entries from
        /// QUASADEX.Interfaces, and GetTypes returns them in this order.
        /// </summary>
        private static readonly System.Type[] _type = new System.Type[]
        {
            typeof(QUASADEX.Commands.ICommandBase),
            typeof(QUASADEX.Commands.ICommandWithResult),
            typeof(QUASADEX.Interfaces.ICommandWithAnchorResult),
            typeof(QUASADEX.Interfaces.ICommandWithCertificateResult),
            typeof(QUASADEX.Interfaces.ICommandWithCommandResult),
            typeof(QUASADEX.Interfaces.ICommandWithContentResult),
            typeof(QUASADEX.Interfaces.ICommandWithPackageResult),
            typeof(QUASADEX.Interfaces.ICommandWithPublicationResult),
            typeof(QUASADEX.Interfaces.ICommandWithIdentityResult),
            typeof(QUASADEX.Interfaces.ICommandWithTargetResult),
            typeof(QUASADEX.Interfaces.ICommandWithStorageResult),
            typeof(QUASADEX.Interfaces.ICommandWithNamespaceResult),
            typeof(QUASADEX.Interfaces.ICommandWithStreamResult),
            typeof(QUASADEX.Interfaces.ICommandWithDatabaseResult),
            typeof(QUASADEX.Interfaces.ICommandWithKeyStoreResult),
            typeof(QUASADEX.Interfaces.ICommandWithSessionManagerResult),
            typeof(QUASADEX.Interfaces.ICommandWithTrustCollectionResult),
            typeof(QUASADEX.Interfaces.ICommandWithLogHandleResult),
            typeof(QUASADEX.Interfaces.ICommandWithCredentialResult),
            typeof(QUASADEX.Interfaces.ICommandWithAccountResult),
            typeof(QUASADEX.Interfaces.ICommandWithTransferResult),
            typeof(QUASADEX.Interfaces.ICommandWithMailBoxResult),
            typeof(QUASADEX.Interfaces.ICommandWithVolumeResult),
            typeof(QUASADEX.Interfaces.ICommandWithPublicationItems)
        };

        public System.Collections.Generic.IEnumerable<System.Type> GetTypes()
        {
            // Returns the shared static array directly, unlike the iterator-based sets in this
            // namespace, so the caller receives the array instance itself in declaration order.
            return _type;
        }
    }
}
