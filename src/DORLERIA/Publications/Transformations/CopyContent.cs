/*
 * Passes content through unchanged, copying the source stream to the destination and ignoring the
 * context.
 */
using System.IO;
using System.Threading.Tasks;

using DORLERIA.Publications.Transformations.Abstract;

namespace DORLERIA.Publications.Transformations
{
    public class CopyContent : ContentTransformation
    {
        public override Task Transform(ITransformationContext context, Stream source, Stream destination)
        {
            return source.CopyToAsync(destination);
        }
    }
}
