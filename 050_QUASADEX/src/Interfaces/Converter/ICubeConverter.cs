namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts cube network objects from and to the forms the commands use.
    /// </summary>
    public interface ICubeConverter
    {
    }
}
