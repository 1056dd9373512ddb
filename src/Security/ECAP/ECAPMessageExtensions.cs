/*
 * Fetches exactly one element of a requested type from a message or element sequence, and throws a
 * protocol exception when there are none or several.
 */
using System.Collections.Generic;
using System.Linq;

using Security.ECAP.Messages;
using Security.Exceptions;

namespace Security.ECAP
{
    /// <summary>
    /// Extensions for ECAP protocol messages.
    /// </summary>
    static class ECAPMessageExtensions
    {
        public static T GetElement<T>(this Message m)
        {
            return m.Elements.GetElement<T>();
        }

        public static T GetElement<T>(this IEnumerable<object> m)
        {
            // OfType is deferred, so Any, Count and First each enumerate the source again.
            IEnumerable<T> t = m.OfType<T>();

            if (!t.Any())
            {
                // For the Message overload, this reports the runtime type of the element sequence.
                throw new SecurityProtocolException("message [" + m.GetType().Name + "] does not contain required element [" + typeof(T).Name + "].");
            }

            if (t.Count() > 1)
            {
                throw new SecurityProtocolException("message [" + m.GetType().Name + "] contains multiple [" + typeof(T).Name + "] elements.");
            }

            return t.First();
        }
    }
}
