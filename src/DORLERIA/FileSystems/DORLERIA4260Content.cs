/*
 * Presents an already-stored stream locator as static content. Digest, size, source and repository
 * are all read from the locator, and CalculateDigest returns the stored key instead of hashing any
 * data. GetContent reads through the dynamic content source when one was supplied, and otherwise
 * opens a DORLERIAStream over the locator. Pin, UnPin, Close and Dispose keep no state, so
 * instances can be created freely, as WriteDynamicContent does after each repository write.
 */
using System;
using System.Diagnostics;
using System.IO;
using Common;
using Common.Logging;
using DORLERIA.Streams;
using DORLERIA.Content;
using DORLERIA.Streams.Data;

namespace DORLERIA.FileSystems
{
    [DebuggerDisplay("DORLERIA-4260 {System.IO.Path.GetFileName(FileInfo.Name)}")]
    public class DORLERIA4260Content : IStreamContent, IDynamicStreamContent, IDisposable
    {
        public byte[] OriginalDigest => Locator.ContentKey;
        public long? FileSize => Locator.ContentLength;
        public string Source => Streams.LocatorFormatter.ToSourceString(Locator);
        public bool IsAggregated => false;

        public IStreamLocator Locator { get; }
        protected IDynamicContentSource FS { get; }
        public IDynamicContentSource ContentSource => FS;

        /// <summary>
        /// Because this is false, PersistChangeSetToLocalCache leaves this content in place instead
        /// of copying it to the repository again.
        /// </summary>
        public bool IsDynamic => false;
        public object SelectedRepository => Locator.Repository;

        public DORLERIA4260Content(IDynamicContentSource fs, IStreamLocator locator)
        {
            this.FS = fs;
            // The locator is mandatory because every property reads from it; fs may be null, and
            // GetContent handles that case.
            this.Locator = locator ?? throw new ArgumentNullException(nameof(locator));
        }
        public override string ToString() => GetType().Name;
        protected void Trace(bool condition, string message, params object[] data)
        {
            // A message is logged only when condition is true.
            if (condition)
                (Log.CreateDebug()).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        public byte[] CalculateDigest() => OriginalDigest;
        public bool Pin(object requestor)
        {
            this.Trace(false, "M4260-24: PIN");
            return true;
        }
        public void SetSelectedRepository(object argument)
        {
        }
        public bool UnPin(object requestor)
        {
            this.Trace(false, "M4260-24: UNPIN");
            return true;
        }
        public Stream GetContent()
        {
            Stream result;
            // With no content source, data is read straight from the repository that the locator
            // points to.
            if (FS != null)
            {
                result = FS.OpenContent(this);
            }
            else
            {
                result = new DORLERIA.Streams.DORLERIAStream(this.Locator);
            }
            return result;
        }
        public void Close() { }
        public void Dispose() { }
    }
}
