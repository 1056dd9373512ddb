/*
 * Treats an assembly file name as an application assembly only when it ends in ".dll".
 */
using System;

namespace QUASADEX.Configuration
{
	public static class DefaultObjectFactoryAssemblyFilter
	{
		public static bool ApplicationAssemblies(string name)
		{
			// Case is ignored, so "Core.DLL" passes; a null name throws.
			return name.EndsWith(".dll",StringComparison.InvariantCultureIgnoreCase);
		}
	}
}
