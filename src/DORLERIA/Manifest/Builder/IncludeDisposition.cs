/*
 * The values are powers of two; zero means no disposition.
 */
namespace DORLERIA.Manifest.Builder
{
    public enum IncludeDisposition
    {
        Unspecified = 0,
        Inline = 1,
        Attachment = 2,
        MainContent = 4
    }
}
