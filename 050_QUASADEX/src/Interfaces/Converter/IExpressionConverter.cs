namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts expressions from and to the forms the commands use.
    /// </summary>
    public interface IExpressionConverter
    {
    }
}
