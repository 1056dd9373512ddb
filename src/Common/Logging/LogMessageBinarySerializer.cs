/*
 * Converts log messages to and from a tagged binary stream. Each message starts with a
 * MessageContainer tag, continues with tag and value pairs and zero or more ContentContainer
 * blocks, and ends with an EndOfRecord tag; each content block ends with its own EndOfRecord tag.
 * Optional values that are absent are left out entirely. The public serialize methods pass each
 * message to private per-message and per-content writers, which share the WriteString, WriteInt64,
 * WriteDateTime and WriteBinary helpers. The readers mirror them, dispatching on each tag until
 * they reach the zero tag. Integers go through IntegerEncoding, whose output length varies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Common.Logging
{
    public class LogMessageBinarySerializer
    {
        public LogMessageBinarySerializer()
        { }

        /// <summary>
        /// Each value is written as a single byte, so values must stay below 256, and since they
        /// are persisted, existing numbers must not change; zero doubles as the terminator that
        /// ends every read loop.
        /// </summary>
        [PersistedEnumValues]
        public enum LogElementTag
        {
            EndOfRecord = 0,
            MessageContainer = 1,
            MessageHeader = 2,
            MessageID = 3,
            EventCode = 4,
            Source = 5,
            Origin = 6,
            EventTime = 7,
            Severity = 8,

            Application = 9,
            MachineName = 10,
            ProcessIdentifier = 11,
            Sequence = 12,

            ContentHeader = 13,
            ContentContainer = 14,
            ContentType = 15,
            ContentText = 16,
            ContentBinary = 17,
        }

        /// <summary>
        /// Submits a debug entry only when condition is true; the header pads this object's text to
        /// 30 characters, left-aligned, ahead of the message.
        /// </summary>
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
                Common.Log.CreateDebug()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
        }

        /// <summary>
        /// Same as Trace, but submitted at warning severity.
        /// </summary>
        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
                Common.Log.CreateWarning()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
        }

        public void SerializeToStream(System.IO.Stream stream, IEnumerable<ILogMessage> messages)
        {
            // leaveOpen is true, so the caller's stream stays open after the writer is disposed,
            // and disposing the writer flushes it.
            using (var writer = new System.IO.BinaryWriter(stream, Encoding.UTF8, true))
                this.SerializeToWriter(writer, messages);
        }

        /// <summary>
        /// Messages are written back to back with no count and no trailing marker; the reader stops
        /// at end of stream or at a zero tag.
        /// </summary>
        public void SerializeToWriter(System.IO.BinaryWriter writer, IEnumerable<ILogMessage> messages)
        {
            foreach (var message in messages)
                this.SerializeToWriter(writer, message);
        }

        public IEnumerable<ILogMessage> DeserializeFromStream(System.IO.Stream stream)
        {
            // ToList reads everything before the reader is disposed; returning the lazy sequence
            // instead would make it read through a disposed reader.
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
                return this.DeserializeFromReader(reader).ToList();
        }

        /// <summary>
        /// Nothing is read until the sequence is enumerated. On a non-seekable stream
        /// IsReadAvailable is always true, so there the loop ends when ReadTag hits end of stream
        /// with expecteof set and returns EndOfRecord.
        /// </summary>
        public IEnumerable<ILogMessage> DeserializeFromReader(BinaryReader reader)
        {
            while (IsReadAvailable(reader))
            {
                var tag = this.ReadTag(reader, expecteof: true);
                // Between messages only a container tag or a zero byte is valid; any other byte
                // means the stream is out of step.
                if (tag == LogElementTag.MessageContainer)
                    yield return this.DeserializeMessageFromReader(reader);
                else if (tag == LogElementTag.EndOfRecord)
                    break;
                else
                    throw new ApplicationException($"E4285-08: tag {tag.ToString()} was unexpected.");
            }
        }

        /// <summary>
        /// Header and Application are required, so a null or whitespace value throws
        /// ApplicationException after the preceding bytes have already gone to the writer. The
        /// reader accepts fields in any order.
        /// </summary>
        private void SerializeToWriter(BinaryWriter writer, ILogMessage message)
        {
            WriteTag(writer, LogElementTag.MessageContainer);
            this.WriteString(writer, LogElementTag.MessageHeader, message.Header);
            this.WriteString(writer, LogElementTag.MessageID, message.Key, true);
            this.WriteString(writer, LogElementTag.EventCode, message.EventCode, true);
            this.WriteString(writer, LogElementTag.Application, message.Application);
            this.WriteString(writer, LogElementTag.Source, message.Source, true);
            this.WriteString(writer, LogElementTag.Origin, message.Origin, true);
            this.WriteString(writer, LogElementTag.MachineName, message.MachineName, true);
            this.WriteString(writer, LogElementTag.ProcessIdentifier, message.ProcessIdentifier, true);
            this.WriteDateTime(writer, LogElementTag.EventTime, message.EventTime, true);
            // Zero severity and zero sequence are left out, so on read those properties stay
            // unset.
            this.WriteInt64(writer, LogElementTag.Severity, (long)message.Severity, true);
            this.WriteInt64(writer, LogElementTag.Sequence, message.Sequence, true);

            // A null body writes no containers, and on read a message with no containers gets a
            // null Body rather than an empty array.
            if (message.Body != null)
                foreach (var item in message.Body)
                {
                    WriteTag(writer, LogElementTag.ContentContainer);
                    this.SerializeToWriter(writer, item);
                }

            WriteTag(writer, LogElementTag.EndOfRecord);
        }

        /// <summary>
        /// Writes the inner fields of one content block; the caller has already written the
        /// ContentContainer tag.
        /// </summary>
        private void SerializeToWriter(BinaryWriter writer, ILogMessageContent content)
        {
            this.WriteString(writer, LogElementTag.ContentType, content.ContentType, true);

            switch (content.Content)
            {
                // Null content writes only the optional type and the terminator.
                case null:
                    break;

                case string text:
                    this.WriteString(writer, LogElementTag.ContentText, text, true);
                    break;

                case byte[] binary:
                    this.WriteBinary(writer, LogElementTag.ContentBinary, binary, true);
                    break;

                // Unsupported payload types are dropped with a warning, but the terminator below
                // still closes the block, so the stream stays readable.
                default:
                    Common.Log.Warning($"W4284-09: content [{content.Content.GetType().FullName}] was not accepted, ignored.");
                    break;
            }

            WriteTag(writer, LogElementTag.EndOfRecord);
        }

        /// <summary>
        /// When a tag appears twice, the later value overwrites the earlier one. ReadTag is called
        /// without expecteof here, so end of stream inside a message throws instead of ending the
        /// loop.
        /// </summary>
        private ILogMessage DeserializeMessageFromReader(BinaryReader reader)
        {
            var archive = new ArchivedLogMessage();
            List<ArchivedLogContent> contents = null;
            LogElementTag tag;

            for (;(tag = this.ReadTag(reader)) > 0;)
            {
                switch (tag)
                {
                    case LogElementTag.MessageHeader:
                        archive.Header = reader.ReadString();
                        break;
                    case LogElementTag.MessageID:
                        archive.Key = reader.ReadString();
                        break;
                    case LogElementTag.EventCode:
                        archive.EventCode = reader.ReadString();
                        break;
                    case LogElementTag.Source:
                        archive.Source = reader.ReadString();
                        break;
                    case LogElementTag.Origin:
                        archive.Origin = reader.ReadString();
                        break;
                    case LogElementTag.EventTime:
                        archive.EventTime = this.ReadDateTime(reader);
                        break;
                    case LogElementTag.Severity:
                        // Reads back the long written by WriteInt64 and casts it to the enum
                        // without checking that the value is defined.
                        archive.Severity = (LogSeverity)this.ReadVarInteger(reader);
                        break;

                    case LogElementTag.Application:
                        archive.Application = reader.ReadString();
                        break;
                    case LogElementTag.MachineName:
                        archive.MachineName = reader.ReadString();
                        break;
                    case LogElementTag.ProcessIdentifier:
                        archive.ProcessIdentifier = reader.ReadString();
                        break;
                    case LogElementTag.Sequence:
                        archive.Sequence = this.ReadVarInteger(reader);
                        break;

                    case LogElementTag.ContentContainer:
                        // The list is created only when the first content block arrives.
                        contents = contents ?? new List<ArchivedLogContent>();
                        contents.Add(this.DeserializeContentFromReader(reader));
                        break;
                    default:
                        // Tags not handled above throw here, for example a nested
                        // MessageContainer, ContentHeader, or a tag that belongs inside content
                        // blocks.
                        throw new ArgumentException($"E4284-10: log message element {tag.ToString()} was not accepted.");
                }
            }

            archive.Body = contents?.ToArray();
            return archive;
        }

        /// <summary>
        /// Reads content fields until the zero tag; if both text and binary appear, the one read
        /// later becomes Content.
        /// </summary>
        private ArchivedLogContent DeserializeContentFromReader(BinaryReader reader)
        {
            var content = new ArchivedLogContent();
            LogElementTag tag;

            for (;(tag = this.ReadTag(reader)) > 0;)
                switch (tag)
                {
                    case LogElementTag.ContentType:
                        content.ContentType = reader.ReadString();
                        break;
                    case LogElementTag.ContentText:
                        content.Content = reader.ReadString();
                        break;
                    case LogElementTag.ContentBinary:
                        content.Content = this.ReadVarBuffer(reader);
                        break;
                }

            return content;
        }

        public static void WriteTag(System.IO.BinaryWriter writer, LogElementTag tag)
        {
            // Each tag takes one byte; the cast keeps the low eight bits of the enum value.
            writer.Write((byte)tag);
        }

        /// <summary>
        /// With expecteof set, running out of input at a tag boundary counts as EndOfRecord, which
        /// lets the top-level loop stop cleanly on non-seekable streams; otherwise the
        /// end-of-stream exception is rethrown with its stack trace kept.
        /// </summary>
        private LogElementTag ReadTag(System.IO.BinaryReader reader, bool expecteof = false)
        {
            LogElementTag tag;

            try
            {
                tag = (LogElementTag)reader.ReadByte();
            }
            catch (System.IO.EndOfStreamException e)
            {
                if (expecteof)
                    tag = LogElementTag.EndOfRecord;
                else
                    throw e.PreserveStackTrace();
            }

            return tag;
        }

        private void WriteString(System.IO.BinaryWriter writer, LogElementTag tag, string value, bool optional = false)
        {
            // Null, empty and whitespace-only strings all count as absent, so "  " is never
            // written and reads back as unset.
            value = string.IsNullOrWhiteSpace(value) ? null : value;
            if (value == null)
            {
                if (!optional)
                    throw new ApplicationException($"E4284-04: log message element {tag.ToString()} was required.");
            }
            else
            {
                WriteTag(writer, tag);
                // BinaryWriter writes a 7-bit encoded length prefix followed by the UTF-8 bytes,
                // which BinaryReader.ReadString reads back.
                writer.Write(value);
            }
        }

        private void WriteBinary(System.IO.BinaryWriter writer, LogElementTag tag, byte[] value, bool optional = false)
        {
            // Unlike a string, an empty array is still written, as a zero length followed by no
            // bytes.
            if (value == null)
            {
                if (!optional)
                    throw new ApplicationException($"E4284-08: log message element {tag.ToString()} was required.");
            }
            else
            {
                WriteTag(writer, tag);
                this.WriteVarInteger(writer, value.Length);
                writer.Write(value);
            }
        }

        private byte[] ReadVarBuffer(BinaryReader reader)
        {
            var length = this.ReadVarInteger(reader);
            var stream = reader.BaseStream;
            // A length is rejected if it is negative, above int.MaxValue, or, on a seekable
            // stream, longer than what remains; for example, a length of 500 with 100 bytes left
            // fails before anything is allocated.
            if (length < 0 || length > int.MaxValue || (stream.CanSeek && length > stream.Length - stream.Position))
                throw new InvalidDataException(
                    $"E4284-11: binary element length {length} does not fit the remaining stream.");

            // On a seekable stream the length was already checked against the remaining bytes, so
            // the whole buffer is allocated at once.
            if (stream.CanSeek)
            {
                var buffer = new byte[length];
                reader.Read(buffer, 0, buffer.Length);
                return buffer;
            }

            // A non-seekable stream's declared length cannot be checked in advance, so data is
            // copied in 81920-byte chunks and memory grows only as bytes actually arrive; a stream
            // that ends early throws.
            using (var memory = new MemoryStream())
            {
                var chunk = new byte[81920];
                var remaining = length;
                while (remaining > 0)
                {
                    var count = reader.Read(chunk, 0, (int)Math.Min(chunk.Length, remaining));
                    if (count <= 0)
                        throw new EndOfStreamException(
                            $"E4284-12: reached end of file while reading a binary value from the stream.");
                    memory.Write(chunk, 0, count);
                    remaining -= count;
                }
                return memory.ToArray();
            }
        }

        private void WriteVarInteger(BinaryWriter writer, long value)
        {
            // IntegerEncoding fills a 12-byte scratch buffer and returns how many bytes it used;
            // only those bytes are written.
            var bytes = new byte[12];
            var length = IntegerEncoding.Encode(value, bytes);
            writer.Write(bytes, 0, length);
        }

        private void WriteInt64(BinaryWriter writer, LogElementTag tag, long value, bool optional = false)
        {
            // Optional zero values are left out; required values are always written, even when
            // zero.
            if (value != 0 || !optional)
            {
                WriteTag(writer, tag);
                this.WriteVarInteger(writer, value);
            }
        }

        private long ReadVarInteger(BinaryReader reader)
        {
            // IntegerEncoding pulls one byte at a time through the callback. On a seekable stream,
            // reaching the end throws InvalidOperationException; on other streams, ReadByte's
            // EndOfStreamException surfaces instead.
            return IntegerEncoding.Decode(() =>
            {
                if (!this.IsReadAvailable(reader))
                    throw new System.InvalidOperationException(
                        $"E4284-06: reached end of file while reading an integer value from the stream.");

                return reader.ReadByte();
            });
        }

        private bool IsReadAvailable(BinaryReader reader)
        {
            var stream = reader.BaseStream;
            // A non-seekable stream cannot report its remaining length, so it always counts as
            // available, and end of stream shows up as an exception from the read.
            return stream.CanSeek ? stream.Position < stream.Length : true;
        }

        private void WriteDateTime(BinaryWriter writer, LogElementTag tag, DateTime value, bool optional = false)
        {
            // default(DateTime), which is tick 0, means absent: an optional value is skipped and a
            // required one throws.
            if (default(DateTime) == value)
            {
                if (!optional)
                    throw new ApplicationException($"E4284-07: log message element {tag.ToString()} was required.");
            }
            else
            {
                WriteTag(writer, tag);
                // Ticks are written as a fixed 8-byte Int64; DateTimeKind is not stored.
                writer.Write(value.Ticks);
            }
        }

        private DateTime ReadDateTime(BinaryReader reader)
        {
            // The result always has Unspecified kind, whatever kind was written.
            return new DateTime(reader.ReadInt64());
        }
    }
}
