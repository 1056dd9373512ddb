/*
 * Declares conversion in both directions between objects and ObjectReference values.
 * ToObjectReference builds a reference from an object given an IExecutionTarget, and
 * FromObjectReference and ConvertObjectReferenceToValue go back to a value using an
 * IExecutionContext.
 */
using System;

using QUASADEX.Commands;
using QUASADEX.RuntimeTypes;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface IObjectReferenceConverter
    {
        object FromObjectReference(QUASADEX.IExecutionContext ec, object argument);

        ObjectReference ToObjectReference(global::QUASADEX.IExecutionTarget et, object obj);

        object ConvertObjectReferenceToValue(IExecutionContext ec, ObjectReference obref);
    }
}
