/*
 * Encodes an object graph into the CR record format through a QUASADEXWriter and decodes it back
 * from a QUASADEXReader. Serialize pushes a CRWriter onto a writer stack, and WriteObject then
 * picks one of three encodings for each value: a registered value serializer, a descriptor-driven
 * body or a JSON body. Descriptor bodies push further writers, and the stack depth decides whether
 * tags and JSON go into the record header and content or inline. Deserialize mirrors this with a
 * reader stack and dispatches on the header kind. A binder stack holds the type-set binder and its
 * JSON settings, and a dynamic type-set record pushes a second binder for one read.
 */
using System;
using QUASADEX.RuntimeTypes;
using QUASADEX.Commands;
using QUASADEX.Serialization.Binary;
using Common;
using QUASADEX.Exceptions;
using static QUASADEX.Converter.CommonConverters;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using QUASADEX.Diagnostics;
using System.Text;
using Common.Xml;
using QUASADEX.Attributes;
using System.Linq;
using System.Threading;
using Common.Tokens;
using System.Collections;
using QUASADEX.Interfaces;
using QUASADEX.Converter;
using QUASADEX.Serialization.Binary.Abstract;


namespace QUASADEX.Serialization
{
    /// <summary>
    /// CR (or QUASADEX Record) is a specialized TLV (type-length-value) encoding
    /// which generalizes the JSON syntax to include explicit binary data.
    /// CR extends JSON with a BUFFER element for any binary data. 
    /// </summary>
    public class CRSerializer
    {
        /// <summary>
        /// Reader stack whose top is the reader for the current nesting level. ReadObjectTop pushes
        /// the first entry and ReadObjectBodyDefault pushes one per descriptor body; Deserialize
        /// clears it on exit.
        /// </summary>
        private readonly Stack<ISerializationReader> _readerstack = new Stack<ISerializationReader>();
        /// <summary>
        /// Writer stack whose Count is the nesting depth. Count 1 marks the top level, where
        /// WriteObjectTag and WriteObjectBodyJson write to the record header and content instead of
        /// inline.
        /// </summary>
        private readonly Stack<ISerializationWriter> _writerstack = new Stack<ISerializationWriter>();

        /// <summary>
        /// The bottom entry holds the constructor's binder. ReadDynamicTypeSetWrapper pushes one
        /// more entry for each dynamic type-set read and pops it afterwards.
        /// </summary>
        private readonly Stack<BinderEntry> _binderstack;
        /// <summary>
        /// Evaluated once when the instance is created, so enabling the trace flag later does not
        /// affect serializers that already exist.
        /// </summary>
        protected bool Verbose = ClassTrace.IsTraceEnabled(typeof(CRSerializationTraceFlag));
        private QUASADEXReader _reader;
        private QUASADEXWriter _writer;
        /// <summary>
        /// Shared by all instances and built on the first use of Selector.
        /// </summary>
        private static Lazy<SerializerSelector> _selector = new Lazy<SerializerSelector>(() => new SerializerSelector());
        /// <summary>
        /// Static and shared by all instances, hence the lock in ReportDescriptorMissing; because
        /// it is a set, each type is kept once.
        /// </summary>
        static HashSet<Type> _descriptormissing = new HashSet<Type>();
        /// <summary>
        /// Seed for _sequence. Interlocked.Increment gives each instance a distinct number even
        /// when several threads construct serializers: the first gets 1, the second 2.
        /// </summary>
        static int _seqseed;
        private int _sequence;


        /// <summary>
        /// Construct a serializer with an optional set of type.
        /// </summary>
        public CRSerializer(IEnumerable<Type> types = null)
        {
            // A null type list becomes an empty array, so the binder always receives a collection.
            types = types ?? new Type[0];
            _sequence = Interlocked.Increment(ref _seqseed);
            _binderstack = new Stack<BinderEntry>();
            CRSerializationBinder crSerializationBinder;
            // Only a SerializationTypeCollection carries a Realm. For any other enumerable, Realm
            // stays null and descriptors are looked up with a null realm.
            if (types is SerializationTypeCollection collection)
            {
                crSerializationBinder = new CRSerializationBinder(collection);
                Realm = collection.Realm;
            }
            else
            {
                crSerializationBinder = new CRSerializationBinder(types);
            }

            _binderstack.Push(new BinderEntry(crSerializationBinder));
        }


