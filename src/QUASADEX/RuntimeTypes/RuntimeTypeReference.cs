/*
 * Declares an empty abstract base for runtime type references and a type set that lists it
 * together with two derived reference types, yielded lazily in a fixed order.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.RuntimeTypes;
using Common;
using System;
using System.Collections.Generic;

namespace QUASADEX.RuntimeTypes
{
    [HtmlConverter("RuntimeTypeToHtmlConverter")]
    public abstract class RuntimeTypeReference
    {
        /// <summary>
        /// The protected constructor lets only derived classes create instances.
        /// </summary>
        protected RuntimeTypeReference()
        { 
        }
    }

    /// <summary>
    /// Lists the reference types the type set exposes; DynamicTypeReference is not among them.
    /// </summary>
    public class RuntimeTypeReferenceTypeSet : ITypeSet
    {
        public IEnumerable<Type> GetTypes()
        {
            yield return typeof(RuntimeTypeReference);
            yield return typeof(PartialTypeReference);
            yield return typeof(SourceCodeTypeReference);
        }
    }
}
