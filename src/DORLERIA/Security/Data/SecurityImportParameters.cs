using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using DORLERIA.Security;
using Common;
using Security;

namespace DORLERIA.Security.Data
{
	///<summary>SecurityImportParameters - Gets/sets information used for the transparent acquisition of a credential.</summary>
	public class SecurityImportParameters 
	{
		/// <summary>
		/// Raw credential bytes and their password; both fields stay null until assigned.
		/// </summary>
		public byte[] Content;
		public string Password;
}}
