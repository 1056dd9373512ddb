/*
 * An XML document that holds a screen flow and turns each element under its root into a screen,
 * keyed by that element's id attribute. The map is built lazily on the first read of ScreenMap, so
 * content errors surface then rather than at load time. The child elements of each screen element
 * decide its type: display, input or select, and a select screen reads its option children into
 * texts and values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using DRATAVEL.UI.STK.Abstract;
using DRATAVEL.UI.STK.Screens;

using Common;

using StkScreen = DRATAVEL.UI.STK.Abstract.StkScreen;

namespace DRATAVEL.UI.STK
{
    ///-------------------------------------------------------------------

	public class StkFlow : XmlDocument
	{
        /// <summary>
        /// Pairs an option's raw text with its value attribute before they are split into the
        /// SelectScreen arrays.
        /// </summary>
        private class OptionElement
        {
            public string Value;
            public string Content;

            public OptionElement (string content, string value)
            {
                Value = value;
                Content = content;
            }
        }

        ///------------------------------------------------

        private Lazy<Dictionary<string, StkScreen>> _screenmap;

		///------------------------------------------------

		internal Dictionary<string, StkScreen> ScreenMap => _screenmap.Value;

		///------------------------------------------------

		public StkFlow()
		{
			InvalidateScreenMap();
		}

		///------------------------------------------------

		private void InvalidateScreenMap()
		{
			// Replacing the Lazy drops any built map; the next ScreenMap read rebuilds it from the
			// current document.
			_screenmap = new Lazy<Dictionary<string, StkScreen>> (ValidateScreenMap);
		}

		///------------------------------------------------

		private Dictionary<string, StkScreen> ValidateScreenMap()
		{
			var map = new Dictionary<string, StkScreen>();

			var scrchilds = DocumentElement.ChildNodes.OfType <XmlElement>();

			foreach (var scrchild in scrchilds)
			{
				var screen = ValidateScreen (scrchild);

				if (screen != null)
				{
					// A later screen with the same id overwrites an earlier one; elements that
					// yield no screen are skipped.
					map[screen.Name] = screen;
				}
			}

			return map;
		}

		///------------------------------------------------

		private StkScreen ValidateScreen (XmlElement screen)
		{
			var name = screen.GetAttribute ("id");
			var head = screen.GetAttribute ("header");

			StkScreen result = null;

			// When a screen has several children, the last one decides the screen; an unknown
			// child name throws and fails the whole map build.
			foreach (var child in screen.ChildNodes.OfType <XmlElement>())
			{
				switch (child.LocalName)
				{
					case "display":
						result = new DisplayScreen (name, NormalizeText (child.InnerText), head);
						break;
					case "input":
						result = new InputScreen (name, head, NormalizeText (child.InnerText));
						break;
					case "select":
						var optels = ValidateOptions (child);
						result = new SelectScreen (name, head,
							optels.Select (e => e.Content).ToArray(),
							optels.Select (e => e.Value).ToArray());
						break;
					default:
						throw new NotSupportedException ($"E4730-03: STK screen {child.LocalName.Quote()} was not supported.");
				}
			}
			return result;

		}

		private string NormalizeText (string text)
		{
			// Missing or whitespace-only text becomes null, so the console device renders no body
			// for it.
			if (string.IsNullOrWhiteSpace (text)) text = null; else text = text.Trim();
			return text;
		}

		///------------------------------------------------

		private IEnumerable<OptionElement> ValidateOptions (XmlElement select)
		{
			var options = select.ChildNodes.OfType <XmlElement>();

			foreach (var option in options)
			{
				if (option.LocalName != "option") continue;

				var ochild0 = option.InnerText;
				var ochild1 = NormalizeText (ochild0);

				if (ochild1 != null)
				{
					// The untrimmed text is kept for display; the trimmed copy is used only to
					// drop blank options.
					yield return new OptionElement (ochild0, option.GetAttribute ("value"));
				}
			}
		}
	}

	///////////////////////////////////////////////////////////////////
}
