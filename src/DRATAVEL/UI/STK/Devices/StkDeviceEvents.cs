/*
 * Carries one keystroke or one typed line from a device to its listeners, and lets a listener mark
 * it handled so the device stops asking for more input.
 */
using System;

namespace DRATAVEL.UI.STK.Devices
{
	///-------------------------------------------------------------------

	public delegate void StkKeyInputEventHandler (object sender, StkKeyInputEventArgs args);

	///------------------------------------------------

	public class StkKeyInputEventArgs : EventArgs
	{
		public string Key { get; }

		public bool WasHandled { get; set; }

		///------------------------------------------------

		public StkKeyInputEventArgs (char key)
		{
			// A single character becomes a one-character string, so keystrokes and typed lines are
			// compared the same way.
			Key = new string (key, 1);
		}

		public StkKeyInputEventArgs (string text)
		{
			Key = text;
		}
	}

	///////////////////////////////////////////////////////////////////
}
