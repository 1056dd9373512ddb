/*
 * Prefix holding a list of candidate types, under the tag "?" with object as its type.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;

using Common.Tokens;

#endregion

namespace Common.ParserFramework.Syntax.Prefixes {

	internal class DispatcherPrefix : Prefix {

		private readonly Type[] _types;

		/// <summary>
		/// Wraps the stored array in a new TypeCollection on each read; the serializer writes these
		/// types.
		/// </summary>
		public override TypeCollection PredicateTypes => new TypeCollection(_types);
		public Type[] Types => _types;

		public DispatcherPrefix(IEnumerable<Type> types) :
			base("?", typeof(object)) {
			this._types = types.ToArray();
		}

	} // class

} // ns
