/*
 * Finds the CubeMethod for a request message by its exact runtime type, using a static table that
 * the static constructor fills once before first use. A type not in the table, including a
 * subclass of a listed request type, raises an ArgumentException with code E2143-16. A null
 * argument fails at GetType with a NullReferenceException before the lookup.
 */
using Cube.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

using Cube.Interface.Network;
using Cube.Interface.Messages;

namespace Cube.Converters
{
    /* -----------------------------------------------------------------------
     *  CubeMethodConverter class
     * -----------------------------------------------------------------------
     * <summary>
     * Provides the [CubeMethod] conversion from the request message
     * classes.</summary>
     * ---------------------------------------------------------------------*/
    public static class CubeMethodConverter
    {
        /* ---------------------------------------------------------------------
         *  ConvertFromMessage
         * -------------------------------------------------------------------*/
        public static CubeMethod ConvertFromMessage(IMessage argument)
        {
            CubeMethod ret;
            // The lookup key is the exact runtime type, so inheritance is not considered.
            if (!_typemap.TryGetValue(argument.GetType(), out ret))
                throw new ArgumentException("E2143-16: message [" + argument + "] has no associated [CubeMethod].");

            return ret;
        }

        /// <summary>
        /// The field initializer runs before the static constructor body, so the dictionary already
        /// exists when the entries are added.
        /// </summary>
        private static Dictionary<Type, CubeMethod> _typemap = new Dictionary<Type, CubeMethod>();
        static CubeMethodConverter()
        {
            // Dictionary.Add throws on a repeated key, so each request type can appear only once
            // in this table.
            _typemap.Add(typeof(PutRequest), CubeMethod.PUT);
            _typemap.Add(typeof(GetRequest), CubeMethod.GET);
            _typemap.Add(typeof(HeadRequest), CubeMethod.HEAD);
            _typemap.Add(typeof(AttachRequest), CubeMethod.ATTACH);
            _typemap.Add(typeof(DetachRequest), CubeMethod.DETACH);
            _typemap.Add(typeof(QueryRequest), CubeMethod.QUERY);
            _typemap.Add(typeof(SubscribeRequest), CubeMethod.SUBSCRIBE);
            _typemap.Add(typeof(RetainRequest), CubeMethod.RETAIN);
            _typemap.Add(typeof(StatusRequest), CubeMethod.STATUS);
            _typemap.Add(typeof(ExportRequest), CubeMethod.EXPORT);
            _typemap.Add(typeof(NotifyRequest), CubeMethod.NOTIFY);
        }
    }
}
