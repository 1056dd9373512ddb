/*
 * Base for transformations that read a source stream and write the result to a destination stream.
 * It also offers a shared warning helper that tags each message with the instance.
 */
using System.IO;
using System.Threading.Tasks;

using Common;

namespace DORLERIA.Publications.Transformations.Abstract
{
    public abstract class ContentTransformation : IContentTransformation
    {
        public abstract Task Transform(ITransformationContext context, Stream source, Stream destination);

        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
                Log.CreateWarning()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
        }
    }
}
