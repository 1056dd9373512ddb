/*
 * Json.NET converter that CRSerializer adds to the settings of each binder entry. It handles
 * concrete reference types that the binder does not serialize, plus binary identifiers. WriteJson
 * swaps such a value for an object the type-set can carry, warning or throwing where needed, then
 * serializes the swapped object through the same serializer. A swapped object that is itself
 * outside the set therefore comes back to this converter. ReadJson only reconstructs binary
 * identifiers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Reflection;
using QUASADEX.RuntimeTypes;
using static QUASADEX.Converter.CommonConverters;
using Common;
using Common.Tokens;
using QUASADEX.Commands;
using QUASADEX.StereoTypes;
using QUASADEX.ContentTypes;
using QUASADEX.Extensions;
using QUASADEX.Exceptions;
using QUASADEX.Serialization.Binary;

namespace QUASADEX.Serialization
{
    /// <summary>
    /// Called when an object is not a known command or declared type.
    /// </summary>
    internal class LocalObjectJsonConverter : JsonConverter
    {
        private CRSerializationBinder _binder;

        /// <summary>
        /// Diagnostic access to the serialization type-set.
        /// </summary>
        private object TypeSet => this._binder.TypeSet;

        public LocalObjectJsonConverter(CRSerializationBinder binder)
        {
            _binder = binder;
        }

        /// <summary>
        /// Report a warning.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="data"></param>
        private void Warning(string message, params object[] data)
        {
            Log.CreateWarning().WithHeader(message).WithStackTrace().WithData(data).Submit();
        }

     
        /// <summary>
        /// Can the converter be used?
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public override bool CanConvert(Type t)
        {
            // Strings, object, abstract types, arrays, collections, type references and value
            // types are left to Json.NET's default handling.
            if (typeof(string).IsAssignableFrom(t) ||
                t == typeof(Object) ||
                t == typeof(string) ||
                t.IsAbstract || // Only handle concrete types...
                t.IsArray ||
                typeof(IEnumerable).IsAssignableFrom(t) ||
                typeof(RuntimeTypeReference).IsAssignableFrom(t) ||
                t.IsValueType)
            {
                return false;
            }
            // Binary identifiers are claimed even when the binder could serialize them, so they
            // are always written in the JSON form with three encodings.
            if (typeof(BinaryIdentifier).IsAssignableFrom(t))
            {
                return true;
            }
            return !this._binder.IsSerializable(t);
        }

        /// <summary>
        /// Object reader.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="serializer"></param>
        /// <exception cref="NotSupportedException"></exception>
        /// <returns></returns>
        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            if (typeof(QUASADEX.Commands.BinaryIdentifier).IsAssignableFrom(objectType))
            {
                var jbi = serializer.Deserialize<JsonBinaryIdentifier>(reader);
                // Only B64Value is read back, and a null object or a null B64Value gives null. The
                // result is a SessionIdentifier, which matches CRSerializer.ReadObject.
                return jbi?.B64Value == null ? null : new SessionIdentifier(Convert.FromBase64String(jbi.B64Value));
            }
            throw new NotSupportedException(
                $"E2051-36: at [ReadJson] unable to read [{objectType}].");
        }

        /// <summary>
        /// Write and object.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        /// <param name="serializer"></param>
        public override void WriteJson(JsonWriter writer, Object value,
            JsonSerializer serializer)
        {
            object o;
            if (value is Type type)
            {
                o = new PartialTypeReference(type);
            }
            else if (value is Token token)
            {
                o = token.Value;
            }
            else if (value is BinaryIdentifier binid)
            {
                o = new JsonBinaryIdentifier
                {
                    B64Value = Convert.ToBase64String(binid.Data),
                    P20Value = DigestFormatter.To20String(binid.Data),
                    P7Value = DigestFormatter.To7String(binid.Data)
                };
            }
            else if (value is ContentType sc && _binder.IsSerializable(typeof(ContentType)) && !(value is UnspecifiedContentType))
            {
                // This branch runs only when ContentType itself is in the type-set, and it keeps
                // the MIME type from GetMimeType.
                o = new UnspecifiedContentType(null, sc.GetMimeType());
                Warning($"W2163-25: JSON content-type [{value}] not in typeset [{TypeSet}], using [UnspecifiedContentType].");
            }
            else if (value is StereoType st)
            {
                // Reaching this point with an UnknownStereoType means CanConvert found that type
                // outside the set as well. The exception stops the substitution from recursing.
                if (value is UnknownStereoType)
                {
                    throw new InvalidOperationException(
                        $"E2151-11: JSON: type-set [{TypeSet}] does not contain [UnknownStereoType].");
                }
                Warning($"W2151-12: JSON stereo-type [{value}] not in type-set [{TypeSet}], using [UnknownStereoType].");
                o = new UnknownStereoType
                {
                    TypeName = value.GetType().FullName
                };
            }
            else if (value is ObjectReference)
            {
                throw new ArgumentException(
                    $"E2171-02: cannot serialize [ObjectReference], did you miss to include that type?");
            }
            else if (value is ICommandBase)
            {
                throw new ArgumentException(
                    $"E2171-03: type [{value}] is a command, but the current context [{TypeSet}] cannot serialize it; did you install the right platform?");
            }
            else if (value is ContentType ct && !(ct is UnspecifiedContentType))
            {
                Warning(
                    $"W3685-03: type [{value}] is a [ContentType] but not part of the command set; passing as unspecified.");
                // This branch is reached when ContentType is not in the set; unlike the branch
                // above, it does not keep the MIME type.
                o = new QUASADEX.ContentTypes.UnspecifiedContentType();
            }
            else if (TargetSerializationContext.Current != null)
            {
                // Any other object becomes a reference created by the current
                // TargetSerializationContext.
                o = TargetSerializationContext.Current.CreateReference(value);
            }
            else
            {
                throw new SerializerException($"E2107-02: no [TargetSerializationContext] to reference [{value.GetType().FullName}].");
            }


            // The replacement goes through the same serializer and its converters, including this
            // one.
            serializer.Serialize(writer, o);
        }
    }
}
