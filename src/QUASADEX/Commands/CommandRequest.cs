namespace QUASADEX.Commands {
    using QUASADEX.Attributes;

    /// <summary>
    /// Carries a command to the session that runs it.
    /// </summary>
    public class CommandRequest : CommandMessage {
        [SerializationSyntax(16)]
        public object Command;

        [SerializationSyntax(17)]
        public object Capabilities;
    }
}
