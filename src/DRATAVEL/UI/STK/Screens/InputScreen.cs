/*
 * Prompt screen whose completion comes from one typed line, which the executive stores as the
 * result text.
 */
using DRATAVEL.UI.STK.Abstract;

namespace DRATAVEL.UI.STK.Screens
{
	///-------------------------------------------------------------------

	internal class InputScreen : StkScreen
	{
		public InputScreen (string name, string header, string body) : 
			base (name, header, body)
		{
		}

		
	}

	///////////////////////////////////////////////////////////////////
}
