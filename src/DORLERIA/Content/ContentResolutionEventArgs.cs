/*
 * Carries the content to resolve, fixed at construction, with a stream S and a repository that
 * handlers may set.
 */
using System.IO;

namespace DORLERIA.Content
{
    public class ContentResolutionEventArgs
    {
        public IStreamContent Source { get; private set; }
        public Stream S { get; set; }
        public object Repository { get; set; }
        public ContentResolutionEventArgs(IStreamContent content) { Source = content; }
    }
}
