/*
 * Declares reading the StereoType of an object, with nothrow defaulting to false, and filtering
 * object sequences by either a StereoType value or a System.Type.
 */
using System;
using System.Collections.Generic;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface IStereoTypeConverter
    {
        StereoType GetStereoType(object argument, bool nothrow = false);

        IEnumerable<object> FilterByStereoType(IEnumerable<object> arguments, StereoType kind);

        IEnumerable<object> FilterByStereoType(IEnumerable<object> arguments, Type kindtype);
    }
}
