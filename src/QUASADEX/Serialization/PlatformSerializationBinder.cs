/*
 * Abstract SerializationBinder base with only a protected empty constructor, so instances come
 * only from subclasses; it adds no behaviour of its own.
 */
using System.Runtime.Serialization;
using QUASADEX.StereoTypes;
using QUASADEX.Commands;
using QUASADEX.RuntimeTypes;
using static QUASADEX.Converter.CommonConverters;
using Common;
using QUASADEX.Serialization.Binary.Abstract;

namespace QUASADEX.Serialization
{
    /// <summary>
    /// abstract class
    /// </summary>
    internal abstract class PlatformSerializationBinder : SerializationBinder
    {
        protected PlatformSerializationBinder()
        {
        }
    }
}
