using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;

namespace DORLERIA.Security.Data
{
	///<summary>SecurityExportParameters - Gets/sets information used for the transparent acquisition of a credential.</summary>
	public class SecurityExportParameters 
	{
		public string UserName;
		/// <summary>
		/// Typed as object, so any password representation can be stored.
		/// </summary>
		public object Password;
}}
