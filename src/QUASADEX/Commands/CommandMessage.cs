namespace QUASADEX.Commands {
    using QUASADEX.Attributes;

    /// <summary>
    /// Base of the messages that sessions send each other. Senders lists the sessions the
    /// message passed through, the latest first; Recipients lists the sessions it still goes
    /// to, the next first.
    /// </summary>
    public abstract class CommandMessage {
        [SerializationSyntax(1)]
        public SessionIdentifier[] Senders;

        [SerializationSyntax(2)]
        public SessionIdentifier[] Recipients;

        [SerializationSyntax(3)]
        public BinaryIdentifier CallIdentifier;

        [SerializationSyntax(4)]
        public BinaryIdentifier MessageIdentifier;

        [SerializationSyntax(5)]
        public string ServiceIdentifier;
    }
}
