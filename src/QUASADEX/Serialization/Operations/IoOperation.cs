/*
 * Base for a single read or write over one stream obtained from a StreamAccessor. UseStream must
 * be called before Position, CanSeek or Flush, since they read S directly. Dispose releases the
 * stream only if the accessor asked for that, and clears S. The key stream K is public, and
 * subclasses use it for encryption.
 */
using QUASADEX.Serialization.Accessors;
using System.IO;
using Common;

using Security.Interfaces.Protection;

namespace QUASADEX.Serialization.Operations
{
    public abstract class IoOperation : System.IDisposable
    {
        public bool DisposeOnClose { get; private set; }
        protected System.IO.Stream S { get; private set; }

        protected IoOperation()
        {
            S = null;
        }

        public void UseStream(StreamAccessor accessor, System.Nullable<long> position = null)
        {
            if (accessor == null) throw new System.ArgumentNullException("accessor");

            // A second UseStream call on the same operation throws.
            if (this.S != null) throw new System.InvalidOperationException();

            try
            {
                this.S = accessor.GetStream();
            }
            catch (System.Exception ex)
            {
                Common.Log.CreateWarning().
                    WithHeader(
                        "E2875-01: file operation [{0}] calling [GetStream] accessor [{1}] failed [{2}]:",
                        this, accessor, ex.GetType().Name).
                    WithData(
                        ex.ToSummaryString()).
                    Submit();
                throw;
            }

            // Positioning is checked against IsPositionAllowed before the stream is moved; by
            // default that is the stream's own CanSeek.
            if (position.HasValue && !IsPositionAllowed) throw new System.ArgumentException("position not allowed on stream [" + S + "].");

            this.DisposeOnClose = accessor.DisposeOnClose;

            if (S.CanSeek)
            {
                if (position.HasValue)
                {
                    S.Position = position.Value;
                }
            }
            else
            {
                if (position.HasValue)
                {
                    throw new System.InvalidOperationException("[IoOperation] position specified but stream not seekable.");
                }
            }

            // Runs after the stream is set and positioned, so subclasses such as the writer can
            // seek to the end.
            OnStreamOpened();
        }

        public IKeyStream K { get; set; }

        public virtual bool IsPositionAllowed => CanSeek;

        public long? Position => !S.CanSeek ? (long?)null : S.Position;

        public void Flush()
        {
            if (S.CanWrite) S.Flush();
        }

        public bool CanSeek => S.CanSeek;

        protected virtual void OnStreamOpened()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose finds S null and does nothing.
            if (S != null)
            {
                if (DisposeOnClose)
                {
                    S.Dispose();
                }
                S = null;
            }
        }

    }
}
