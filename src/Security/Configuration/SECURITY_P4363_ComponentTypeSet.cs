/*
 * Lists three protection-related types in one private static array, with selected warnings
 * suppressed around it.
 */
#pragma warning disable CS1591, CS0612, CS3021
using System;

namespace Security.Configuration {

	internal class SECURITY_P4363_ComponentTypeSet {
		
		/// <summary>
		/// Entries are type references only; building the array creates no instances of these
		/// types.
		/// </summary>
		private static readonly Type[] _types = new Type[] {
			typeof(global::Security.P4363.ProtectionManager),
			typeof(global::Security.P4363.PasswordProtectionService),
			typeof(global::Security.P4363.PasswordCredential)
		};
	}

}

#pragma warning restore CS1591
