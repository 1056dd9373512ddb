using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QUASADEX.Interfaces.Security;
using QUASADEX.Operations;
using QUASADEX.Serialization;
using PM = Security.Interfaces.Passwords;
using System.Security.Cryptography;

namespace QUASADEX.Security.Abstract
{
	/// <summary>
	/// abstract class for the password operations.
	/// </summary>
	internal abstract class PasswordOperation : StandardOperation
	{
		#region constructors

		/// <summary>
		/// constructs the password operation.
		/// </summary>
		/// <param name="ec">the execution context.</param>
		/// <param name="journal">the optional journal.</param>
		public PasswordOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
		}
		#endregion

		#region protected methods

		/// <summary>
		/// protects the given bytes.
		/// </summary>
		/// <param name="input">the input bytes.</param>
		/// <param name="machine">a value that specifies that protection should be machine local.</param>
		/// <returns>the protected data.</returns>
		protected Stream PlatformProtect(byte[] input, bool machine)
		{
			// No extra entropy is passed, so any process in the same scope (the same user, or the
			// whole machine when machine is true) can unprotect the result.
			return new MemoryStream(ProtectedData.Protect(input, null, machine ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser));
		}

		/// <summary>
		/// unprotects the given package.
		/// </summary>
		/// <param name="input">the input.</param>
		/// <param name="machine">the machine.</param>
		/// <returns>the unprotected data.</returns>
		protected byte[] PlatformUnprotect(Stream input, bool machine)
		{
			// The stream is copied into a buffer first because ProtectedData works only on a
			// complete byte array.
			using (var ms = new MemoryStream())
			{
				input.CopyTo(ms);
				var data = ms.ToArray();
				// The scope must match the one used by PlatformProtect; unprotecting with a
				// different scope or under a different user throws a CryptographicException.
				return ProtectedData.Unprotect(data, null, machine ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser);
			}
		}

		#endregion
	}
}
