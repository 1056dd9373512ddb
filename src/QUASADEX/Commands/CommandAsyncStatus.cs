/*
 * Command message that carries an operation identifier and a cancel-requested flag, serialized as
 * fields 16 and 17.
 */
namespace QUASADEX.Commands {
    using QUASADEX.Attributes;

    [SerializationSyntax(SyntaxIdentifier.CommandAsyncStatus)]
    public sealed class CommandAsyncStatus: CommandMessage {
        [SerializationSyntax(16)]
        public BinaryIdentifier OPID;

        [SerializationSyntax(17)]
        public bool CancelRequested;

        public CommandAsyncStatus() { }
        public CommandAsyncStatus(BinaryIdentifier id) {
            OPID = id;
        }
    }
}
