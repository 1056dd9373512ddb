/*
 * Package and project-file content types; the package types carry no attributes, while the
 * project-file types share an abstract base and are keyed by extension alone.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Platform
{
    /// <summary>
    /// As described http://www.debian.org/doc/debian-policy/ch-controlfields.html
    /// </summary>
    public class DebianPackageContentType:ContentType {}

    public class NuGetPackageContentType:ContentType {}

    public abstract class VisualStudioContentType:ContentType { }

    [FileExtension(".csproj")]
    public class VisualStudioProjectFileContentType:VisualStudioContentType { }

    [FileExtension(".vcxproj")]
    public class VisualStudioCppProjectFileContentType:VisualStudioContentType { }

}
