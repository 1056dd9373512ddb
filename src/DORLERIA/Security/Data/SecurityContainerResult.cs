/*
 * Pairs a container name with a container kind, both plain strings.
 */
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;

#nullable disable
namespace DORLERIA.Security.Data
{
	public class SecurityContainerResult
	{
		public string Name;
		public string ContainerKind;
}}
