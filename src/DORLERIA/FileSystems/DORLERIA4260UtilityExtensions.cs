/*
 * Turns dynamic change-set content into content stored in the repository.
 * PersistChangeSetToLocalCache clones the change-set and collects every change whose content is
 * dynamic. It then awaits WriteDynamicContent for each change in turn and swaps the returned
 * content into that change. WriteDynamicContent pins its source while copying it into a new
 * DORLERIAStream, writes that stream through the repository manager's writer, and wraps the
 * returned locator in DORLERIA4260Content. GetStreamLocator goes the other way and rebuilds a
 * locator from a source string that starts with "~".
 */
using DORLERIA.Changes;
using DORLERIA.Content;
using DORLERIA.Extensions;
using DORLERIA.Repositories;
using DORLERIA.Streams;
using Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using DORLERIA.Streams.Data;
using DORLERIA.Streams.IO;

namespace DORLERIA.FileSystems
{
    internal static class DORLERIA4260UtilityExtensions
    {
        public static IStreamLocator GetStreamLocator(this IStreamContent content)
        {
            IStreamLocator locator = null;

            var s = content.Source;
            // A null source, or one without the "~" prefix, yields null, so callers must expect a
            // missing locator.
            if (s != null)
            {
                if (s.StartsWith("~"))
                {
                    // The text after "~" is Base32-decoded, and the resulting bytes are
                    // deserialized into the locator.
                    var bytes = Base32Encoding.GetBytes(s.Substring(1));
                    locator = new LocatorSerializer().Deserialize(bytes);
                }
            }
            return locator;
        }
        public static async Task<ChangeSet> PersistChangeSetToLocalCache(this ChangeSet cset)
        {
            var changes = new List<ContentTransfer>();
            // The clone is the object that is filtered, updated and returned.
            cset = cset.Clone();
            
            // during the filter, clone the change-set and replace all .source references 
            // to dynamic content with static content (so, dorleria.file:// now becomes local://, 
            // and the content is loaded in chunks from .source to repository).
            cset.Filter(f => {
                if (f.Change.Content is IStreamContent sc && sc.IsDynamic 
                    && sc is IDynamicStreamContent ds)
                {
                    // Transfers are only collected here because the filter callback is
                    // synchronous; the awaited writes happen after it finishes.
                    changes.Add(new ContentTransfer(f.Change, ds));
                }
                return true;
            });
            foreach (var transfer in changes)
            {
                // Writes run one after another, and each change receives its new static content
                // before the next write starts.
                IStreamContent ssc = await WriteDynamicContent(transfer.DS);
                transfer.Change.WithContent(ssc);
            }
            return cset;
        }
        public static async Task<IStreamContent> WriteDynamicContent(this IDynamicStreamContent argument, IDynamicContentSource fs = null)
        {
            // A fresh object serves as the requestor so that Pin and UnPin are paired on the same
            // identity, and the finally block releases the pin even if the copy or write fails.
            var pinner = new object();
            try
            {
                ((IStreamContent)argument).Pin(pinner);

                using (Stream from = ((IStreamContent)argument).GetContent())
                using (DORLERIAStream to = new DORLERIAStream())
                {
                    // The copy must finish before WriteAsync reads the stream's Locator.
                    await from.CopyToAsync(to);
                    var locator = await RepositoryManager.Instance.GetWriter().WriteAsync(to.Locator);
                    // When fs is left at its null default, the new content reads back through a
                    // DORLERIAStream over the written locator.
                    IStreamContent result = new DORLERIA4260Content(fs, locator);
                    return result;
                }
            }
            finally
            {
                ((IStreamContent)argument).UnPin(pinner);
            }
        }

        private class ContentTransfer
        {
            public Change Change { get; }
            public IDynamicStreamContent DS { get; }
            public ContentTransfer(Change change, IDynamicStreamContent ds)
            {
                Change = change;
                DS = ds;
            }
        }
    }
}
