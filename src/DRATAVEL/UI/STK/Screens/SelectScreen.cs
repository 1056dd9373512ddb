/*
 * Numbered-choice screen: the body is built from the option texts, and the 1-based number the user
 * picks maps back to a 0-based index and an optional value.
 */
using System.Text;

using DRATAVEL.UI.STK.Abstract;

namespace DRATAVEL.UI.STK.Screens
{
	///-------------------------------------------------------------------

	internal class SelectScreen : StkScreen
	{
		public string[] Options { get; }

		public string[] Values { get; }

		///------------------------------------------------

		public SelectScreen (string name, string header, string[] options, string[] values = null) : 
			base (name, header, BuildBody (options))
		{
			Options = options;
			Values = values;
		}

		///------------------------------------------------

		public string GetValue (int selection)
		{
			string value = null;

			// Yields null when no values were given or the index is out of range, e.g. selection 3
			// with two values.
			if (Values != null && 0 <= selection && selection < Values.Length)
			{
				value = Values [selection];
			}

			return value;
		}

		///------------------------------------------------

		private static string BuildBody (string[] options)
		{
			var body = new StringBuilder();

			// Options are numbered from 1: ["Yes","No"] gives the lines "1) Yes" and "2) No".
			for (int ii = 0; ii < options.Length; ++ii)
			{
				// NOTE: assumes terminal/console context.
				
				body.AppendLine (((ii + 1).ToString() + ") " + options [ii]));
			}

			return body.ToString();
		}
	}

	///////////////////////////////////////////////////////////////////
}
