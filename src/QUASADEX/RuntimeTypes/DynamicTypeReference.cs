/*
 * Runtime type reference that wraps an actual System.Type. The constructor throws
 * ArgumentNullException for null.
 */
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using System;
using Common;

namespace QUASADEX.RuntimeTypes
{
    public class DynamicTypeReference : RuntimeTypeReference
    {
        public Type Type { get; }

        public DynamicTypeReference(Type type)
        {
            Type = type ?? throw new ArgumentNullException();
        }
    }
}