        /// <summary>
        /// Get the current serialization binder.
        /// </summary>
        /// <returns></returns>
        private CRSerializationBinder Binder => _binderstack.Peek().Binder; 

        /// <summary>
        /// Get the top level serialization writer.
        /// </summary>
        private ISerializationWriter CurrentWriter => _writerstack.Peek();

        /// <summary>
        /// Get the top level serialization reader.
        /// </summary>
        private ISerializationReader CurrentReader => _readerstack.Peek();
        public bool EnableDynamicTypeSet { get; set; }
        protected string Realm { get; private set; }
        /// <summary>
        /// The settings come from the top binder entry, so during a dynamic type-set read, JSON
        /// bodies resolve types against that type-set.
        /// </summary>
        private JsonSerializerSettings JsonSettings => _binderstack.Peek().JsonSettings;

        private SerializerSelector Selector => _selector.Value;


        /// <summary>
        /// Get the type-set used in serialization.
        /// </summary>
        /// <returns>The type-set.</returns>
        public SerializationTypeCollection TypeSet => _binderstack.Last().Binder.TypeSet;


        public override string ToString()
        {
            // The third instance created, for example, gives "CRSerializer(3)"; Trace uses this
            // text as its prefix.
            return this.GetType().Name + "(" + _sequence + ")";
        }

        /// <summary>
        /// Report a warning.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="data"></param>
        protected void Warning(string message, params object[] data)
        {
            Log.CreateWarning().WithHeader(message).WithData(data).WithStackTrace().Submit();
        }

        /// <summary>
        /// Trace a message with the sequence ID.
        /// </summary>
        /// <param name="message"></param>
        protected void Trace(string message)
        {
            if (this.Verbose)
            {
                Log.Debug("[{0,-30}] {1}",  
                    this, message);
            }
        }

        
        /// <summary>
        /// Serialize argument to output writer.
        /// </summary>
        /// <param name="argument"></param>
        /// <param name="writer"></param>
        public void Serialize(object argument, QUASADEXWriter writer)
        {
            // A null top-level argument is rejected before anything is written, although
            // WriteObject can encode null values nested inside it.
            _ = argument ?? throw new ArgumentException("E2804-10: CR serializer argument required.");
            _writer = writer ?? throw new ArgumentException("E2804-11: CR serializer writer required.");

            try
            {
                if (EnableDynamicTypeSet)
                {
                    // With a dynamic type-set, an extra writer is pushed first so the object's
                    // writer sits at depth 2. WriteObjectTag then writes the object's tag as a
                    // number after the header, which ReadDynamicTypeSetWrapper reads back with
                    // ReadNumber.
                    _writerstack.Push(new CRWriter(this, writer)); // Wrapping DTS writer ... 
                    WriteDynamicTypeSetHeader();
                }
                _writerstack.Push(new CRWriter(this, writer));
                WriteObject(argument);
                if (_writer.IsWriting)
                {
                    _writer.WriteContentEnd();
                }
            }
            finally
            {
                // Clearing the stack and _writer lets the same instance serialize again, including
                // after an exception.
                _writerstack.Clear();
                _writer = null;
            }
        }

