/*
 * Declares evaluating a RuntimeTypeReference to a System.Type within an IExecutionContext.
 */
using Common;
using QUASADEX.Commands;
using QUASADEX.RuntimeTypes;
using System;


namespace QUASADEX.Interfaces.Converter
{
    [ObjectFactory]
    public interface ITypeReferenceConverter
    {
        Type EvaluateTypeReference(IExecutionContext ec, RuntimeTypeReference argument);
    }
}
