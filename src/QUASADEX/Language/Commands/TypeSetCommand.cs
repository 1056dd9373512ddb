namespace QUASADEX.Language.Commands
{

    /// <summary>
    /// This class is the base for the Sub and Function commands.
    /// </summary>
    public abstract class TypeSetCommand : LanguageCommand
    {
    }
}