        /// <summary>
        /// Deserialize argument from target reader.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public object Deserialize(QUASADEXReader reader)
        {
            try
            {
                // Callers such as DeserializeFromStream have already read the header, so it is
                // read here only when the reader has none yet.
                if (reader.Current == null)
                {
                    reader.ReadHeader();
                }
                _reader = reader;
                QUASADEXHeader header;
                if ((header = _reader.Current) == null)
                {
                    throw new SerializerException(
                        $"E2185-01: CR record header [{_reader}] was missing.");
                }
                // A soft-token record carries its JSON as the record content, and a dynamic
                // type-set record wraps another record; every other kind goes through
                // ReadObjectTop.
                switch (header.Kind)
                {
                    case SyntaxIdentifier.SoftToken: return this.ReadObjectBodyJson(true);
                    case SyntaxIdentifier.DynamicTypeSet: return this.ReadDynamicTypeSetWrapper();
                }

                return this.ReadObjectTop(header.Kind);
            }
            finally
            {
                _readerstack.Clear();
                _reader = null;
            }
        }



        /// <summary>
        /// Create a new serialization writer.
        /// </summary>
        /// <returns></returns>
        private ISerializationWriter CreateWriter()
        {
            // Wraps the current top writer rather than the raw QUASADEXWriter, so it needs at
            // least one writer on the stack.
            return new CRWriter(this, _writerstack.Peek());
        }

        /// <summary>
        /// Create a new serialization reader.
        /// </summary>
        /// <returns></returns>
        private ISerializationReader CreateReader()
        {
            // Wraps the current top reader, so it needs at least one reader on the stack.
            return new CRReader(this, _readerstack.Peek());
        }

        /// <summary>
        /// Read object with the syntax identifier.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <exception cref="SerializerException"></exception>
        internal object ReadObject(SyntaxIdentifier id)
        {
            this.Trace($"read {id}");
            // A nested soft-token body is an inline JSON string, unlike a top-level one, which is
            // read from the record content.
            if (id == SyntaxIdentifier.SoftToken) { return this.ReadObjectBodyJson(false); }
            var result = default(object);
            // DeprecatedValue records are read exactly like Value records.
            if (id == SyntaxIdentifier.DeprecatedValue) { id = SyntaxIdentifier.Value; }
            ValueSerializer serializer = new SerializerSelector().GetSerializer(id, null);
            if (serializer != null)
            {
                result = serializer.Read(this.CurrentReader);
            }
            else
            {
                result = this.ReadObjectBodyDefault(id);
            }
            // A BinaryIdentifier result is returned as a SessionIdentifier, which reverses the
            // conversion MakeSerializable makes on the write side.
            if (result is BinaryIdentifier)
            {
                return new SessionIdentifier(((BinaryIdentifier)result).Data);
            }
            return result;
        }

        /// <summary>
        /// Read an object with the record header reader for syntax flex.
        /// </summary>
        /// <param name="kind"></param>
        /// <returns></returns>
        private object ReadObjectTop(SyntaxIdentifier kind)
        {
            // The top-level reader wraps _reader. It stays on the stack until Deserialize clears
            // it or ReadDynamicTypeSetWrapper pops it.
            _readerstack.Push(new CRReader(this, _reader));
            var obj = this.ReadObject(kind);
            return obj;
        }

        /// <summary>
        /// Read dynamic type set
        /// </summary>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        private object ReadDynamicTypeSetWrapper()
        {
            // The order matches the write side, where WriteDynamicTypeSetHeader writes the URI
            // string and the inner tag follows as a number. Both are consumed before the
            // EnableDynamicTypeSet check rejects the record.
            var uri = _reader.ReadString();
            var kind = (SyntaxIdentifier)(int) _reader.ReadNumber();
            if (!EnableDynamicTypeSet)
            {
                throw new NotSupportedException(
                    $"E2474-26: CR serializer [{this}] does not support dynamic type-sets.");
            }
            var tset = SerializationTypeCollection.LoadTypeSet(uri);
            var entry = new BinderEntry(new CRSerializationBinder(tset));
            // Until the finally block pops it, this binder makes Binder and JsonSettings resolve
            // types against the loaded type-set.
            _binderstack.Push(entry);
            try
            {
                return this.ReadObjectTop(kind);
            }
            finally
            {
                _binderstack.Pop();
                // Removes the reader that ReadObjectTop pushed.
                _readerstack.Pop();
            }
        }


