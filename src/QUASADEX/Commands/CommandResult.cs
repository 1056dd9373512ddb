namespace QUASADEX.Commands {
    using System.Collections.Generic;
    using QUASADEX.Attributes;

    /// <summary>
    /// Carries the result items of a command back to the session that sent it; HasErrors tells
    /// that the items hold error infos or exceptions.
    /// </summary>
    public class CommandResult : CommandMessage {
        [SerializationSyntax(16)]
        public List<object> Items = new List<object>();

        [SerializationSyntax(17)]
        public bool HasErrors;

        [SerializationSyntax(18)]
        public bool IsTerminated;

        [SerializationSyntax(19)]
        public object Certificate;

        [SerializationSyntax(20)]
        public CommandStatusCode Status;
    }
}
