namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts conversations from and to the forms the commands use.
    /// </summary>
    public interface IConversationConverter
    {
    }
}
