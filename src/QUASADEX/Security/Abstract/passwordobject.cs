using System;
using Security.Interfaces;
using Security.Interfaces.Passwords;
using QUASADEX.Interfaces;
using System.Security;

namespace QUASADEX.Security.Abstract
{
	/// <summary>
	/// base class for password objects.
	/// </summary>
	internal abstract class PasswordObject : IPasswordHandle
	{
		#region public properties

		/// <summary>
		/// a value that indicates the operation failed.
		/// </summary>
		public Exception Error { get; protected set; }
		#endregion

		#region constructors

		/// <summary>
		/// constructs the password handle.
		/// </summary>
		protected PasswordObject()
		{
		}

		#endregion

		#region public methods
			
		/// <summary>
		/// compares the given password.
		/// </summary>
		/// <param name="password">the password.</param>
		/// <returns>a value that indicates whether it matched.</returns>
		public abstract bool ComparePassword(IPasswordKeyHandle password);

		/// <summary>
		/// gets the plain text password value.
		/// </summary>
		/// <param name="password">the plain text password.</param>
		/// <returns>a value that indicates whether the plain text was available.</returns>
		public abstract bool GetPlainText(out string password);
		#endregion
	}
}
