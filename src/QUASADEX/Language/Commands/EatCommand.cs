namespace QUASADEX.Language.Commands
{
    using QUASADEX.Commands;
    using QUASADEX.Interfaces;

    using Common;


    /// <summary>
    /// This command discards any results received from the input command.
    /// </summary>
    [SyntaxSpecification(@"
        ICommandWithResult . Command = $ .
    ")]
    public class EatCommand : LanguageCommand
    {
        /// <summary>
        /// Holds a command that has a result; EatCommand exists to discard that result.
        /// </summary>
        public object Command;
    }
}
