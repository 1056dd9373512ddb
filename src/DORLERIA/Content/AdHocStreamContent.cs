using DORLERIA.Interfaces;
using DORLERIA.Streams;
using Common;
using System;
using System.IO;

namespace DORLERIA.Content
{
    /// <summary>
    /// Stream-Content created from an external (possibly seekable ) stream.
    /// </summary>
    /// <remarks>The first byte sequence-digest calculation will read the entire <paramref name="stream"/>, 
    /// hence (stream-)position and (stream-)lenght will remain indeterminate until read activities are (are not) completed.
    /// Content of <paramref name="stream"/> will remain stable. Clients are advised to not access after creation.</remarks>
    public class AdHocStreamContent : DynamicStreamContent, IDynamicStreamContent
    {
        Stream _stream; readonly bool _owner;
        /// <summary>
        /// Once CloseStream has cleared the stream, the content no longer reports itself as
        /// dynamic.
        /// </summary>
        public override bool IsDynamic => !IsInRepository && _stream != null;

        /// <summary>
        /// With owner true, CloseStream closes the given stream once cleanup runs.
        /// </summary>
        public AdHocStreamContent(Stream stream, bool owner = false)
        {
            _stream = ValidateStreamArgument(stream);
            _owner = owner;
        }

        protected override bool Verbose => base.Verbose || ClassTrace.IsTraceEnabled(typeof(AdHocStreamContent));
        public override bool ShowEvents => base.ShowEvents || Verbose;

        public override string ToString() { return GetType().Name + "(" + ID.ToString() + ")"; }

        private Stream ValidateStreamArgument(Stream stream)
        {
            stream = stream ?? throw new ArgumentNullException();
            // Seeking is required because readers and the digest task read at explicit positions.
            if (!stream.CanSeek)
                throw new NotSupportedException($"E2031-12: adhoc stream content [{GetType().Name}] " +
                        $"requires a seekable stream, [{stream}] is not.");
            if (stream is IMultiplexStreamSourceCondition c && !c.IsAvailable)
                throw new InvalidOperationException($"E2521-01: adhoc stream content [{this}] " +
                        $"source [{stream}] unavailable.");
            return stream;
        }

        protected override Stream AcquireStream()
        {
            // Once cleanup has closed the stream it cannot be reacquired, so later reads fail
            // here.
            if (_stream == null)
                throw new InvalidOperationException($"E3159-03: adhoc stream-content was closed.");
            return _stream;
        }

        protected override void CloseStream()
        {
            // The stream is closed only when ownership was transferred.
            if (_owner)
                _stream?.Close();
            _stream = null;
        }
    }
}
