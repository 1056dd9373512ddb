/*
 * Declares resolving an argument to a System.Type or a System.Reflection.Assembly within an
 * IExecutionContext.
 */
using System;
using System.Reflection;

using QUASADEX.Commands;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface IRuntimeTypeConverter
    {
        Type ConvertToRuntimeType(IExecutionContext ec, object argument);

        Assembly ConvertToAssembly(IExecutionContext ec, object argument);
    }
}