        /// <summary>
        /// Read an JSON object body.
        /// </summary>
        /// <param name="fromtop"></param>
        /// <returns></returns>
        private object ReadObjectBodyJson(bool fromtop)
        {
            string json;
            if (fromtop)
            {
                json = _reader.ReadContentAsString();
            }
            else
            {
                json = CurrentReader.ReadString();
            }
            var result = JsonConvert.DeserializeObject(json, JsonSettings);
            return result;
        }

        /// <summary>
        /// Default
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <exception cref="SerializerException"></exception>
        private object ReadObjectBodyDefault(SyntaxIdentifier id)
        {
            // Maps the tag to a type through the current binder, then to that type's descriptor
            // within Realm. A missing descriptor is an error on read, whereas on write the object
            // falls back to JSON.
            var otype = Binder.BindToType(id);
            var sd = SerializationCache.Instance.GetDescriptor(this.Realm, otype);
            if (sd == null)
            {
                throw new SerializerException(
                    $"E3565-15: CR serializer was missing descriptor for syntax identifier {id}.");
            }
            // The new reader wraps the current one and is pushed so that nested ReadObject calls
            // see it as CurrentReader. It is popped in finally, also on failure.
            var reader = CreateReader();
            try
            {
                _readerstack.Push(reader);
                var result = CRSerializationReader.Read(sd, reader);
                return result;
            }
            finally
            {
                _readerstack.Pop();
            }
        }

        /// <summary>
        /// Write an object to the specified identifier.
        /// </summary>
        /// <param name="argument"></param>
        /// <exception cref="SerializerException"></exception>
        internal void WriteObject(object argument)
        {
            SerializationDescriptor desc;

            // Captured before descriptor bodies push further writers, so value serializers write
            // at this object's level.
            ISerializationWriter writer = this.CurrentWriter;

            // Exceptions, types and session identifiers are converted first, so every check below
            // sees the converted value.
            argument = SerializationConverter.MakeSerializable(argument);
            
            // Null value first.
            if (argument == null)
            {
                this.WriteObjectTag(SyntaxIdentifier.Null);
                return;
            }

            var otype = argument.GetType();

            // A registered value serializer takes precedence over descriptors, and its ID becomes
            // the tag.
            var vs = this.Selector.GetSerializer(otype);
            if (vs != null)
            {
                this.WriteObjectTag(vs.ID);
                vs.Write(argument, writer);
                return;
            }

            // Value types without a value serializer skip this block and reach the exception at
            // the end.
            if (!this.IsValueType(otype))
            {
                // A type outside the type-set is still written, but with a warning.
                if (!this.TypeSet.Contains(otype))
                {
                    this.Warning($"W2565-01: CR type [{otype.Name}] was not found in type-set [{TypeSet}].");
                }

                desc = SerializationCache.Instance.GetDescriptor(this.Realm, otype);
                SyntaxIdentifier identifier;
                if (desc == null)
                {
                    ReportDescriptorMissing(otype);
                    identifier = SyntaxIdentifier.SoftToken;
                }
                else
                {
                    identifier = desc.ID;
                }

                // A descriptor whose ID is Undefined is treated like a missing descriptor, so the
                // object is written as a JSON soft token.
                switch (identifier)
                {
                    case SyntaxIdentifier.Undefined:
                        identifier = SyntaxIdentifier.SoftToken;
                        desc = null;
                        break;
                }
                if (Common.ClassTrace.IsTraceEnabled(typeof(CRSerializationTraceFlag)))
                {
                    Log.Highlight("[CR.W] <-- T {0}",
                        identifier);
                }

                // The tag always precedes the body, matching ReadObject, which takes the tag
                // first.
                this.WriteObjectTag(identifier);
                if (desc != null)
                {
                    this.WriteObjectBodyDefault(argument, desc);
                }
                else
                {
                    this.WriteObjectBodyJson(argument);
                }
                return;
            }

            throw new SerializerException(
                $"E3566-16: CR serializer value-type [{otype.FullName}] was not supported.");
        }

