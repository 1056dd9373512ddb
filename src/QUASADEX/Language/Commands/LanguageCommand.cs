namespace QUASADEX.Language.Commands
{
    using Attributes;

    using QUASADEX.Commands;
    using QUASADEX.Extensions;
    using QUASADEX.Interfaces;


    /// <summary>
    /// This is the base class for language commands.
    /// </summary>
    [HelpGroup("General")]
    public abstract class LanguageCommand : ICommandBase
    {
    }
}
