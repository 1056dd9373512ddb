/*
 * Fills in HtmlWriterBase's emit hooks by writing to an indented XmlWriter over the given stream;
 * text is escaped, raw text is written as is, and output may stay buffered until EmitFlush.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Common;
using Common.Html;

namespace Serialization.HTML
{
	internal class BrowserHtmlWriter: HtmlWriterBase, IBrowserHtmlWriter
	{
		#region Fields

		private readonly XmlWriter _writer;
		private int _depth;

		#endregion
		#region Constructor

		public BrowserHtmlWriter(Stream output)
		{
			_writer = XmlWriter.Create(output, new XmlWriterSettings { Indent = true });
			_depth = 0;
		}

		#endregion

		#region BrowserHtmlWriter

		protected override void EmitBeginElement(HtmlElement element)
		{
			_writer.WriteStartElement(element.TagName);
			foreach (KeyValuePair<string, string> kvp in element.Attributes) {
				_writer.WriteAttributeString(kvp.Key, kvp.Value ?? string.Empty);
			}
			_depth++;
		}

		protected override bool EmitEndElement(HtmlElement element)
		{
			_writer.WriteEndElement();
			// Reports when the outermost element closes: after opening html and body the depth is
			// 2, closing body gives 1 (false), and closing html gives 0 (true).
			return 0 == --_depth;
		}

		protected override void EmitFlush()
		{
			_writer.Flush();
		}

		protected override void EmitText(string text)
		{
			_writer.WriteString(text);
		}

		protected override void EmitRaw(string text)
		{
			_writer.WriteRaw(text);
		}

		#endregion
	}
}
