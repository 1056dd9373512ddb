using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using MIF.Converters;
using MIF.Data;
using MIF.Data.RecordSets;
using MIF.Exceptions;
using MIF.Reader;

namespace MIF.Serialization
{
    /// <summary>
    /// Binary form of the MI protocol data units (MIQuery, MIResult, MIStatus). Content is a tag
    /// naming the unit, a bitmap of the fields present and the fields. A frame, as it goes over a
    /// pipe, is the content's length in four bytes followed by the content.
    /// </summary>
    public class MISerializer
    {
        private const int TagNone = 0;
        private const int TagQuery = 1;
        private const int TagResult = 2;
        private const int TagStatus = 3;

        private const int FrameHeaderSize = 4;

        #region Frames

        public void SerializeFrame(object content, Stream stream)
        {
            byte[] bytes;

            using (var buffer = new MemoryStream())
            {
                Serialize(content, buffer);
                bytes = buffer.ToArray();
            }

            using (var writer = new MIWriter(stream, true))
            {
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
        }

        /// <summary>
        /// True when the stream, read from its start, holds a whole frame; the position is kept.
        /// </summary>
        public bool IsFrameComplete(Stream stream)
        {
            if (stream.Length < FrameHeaderSize)
                return false;

            var position = stream.Position;

            try
            {
                return FrameHeaderSize + ReadFrameLength(stream) <= stream.Length;
            }
            finally
            {
                stream.Position = position;
            }
        }

        /// <summary>
        /// Reads the frame at the start of the stream, wherever its position stands.
        /// </summary>
        public object DeserializeFrame(Stream stream)
        {
            if (!IsFrameComplete(stream))
                throw new MIFrameSerializationException("E4096-02: MI frame was incomplete.");

            var length = ReadFrameLength(stream);
            var bytes = new byte[length];
            stream.Read(bytes, 0, length);

            using (var content = new MemoryStream(bytes))
                return Deserialize(content);
        }

        private int ReadFrameLength(Stream stream)
        {
            stream.Position = 0;

            using (var reader = new MIReader(stream, true))
            {
                var length = reader.ReadInt32();

                if (length < 0)
                    throw new MIFrameSerializationException($"E4096-03: MI frame length {length} was not valid.");

                return length;
            }
        }

        #endregion

        #region Content

        public void Serialize(object content, Stream stream)
        {
            try
            {
                using (var writer = new MIWriter(stream, true))
                {
                    switch (content)
                    {
                        case null:
                            writer.WriteTag(TagNone);
                            break;

                        case MIQuery query:
                            writer.WriteTag(TagQuery);
                            WriteQuery(writer, query);
                            break;

                        case MIResult result:
                            writer.WriteTag(TagResult);
                            WriteResult(writer, result);
                            break;

                        case MIStatus status:
                            writer.WriteTag(TagStatus);
                            WriteStatus(writer, status);
                            break;

                        default:
                            throw new NotSupportedException($"E4096-04: MI content [{content.GetType().Name}] was not supported.");
                    }
                }
            }
            catch (Exception ex) when (!(ex is MIContentSerializationException))
            {
                throw new MIContentSerializationException("E4096-06: MI content serialization failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// An empty stream holds no content and gives null.
        /// </summary>
        public object Deserialize(Stream stream)
        {
            if (stream.CanSeek && stream.Length <= stream.Position)
                return null;

            try
            {
                using (var reader = new MIReader(stream, true))
                {
                    var tag = reader.ReadTag();

                    switch (tag)
                    {
                        case TagNone: return null;
                        case TagQuery: return ReadQuery(reader);
                        case TagResult: return ReadResult(reader);
                        case TagStatus: return ReadStatus(reader);
                        default: throw new NotSupportedException($"E4096-07: MI content tag {tag} was not supported.");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new MIContentSerializationException("E4096-08: MI content deserialization failed: " + ex.Message, ex);
            }
        }

        #endregion

        #region Units

        private static MIBitmap Present(params object[] fields)
        {
            var bitmap = new MIBitmap();

            for (var i = 0; i < fields.Length; i++)
                bitmap[i] = fields[i] != null;

            return bitmap;
        }

        private static void WriteQuery(MIWriter writer, MIQuery query)
        {
            writer.WriteBitmap(Present(query.Path, query.Filter));
            writer.Write(query.Fetch);
            writer.Write(query.Offset);

            if (query.Path != null)
                writer.WriteList(query.Path, (w, s) => w.Write(s.Name ?? string.Empty));

            if (query.Filter != null)
                writer.Write(query.Filter);
        }

        private static MIQuery ReadQuery(MIReader reader)
        {
            var present = reader.ReadBitmap();
            var query = new MIQuery
            {
                Fetch = reader.ReadInt32(),
                Offset = reader.ReadInt32()
            };

            if (present[0])
                query.Path = reader.ReadList(r => new MISegment(r.ReadString()));

            if (present[1])
                query.Filter = reader.ReadString();

            return query;
        }

        private static void WriteStatus(MIWriter writer, MIStatus status)
        {
            writer.WriteBitmap(Present(status.ProgramName, status.ProgramVersion, status.ProgramPackage));
            writer.WriteFlags(status.Flags);
            writer.Write(status.ProcessID);
            writer.Write(status.StartTime.ToBinary());

            if (status.ProgramName != null) writer.Write(status.ProgramName);
            if (status.ProgramVersion != null) writer.Write(status.ProgramVersion);
            if (status.ProgramPackage != null) writer.Write(status.ProgramPackage);
        }

        private static MIStatus ReadStatus(MIReader reader)
        {
            var present = reader.ReadBitmap();
            var status = new MIStatus
            {
                Flags = reader.ReadFlags<MIStatusFlags>(),
                ProcessID = reader.ReadInt32(),
                StartTime = DateTime.FromBinary(reader.ReadInt64())
            };

            if (present[0]) status.ProgramName = reader.ReadString();
            if (present[1]) status.ProgramVersion = reader.ReadString();
            if (present[2]) status.ProgramPackage = reader.ReadString();

            return status;
        }

        private static void WriteResult(MIWriter writer, MIResult result)
        {
            writer.WriteBitmap(Present(result.ContainerPath, result.ErrorMessage, result.Origin, result.RecordSets, result.Results));

            if (result.ContainerPath != null) writer.Write(result.ContainerPath);
            if (result.ErrorMessage != null) writer.Write(result.ErrorMessage);
            if (result.Origin != null) writer.Write(result.Origin);
            if (result.RecordSets != null) writer.WriteList(result.RecordSets, WriteRecordSet);
            if (result.Results != null) writer.WriteList(result.Results, WriteResult);
        }

        private static MIResult ReadResult(MIReader reader)
        {
            var present = reader.ReadBitmap();
            var result = new MIResult();

            if (present[0]) result.ContainerPath = reader.ReadString();
            if (present[1]) result.ErrorMessage = reader.ReadString();
            if (present[2]) result.Origin = reader.ReadString();
            if (present[3]) result.RecordSets = reader.ReadList(ReadRecordSet);
            if (present[4]) result.Results = reader.ReadList(ReadResult);

            return result;
        }

        #endregion

        #region Record sets

        /// <summary>
        /// Typed records are written by their descriptor's columns, so the reader gets them back
        /// typed where it knows the record type, and as MIRecord rows where it does not.
        /// </summary>
        private static void WriteRecordSet(MIWriter writer, MIRecordSet rs)
        {
            var descriptor = rs.Descriptor;
            var columns = descriptor?.Fields ?? new List<MIColumn>();

            writer.WriteBitmap(Present(rs.Path, descriptor, rs.Items));
            writer.WriteFlags(rs.Flags);
            writer.Write(rs.TotalCount);
            writer.Write(rs.Offset);

            if (rs.Path != null)
                writer.Write(rs.Path);

            if (descriptor != null)
            {
                var typeidentifier = descriptor.TypeIdentifier ?? descriptor.RecordType?.AssemblyQualifiedName;
                writer.WriteBitmap(Present(typeidentifier));
                if (typeidentifier != null) writer.Write(typeidentifier);
                writer.WriteList(columns, WriteColumn);
            }

            if (rs.Items != null)
                writer.WriteList(rs.Items, (w, item) => WriteRecord(w, descriptor?.RecordType, columns, item));
        }

        private static MIRecordSet ReadRecordSet(MIReader reader)
        {
            var present = reader.ReadBitmap();
            var rs = new MIRecordSet
            {
                Flags = reader.ReadFlags<MIRecordSetFlags>(),
                TotalCount = reader.ReadInt32(),
                Offset = reader.ReadInt32()
            };

            if (present[0])
                rs.Path = reader.ReadString();

            if (present[1])
            {
                var descriptor = new MIRecordDescriptor();
                if (reader.ReadBitmap()[0]) descriptor.TypeIdentifier = reader.ReadString();
                descriptor.Fields = reader.ReadList(ReadColumn);
                BindRecordType(descriptor);
                rs.Descriptor = descriptor;
            }

            if (present[2])
                rs.Items = reader.ReadList(r => ReadRecord(r, rs.Descriptor));

            return rs;
        }

        /// <summary>
        /// Binds the descriptor to its record type when this side knows the type and each column
        /// names one of its members.
        /// </summary>
        private static void BindRecordType(MIRecordDescriptor descriptor)
        {
            var type = descriptor.TypeIdentifier == null ? null : Type.GetType(descriptor.TypeIdentifier, false);

            if (type == null || type.GetConstructor(Type.EmptyTypes) == null)
                return;

            var members = type.GetDataMembers().Where(m => !m.IsReadOnly).ToDictionary(m => m.Name);

            if (descriptor.Fields.All(c => members.ContainsKey(c.Name)))
            {
                descriptor.Fields.ForEach(c => c.Accessor = members[c.Name]);
                descriptor.RecordType = type;
            }
        }

        private static void WriteColumn(MIWriter writer, MIColumn column)
        {
            writer.WriteBitmap(Present(column.Name, column.CellTemplate, column.Width, column.TextAlign, column.LabelRID));
            writer.WriteFlags(column.DataType);
            writer.WriteFlags(column.Flags);

            if (column.Name != null) writer.Write(column.Name);
            if (column.CellTemplate != null) writer.Write(column.CellTemplate);
            if (column.Width != null) writer.Write(column.Width);
            if (column.TextAlign != null) writer.Write(column.TextAlign);
            if (column.LabelRID != null) writer.Write(column.LabelRID);
        }

        private static MIColumn ReadColumn(MIReader reader)
        {
            var present = reader.ReadBitmap();
            var column = new MIColumn
            {
                DataType = reader.ReadFlags<MIDataType>(),
                Flags = reader.ReadFlags<MIColumnFlags>()
            };

            if (present[0]) column.Name = reader.ReadString();
            if (present[1]) column.CellTemplate = reader.ReadString();
            if (present[2]) column.Width = reader.ReadString();
            if (present[3]) column.TextAlign = reader.ReadString();
            if (present[4]) column.LabelRID = reader.ReadString();

            return column;
        }

        private static void WriteRecord(MIWriter writer, Type type, List<MIColumn> columns, object item)
        {
            var values = columns
                .Select((c, i) => item is MIRecord record ? record.Fields?.ElementAtOrDefault(i) : MIRecordReader.ReadFieldValue(type, c, item))
                .ToArray();

            writer.WriteBitmap(Present(values));

            for (var i = 0; i < values.Length; i++)
                if (values[i] != null)
                    WriteValue(writer, columns[i].DataType, values[i]);
        }

        private static object ReadRecord(MIReader reader, MIRecordDescriptor descriptor)
        {
            var columns = descriptor?.Fields ?? new List<MIColumn>();
            var present = reader.ReadBitmap();
            var values = columns.Select((c, i) => present[i] ? ReadValue(reader, c.DataType) : null).ToList();

            if (descriptor?.RecordType == null)
                return new MIRecord(values);

            var item = Activator.CreateInstance(descriptor.RecordType);

            for (var i = 0; i < columns.Count; i++)
            {
                var member = (FieldOrPropertyMember)columns[i].Accessor;
                var value = values[i] is MIErrorInfo error ? ToException(error) : values[i];
                if (value != null || !member.Type.IsValueType)
                    member.SetValue(item, value is List<string> list && member.Type.IsArray ? list.ToArray() : value);
            }

            return item;
        }

        #endregion

        #region Values

        private static void WriteValue(MIWriter writer, MIDataType type, object value)
        {
            switch (type)
            {
                case MIDataType.MI_STRING: writer.Write(value.ToString()); break;
                case MIDataType.MI_INT32: writer.Write((int)value); break;
                case MIDataType.MI_INT64: writer.Write((long)value); break;
                case MIDataType.MI_DATETIME: writer.Write(((DateTime)value).ToBinary()); break;
                case MIDataType.MI_BOOLEAN: writer.Write((bool)value); break;
                case MIDataType.MI_DOUBLE: writer.Write((double)value); break;
                case MIDataType.MI_TIMESPAN: writer.Write(((TimeSpan)value).Ticks); break;

                case MIDataType.MI_BINARY:
                    var bytes = (byte[])value;
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                    break;

                case MIDataType.MI_STRING_LIST:
                    writer.WriteStringList(((IEnumerable<string>)value).Select(s => s ?? string.Empty).ToList());
                    break;

                case MIDataType.MI_EXCEPTION:
                    WriteError(writer, value as MIErrorInfo ?? MIErrorConverter.GetErrorInfo((Exception)value));
                    break;

                default:
                    throw new NotSupportedException($"E4096-09: MI data-type [{type}] was not supported.");
            }
        }

        private static object ReadValue(MIReader reader, MIDataType type)
        {
            switch (type)
            {
                case MIDataType.MI_STRING: return reader.ReadString();
                case MIDataType.MI_INT32: return reader.ReadInt32();
                case MIDataType.MI_INT64: return reader.ReadInt64();
                case MIDataType.MI_DATETIME: return DateTime.FromBinary(reader.ReadInt64());
                case MIDataType.MI_BOOLEAN: return reader.ReadBoolean();
                case MIDataType.MI_DOUBLE: return reader.ReadDouble();
                case MIDataType.MI_TIMESPAN: return new TimeSpan(reader.ReadInt64());
                case MIDataType.MI_BINARY: return reader.ReadBytes(reader.ReadInt32());
                case MIDataType.MI_STRING_LIST: return reader.ReadStringList();
                case MIDataType.MI_EXCEPTION: return ReadError(reader);
                default: throw new NotSupportedException($"E4096-10: MI data-type [{type}] was not supported.");
            }
        }

        private static void WriteError(MIWriter writer, MIErrorInfo error)
        {
            writer.WriteBitmap(Present(error.Message, error.TypeName, error.StackTrace, error.InnerErrors));

            if (error.Message != null) writer.Write(error.Message);
            if (error.TypeName != null) writer.Write(error.TypeName);
            if (error.StackTrace != null) writer.Write(error.StackTrace);
            if (error.InnerErrors != null) writer.WriteList(error.InnerErrors, WriteError);
        }

        private static MIErrorInfo ReadError(MIReader reader)
        {
            var present = reader.ReadBitmap();
            var error = new MIErrorInfo();

            if (present[0]) error.Message = reader.ReadString();
            if (present[1]) error.TypeName = reader.ReadString();
            if (present[2]) error.StackTrace = reader.ReadString();
            if (present[3]) error.InnerErrors = reader.ReadList(ReadError);

            return error;
        }

        /// <summary>
        /// An error from the far side comes back as an MIRemoteException carrying its inner errors.
        /// </summary>
        private static Exception ToException(MIErrorInfo error)
        {
            return new MIRemoteException($"[{error.TypeName}] {error.Message}", (error.InnerErrors ?? new List<MIErrorInfo>()).Select(ToException));
        }

        #endregion
    }
}