        /// <summary>
        /// Write the Dynamic Type Set header with the type-set identifier.
        /// </summary>
        private void WriteDynamicTypeSetHeader()
        {
            String uri;
            if ((uri = this.TypeSet.TypeSetIdentifier) == null)
            {
                throw new ArgumentException(
                    $"E2474-21: CR type-set [{TypeSet}] does not have an type-set identifier.");
            }
            _writer.WriteKind(SyntaxIdentifier.DynamicTypeSet);
            _writer.WriteString(uri);
        }

        /// <summary>
        /// Writes the object tag.
        /// </summary>
        /// <param name="id">The identifier.</param>
        private void WriteObjectTag(SyntaxIdentifier id)
        {
            // Depth 1 is a top-level object without a dynamic type-set header, and its tag becomes
            // the record kind. At greater depth the tag is written as a number, as for a member of
            // a descriptor body (depth 2) or the object after a dynamic type-set header.
            if (_writerstack.Count == 1)
            {
                _writer.WriteKind(id);
            }
            else
            {
                _writer.WriteNumber((int)id);
            }
        }

        /// <summary>
        /// Write an object body as JSON.
        /// </summary>
        /// <param name="o"></param>
        private void WriteObjectBodyJson(object o)
        {
            JsonSerializerSettings settings = JsonSettings;
            string json = JsonConvert.SerializeObject(o, settings);
            byte[] bytes = Encoding.UTF8.GetBytes(json);

            // Top-level JSON is written as UTF-8 record content and read back by
            // ReadContentAsString. Nested JSON is written as a string and read back by ReadString.
            if (_writerstack.Count == 1)
            {
                _writer.WriteContent(bytes);
            }
            else
            {
                ((INBWriter)CurrentWriter).WriteString(json);
            }
        }

        /// <summary>
        /// Use the descriptor.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="desc"></param>
        private void WriteObjectBodyDefault(object o, SerializationDescriptor desc)
        {
            // The new writer wraps the current one, so nested WriteObject calls run at depth 2 or
            // more and write numeric tags.
            var writer = CreateWriter();
            try
            {
                _writerstack.Push(writer);
                CRSerializationWriter.Write(o, desc, CurrentWriter);
            }
            finally
            {
                _writerstack.Pop();
            }
        }

        /// <summary>
        /// Determine if the type is a value type.
        /// </summary>
        /// <param name="otype"></param>
        /// <returns></returns>
        private bool IsValueType(Type otype)
        {
            if (otype.IsValueType)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Record once that a descriptor is missing for the type. It is not an error unless it
        /// breaks a contract.
        /// </summary>
        /// <param name="otype"></param>
        private void ReportDescriptorMissing(Type otype)
        {
            // The lock is needed because the set is static and shared across instances and
            // threads.
            lock (_descriptormissing)
            {
                _descriptormissing.Add(otype);
            }
        }


        /// <summary>
        /// Pairs one binder with its lazily built JSON settings. The two are pushed and popped
        /// together, so the settings always match the binder in use.
        /// </summary>
        private class BinderEntry
        {
            private Lazy<JsonSerializerSettings> _settings;

            public CRSerializationBinder Binder { get; }
            public JsonSerializerSettings JsonSettings => this._settings.Value;

            public BinderEntry(CRSerializationBinder binder)
            {
                Binder = binder;
                _settings = new Lazy<JsonSerializerSettings>(BuildSettings);
            }

            private JsonSerializerSettings BuildSettings()
            {
                var settings = new JsonSerializerSettings();
                // This binder resolves the type names that TypeNameHandling.Objects writes for
                // each object. LocalObjectJsonConverter handles objects whose types the binder
                // does not serialize.
                settings.Binder = this.Binder;
                settings.Converters.Add(new QuasadexJsonExceptionConverter());
                settings.Converters.Add(new LocalObjectJsonConverter(Binder));
                settings.TypeNameHandling = TypeNameHandling.Objects;
                return settings;
            }
        }
    }
}
