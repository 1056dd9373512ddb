using System;
using Common;
using QUASADEX.Commands.Security.Credentials;
using System.Collections.Generic;
using QUASADEX.Configuration.DataTypeSets;

namespace QUASADEX.Security.Configuration
 {
	 /// <summary>
	/// Credential data type set description
	/// </summary>
	internal class CredentialDataTypeSet : ICompositeTypeSet
	{
 		/// <summary>
 		/// Initializes a new instance of the CredentialDataTypeSet class
		/// </summary>
		public CredentialDataTypeSet()
		{
		}

 		/// <summary>
 		/// Gets the additional types
		/// </summary>
		/// <returns>The additional types</returns>
		public IEnumerable<Type> GetAdditionalTypes() => _types;
 
 		/// <summary>
 		/// Gets the types
		/// </summary>
		/// <returns>The types</returns>
		public IEnumerable<Type> GetTypes() => CompositeTypeSetHelper.GetAllTypes(this);
 
 		/// <summary>
 		/// Gets the type sets
		/// </summary>
		/// <returns>The type sets</returns>
		public IEnumerable<ITypeSet> GetTypeSets()
		{
			yield return new WellKnownServiceSpecifierTypeSet();
		}

		/// <summary>
		/// Types registered in addition to those of the nested type sets returned by GetTypeSets.
		/// </summary>
		private static readonly Type[] _types = new Type[]
		{
			typeof(QUASADEX.Commands.Security.Credentials.CredentialDescriptor),
		};
     }
 }
