using Common;

namespace DORLERIA.Streams
{
    /// <summary>
    /// Converts a stream locator to and from the source string that stream content carries
    /// (IStreamContent.Source): "~" followed by the Base32 form of the serialized locator.
    /// </summary>
    public static class LocatorFormatter
    {
        public static string ToSourceString(IStreamLocator locator)
        {
            return "~" + Base32Encoding.GetString(new LocatorSerializer().SerializeToArray(locator));
        }

        /// <summary>
        /// Returns null for a source that holds no locator; repository resolves the URIs left out
        /// of it.
        /// </summary>
        public static IStreamLocator FromSourceString(string source, IRepositoryLocator repository = null)
        {
            if (source == null || !source.StartsWith("~"))
                return null;

            return new LocatorSerializer().WithDefaultRepository(repository).Deserialize(Base32Encoding.GetBytes(source.Substring(1)));
        }
    }
}
