/*
 * Top-level definition built from either a class type or a key, both passed to the base.
 */
#region using

using System;

#endregion

namespace Common.ParserFramework.Syntax.Definitions {
	internal class MainDefinition : Definition {

		public MainDefinition(Type classtype)
			: base(classtype) {
		}

		public MainDefinition(string key)
			: base(key) {
		}

	} // class

} // ns
