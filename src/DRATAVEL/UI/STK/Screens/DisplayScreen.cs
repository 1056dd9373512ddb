/*
 * Text-only screen that waits for no input; its constructor takes text before header and passes
 * them to the base in header, body order.
 */
using DRATAVEL.UI.STK.Abstract;

namespace DRATAVEL.UI.STK.Screens
{
	///-------------------------------------------------------------------

	internal class DisplayScreen : StkScreen
	{
		public DisplayScreen (string name, string text, string header = null) : 
			base (name, header, text)
		{
		}
	}

	///////////////////////////////////////////////////////////////////
}
