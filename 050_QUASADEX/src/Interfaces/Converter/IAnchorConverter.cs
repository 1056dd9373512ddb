namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts anchors from and to the forms the commands use.
    /// </summary>
    public interface IAnchorConverter
    {
    }
}
