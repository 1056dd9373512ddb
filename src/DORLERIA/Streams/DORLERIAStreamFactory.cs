using System;
using System.IO;
using System.Threading.Tasks;
using DORLERIA.Changes;
using DORLERIA.FileSystems;

namespace DORLERIA.Streams
{
    /// <summary>
    /// Opens the content of a file change: dynamic content from its source, stored content through
    /// its locator, from the repositories the binding source names.
    /// </summary>
    public static class DORLERIAStreamFactory
    {
        public static Stream OpenFile(IStreamContent content, IRepositoryBindingSource bindingsource = null)
        {
            if (content is null) throw new ArgumentNullException(nameof(content));
            return content.IsDynamic ? content.GetContent() : new DORLERIAStream(content.GetStreamLocator(), true, bindingsource);
        }

        public static Stream OpenFile(Change change, IRepositoryBindingSource bindingsource = null)
            => OpenFile(change?.Content as IStreamContent ?? throw new ArgumentException("E4833-18: change [" + change?.Name + "] has no stream content."), bindingsource);

        public static async Task<byte[]> ReadFileBytesAsync(Change change, IRepositoryBindingSource bindingsource = null)
        {
            using (var source = OpenFile(change, bindingsource))
            using (var buffer = new MemoryStream())
            {
                await source.CopyToAsync(buffer);
                return buffer.ToArray();
            }
        }
    }
}
