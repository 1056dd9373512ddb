/*
 * A named group whose name is set once in the constructor and read through GroupName. Its member
 * list is always empty, and its kind is reported as the built-in group stereotype.
 */
using System.Collections.Generic;

using Common;
using QUASADEX.Commands.Identity;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes.Security;

using QUASADEX.Identity.Abstract;

namespace QUASADEX.Identity.Groups
{
	internal class BuiltInGroupHandle : GroupHandle, IGroupHandleWithName
	{
		#region Properties
		/// <summary>
		/// A new empty array is created on every read, so callers never share or change a stored
		/// list.
		/// </summary>
		public override IEnumerable<IPrincipalHandle> Members { get { return new IPrincipalHandle[0]; } }

		public string GroupName { get { return _name; } }
		#endregion

		#region Constructors
		public BuiltInGroupHandle(IExecutionTarget et, string name) : base(et)
		{
			_name = name;
		}
		#endregion

		public override StereoType GetKind() { return new BuiltInGroupStereoType(); }

		#region Fields
		private readonly string _name;
		#endregion
	}
}
