namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts dynamic URIs from and to the forms the commands use.
    /// </summary>
    public interface IDynamicUriConverter
    {
        /// <summary>
        /// Splits a publication locator segment into its catalog URI and publication identifier;
        /// format is the digit base of the encoding (32 or 64).
        /// </summary>
        void DecodePublicationLocator(string locator, out string cataloguri, out string publicationid, int format = 32);

        string BuildDynamicURIForPublication(string cataloguri, string publicationid);
    }
}
