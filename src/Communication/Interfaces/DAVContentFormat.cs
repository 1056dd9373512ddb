/*
 * Marker types passed as the format argument of GetContent to choose a rendering; only the
 * PROPFIND format carries data, in its untyped Arguments field.
 */
namespace Communication.Interfaces
{
    public abstract class DAVContentFormat
    {
    }

    public sealed class DAVDefaultFormat : DAVContentFormat
    {}

    public sealed class DAVDownloadFormat : DAVContentFormat
    {}

    public sealed class DAVDirectoryListingFormat : DAVContentFormat
    {}

    public sealed class DAVMetadataFormat : DAVContentFormat
    {}

    public class DAVPropFindFormat : DAVContentFormat
    {
        public object Arguments;
    }

    public class DAVLockDiscoveryFormat : DAVContentFormat
    {}
}
