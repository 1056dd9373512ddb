namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts chains from and to the forms the commands use.
    /// </summary>
    public interface IChainConverter
    {
        IChainHandle ConvertToChainHandle(IExecutionContext ec, object argument);
    }
}
