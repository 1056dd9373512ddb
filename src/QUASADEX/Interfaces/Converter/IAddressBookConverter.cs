namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts address books from and to the forms the commands use.
    /// </summary>
    public interface IAddressBookConverter
    {
    }
}
