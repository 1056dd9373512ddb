using Common;
using QUASADEX.Attributes;
using QUASADEX;
using QUASADEX.Interfaces;
using QUASADEX.Commands;
using QUASADEX.ContentTypes;

namespace QUASADEX.ContentTypes
{
    /// <summary>
    /// Represents a compressed content type.
    /// </summary>
    public abstract class CompressedContentType : ContentType
    {
    }
}
