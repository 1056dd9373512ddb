/*
 * Carries one untyped Origin value as parameter data.
 */
using System;

namespace QUASADEX.Security.Abstract
{
	class ServicePermissionCheckParameters
	{
		public Object Origin;
	}
}
