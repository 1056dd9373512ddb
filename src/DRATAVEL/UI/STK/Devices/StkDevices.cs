/*
 * Declares the contract a screen device must meet and the immutable screen record that the
 * executive passes to it.
 */
using System.Threading.Tasks;

namespace DRATAVEL.UI.STK.Devices
{
	///-------------------------------------------------------------------

	public interface IStkDevice
	{
		/// <summary>
		/// The console device reads options as bit flags: bit 1 waits for single keystrokes, bit 2
		/// for typed lines, and 0 only renders.
		/// </summary>
		Task Display (string text, string header, int options = 0);
		
		event StkKeyInputEventHandler KeyInput;
	}

	///------------------------------------------------
}

namespace DRATAVEL.UI.STK.Abstract
{
	///-------------------------------------------------------------------

    public class StkScreen
	{
		public string Name { get; }
		
		public string Header { get; }
		
		public string Body { get; }

		///------------------------------------------------

		public StkScreen (string name, string header, string body)
		{
			Name = name;
			Header = header;
			Body = body;
		}
	}

	///////////////////////////////////////////////////////////////////
}
