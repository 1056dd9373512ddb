/*
 * Builds an StkFlow by loading its XML from a named embedded resource.
 */
using System.Reflection;

using Common;

namespace DRATAVEL.UI.STK
{
	///-------------------------------------------------------------------

	public class StkFactory
	{

		///------------------------------------------------
		/// assumes flow definition in embedded resource

		public static StkFlow LoadFromResource (string resname, Assembly assembly = null)
		{
			// Without an explicit assembly, the resource is looked up in the assembly that called
			// this method.
			assembly = assembly ?? Assembly.GetCallingAssembly();

			var flow = default (StkFlow);

			using (var source = assembly.GetResourceStream (resname))
			{
				flow = new StkFlow();
				flow.Load (source);
			}

			return flow;
		}
	}

	///////////////////////////////////////////////////////////////////
}
