namespace QUASADEX.Extensions
{
	using QUASADEX.Interfaces;
	using QUASADEX.StereoTypes.Privileges;
	using QUASADEX.Commands.Security;

	/// <summary>
	/// Provides access to context privileges.
	/// </summary>
	public class AccessControlContextCheck
	{
		private readonly IExecutionContext _ec;

		/// <summary>
		/// Initialize a new instance.
		/// </summary>
		/// <param name="ec">The execution context this accessor refers to.</param>
		/// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="ec"/> is null reference.</exception>
		public AccessControlContextCheck(IExecutionContext ec)
		{
			// A null context is rejected here so later checks never need a null test.
			_ec = ec ?? throw new System.ArgumentNullException();
		}

		/// <summary>
		/// Indicates that the specified privilege is granted for the associated execution context.
		/// </summary>
		/// <param name="intent">The privilege stereo type that is required.</param>
		/// <returns><b>True</b> if the privilege is granted, otherwise <b>False</b>.</returns>
		public bool IsPrivilegeGranted(PrivilegeStereoType intent)
		{
			// The result depends only on whether the caller holds the SupervisorAccess role.
			return _ec.IsCallerInRole(typeof(SupervisorAccess));
		}
	}
}
