using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace Serialization.MicroData
{
	/// <summary>
	///		Provide a container for a MicroData description along with
	///		extra fields for structured processing.
	/// </summary>
	public class MicroDataElement
	{
		/// <summary>
		/// The scope's itemtype value, copied as read from the source attribute.
		/// </summary>
		public string itemtype;
		public MicroDataProperty[] Properties;
		public string ResourceIdentifier;
		public string Title;
		public string SubTitle;
	}
	/// <summary>
	///		Allow a MicroData element to perform a <c>ToString</c> which
	///		prints out a description of the contents.
	/// </summary>
	public static class MicroDataExtensions
	{
		/// <summary>
		///		Provide a debug description of this instance.
		/// </summary>
		/// <returns>Return a buffer containing a debug description.</returns>
		public static String ToDebugString(this MicroDataElement md)
		{
			StringBuilder result = new StringBuilder();
			result.AppendLine(md.itemtype);
			ToDebugStringRecurse(result, 0, md);

			return result.ToString();
		}
		private static void ToDebugStringRecurse(StringBuilder result, int depth, MicroDataElement md)
		{
			// Each nesting level indents two spaces, so depth 2 gives four leading spaces.
			var cur = new String(' ', 2 * depth);
			foreach (var prop in md.Properties)
			{
				// Padding to 36 characters lines values up in a column unless the name is longer.
				result.Append((cur + " " + prop.itemprop).PadRight(36));
				var p = prop.item;
				// A nested item takes precedence over text; a property with neither prints only
				// its padded name with no line break.
				if (p != null)
				{
					result.Append(cur + "[" + p.itemtype + "]");
					result.AppendLine();
					ToDebugStringRecurse(result, depth + 1, p);
				}
				else if (prop.text != null)
				{
					result.Append(prop.text);
					result.AppendLine();
				}
			}
		}
	}
}
