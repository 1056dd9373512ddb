/*
 * Console form of the device: Display draws a separator, the optional header and the body, then,
 * depending on the option bits, loops reading keystrokes or lines and raising KeyInput for each
 * until a listener marks one handled. Header and body output is serialized through the shared
 * writer's SyncRoot.
 */
using System;
using System.Threading.Tasks;


using Common;

using DRATAVEL.UI.STK.Devices;

namespace DRATAVEL.UI.STK
{
	///-------------------------------------------------------------------

	public class StkConsoleDevice : IStkDevice
	{
		/// <summary>
		/// Static, so every instance writes through one writer and locks on the same SyncRoot.
		/// </summary>
		public static ConsoleWriter Writer = new ConsoleWriter (false);

		///------------------------------------------------

		public event StkKeyInputEventHandler KeyInput;

		///------------------------------------------------

		public override string ToString() => GetType().Name;

		/// <summary>
		/// Calls are removed unless VERBOSE is defined, so they cost nothing in other builds.
		/// </summary>
		[System.Diagnostics.Conditional ("VERBOSE")]
		private void Trace (string message)
		{
			Log.CreateDebug().WithHeader ("[{0,-30}] {1}", 
				this, message).Submit();
		}

		///------------------------------------------------

		public async Task Display (string text, string header, int options = 0)
		{
			Writer.WriteLine (new string ('_', 60));
			Render (header, text);

			// Bit 1 is checked first: options 3 behaves like 1 and reads keystrokes only.
			if (1 == (1 & options))
			{
				StkKeyInputEventArgs ea;
				do
				{
					// Each keystroke gets a fresh args object, and the loop ends only when a
					// listener sets WasHandled on it.
					var keyinfo = await ReadKeystrokeAsync();
					ea = new StkKeyInputEventArgs (keyinfo.KeyChar);
					KeyInput?.Invoke (this, ea);
				}
				while (!ea.WasHandled);
			}
			else
			if (2 == (2 & options))
			{
				StkKeyInputEventArgs ea;
				do
				{
					Console.Write ("> ");
					// ReadLine returns null at end of input, and that null is passed on as the
					// key.
					var input = Console.ReadLine();
					Console.WriteLine();
					ea = new StkKeyInputEventArgs (input);
					KeyInput?.Invoke (this, ea);
				}
				while (!ea.WasHandled);
			}

			Writer.WriteLine (new string ('_', 60));
		}

		///------------------------------------------------

		private static async Task<ConsoleKeyInfo> ReadKeystrokeAsync()
		{
			while (true)
			{
				// Polls every 100 ms rather than blocking in ReadKey, so no thread is held while
				// waiting for a key.
				if (Console.KeyAvailable)
				{
					return Console.ReadKey (true);
				}

				await Task.Delay (100);

			}
		}

		///------------------------------------------------

		private void Render (string header, string body)
		{
			lock (Writer.SyncRoot)
			{
				if (header != null)
				{
					Writer.SetColor (ConsoleColor.White);
					Writer.WriteLine (header);
					Writer.ClearColor();
				}

				if (body != null)
				{
					// A blank line separates header from body only when both are present.
					if (header != null) Writer.WriteLine();
					Writer.WriteLine (body);
				}
			}
		}
	}

	///////////////////////////////////////////////////////////////////
}
