namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts objects to HTML from and to the forms the commands use.
    /// </summary>
    public interface IHtmlConverter
    {
        string ProduceHtmlString(IExecutionTarget target, object argument);
    }
}
