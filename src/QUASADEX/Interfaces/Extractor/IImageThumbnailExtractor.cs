/*
 * Declares producing a thumbnail stream from an input stream and an object-typed content type.
 */
using System.IO;

using Common.Collections;
using QUASADEX.Commands.Deployment;

using DORLERIA;

namespace QUASADEX.Interfaces.Extractor
{
    public interface IImageThumbnailExtractor
    {
        Stream GetThumbnail(Stream stream, object contenttype);
    }
}
