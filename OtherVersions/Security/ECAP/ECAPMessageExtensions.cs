/*
 * Pulls exactly one element of a requested type out of a message or any object sequence, throwing
 * SecurityProtocolException when none matches.
 */
using System.Linq;
using Security.ECAP.Messages;

namespace Security.ECAP
{
	internal static class ECAPMessageExtensions
	{
		public static T GetElement<T>(this Message m)
		{
			return GetElement<T>(m.Elements);
		}

		public static T GetElement<T>(this System.Collections.Generic.IEnumerable<object> m)
		{
			System.Collections.Generic.IEnumerable<T> IEnumerable = from o in m 
				where o is T 
				select (T)o;
			if (!IEnumerable.Any())
			{
				throw new Security.Exceptions.SecurityProtocolException("message [" + m.GetType().Name + "] does not contain required element [" + typeof(T).Name + "].");
			}
			// Two or more matches also fail, so a duplicated element is never silently reduced to
			// one.
			if (IEnumerable.Count() > 1)
			{
				throw new Security.Exceptions.SecurityProtocolException("message [" + m.GetType().Name + "] contains multiple [" + typeof(T).Name + "] elements.");
			}
			return IEnumerable.First();
		}
	}
}
