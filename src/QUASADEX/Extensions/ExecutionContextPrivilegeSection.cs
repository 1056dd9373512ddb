namespace QUASADEX.Extensions
{
	using System;

	using QUASADEX.Interfaces;
	using QUASADEX.Commands.Security;

	/// <summary>
	/// Provides a scope with execution context privileges.
	/// </summary>
	public class ExecutionContextPrivilegeSection : IDisposable
	{
		private readonly IContextPrivilege _ec;
		private AccessRole _toremove;

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="ec">The execution context for which to add the privileges.</param>
		/// <param name="role">The role object reference.</param>
		public ExecutionContextPrivilegeSection(IExecutionContext ec, AccessRole role)
		{
			// The cast throws when the context does not implement IContextPrivilege.
			_ec = (IContextPrivilege) ec;

			// The role is remembered only when AddPrivilege reports that it added it, so Dispose
			// never removes a privilege that was already held.
			if (_ec.AddPrivilege(role))
			{
				_toremove = role;
			}
		}

		/// <summary>
		/// Removes the privileges added by this section.
		/// </summary>
		public void Dispose()
		{
			if (_toremove != null)
			{
				_ec.RemovePrivilege(_toremove);
				// Clearing the role makes a second Dispose do nothing.
				_toremove = null;
			}
		}
	}
}
