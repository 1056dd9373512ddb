using System.Runtime.Serialization;
using QUASADEX.StereoTypes;
using QUASADEX.Commands;
using QUASADEX.RuntimeTypes;
using QUASADEX.Converter.CommonConverters;
using QUASADEX.Packages;
using Common;
using QUASADEX.Serialization.Binary.Abstract;
using QUASADEX.Serialization.Binary.Dynamic;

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
