namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the parser commands of an execution target.
    /// </summary>
    public interface IParserController
    {
    }
}
