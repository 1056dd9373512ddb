using Common;
using Serialization.MicroData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using static System.Linq.Enumerable;

namespace Serialization.MicroData
{
	/// <summary>
	///		Provide a simple MicroData extractor that can walk a navigator and
	///		return a series of results.
	/// </summary>
	public class MicroDataExtractor
	{
		#region Operations - Buckets aggregate properties before emitting
		/// <summary>
		///		Provide weak typing for the value held inside a stack bucket item.
		/// </summary>
		protected abstract class Bucket
		{
			/// <summary>
			///		Provide a debug description of this instance.
			/// </summary>
			/// <returns>Return a buffer containing a debug description.</returns>
			public override String ToString() => GetType().Name;
		}
		/// <summary>
		///		Represent a scope in processing that holds a collection of properties.
		/// </summary>
		protected class ScopeBucket : Bucket
		{
			/// <summary>
			/// Lazy so the element is built once, on first access, after all properties have been
			/// collected; later additions to Properties would not appear in it.
			/// </summary>
			private readonly Lazy<MicroDataElement> _microdata;
			/// <summary>
			///		Return the type associated with this scope.
			/// </summary>
			public String ItemType
			{
				get;
			}
			/// <summary>
			///		Get or set the value associated with this scope.
			/// </summary>
			public String Title
			{
				get;
				set;
			}
			/// <summary>
			///		Get the value associated with this scope.
			/// </summary>
			public String SubTitle
			{
				get;
				set;
			}
			/// <summary>
			///		Get the value associated with this scope.
			/// </summary>
			public String ResourceIdentifier
			{
				get;
				set;
			}
			/// <summary>
			///		Get the resulting object.
			/// </summary>
			public MicroDataElement MicroData
			{
				get
				{
					return _microdata.Value;
				}
			}
			/// <summary>
			///		Return the properties accumulating for this type.
			/// </summary>
			public Dictionary<String, List<PropertyBucket>> Properties
			{
				get;
			}

			public ScopeBucket(String type)
			{
				ItemType = type;
				Properties = new Dictionary<String, List<PropertyBucket>>();
				// Building here instead of on Pop lets a parent and its child property share the
				// same MicroDataElement instance.
				_microdata = new Lazy<MicroDataElement>(() => CreateMicroDataElement(this));
			}
			public void AddChild(Bucket argument)
			{
				// Only property buckets are stored; any other bucket type is ignored.
				var bucket = argument as PropertyBucket;
				if (bucket != null)
				{
					List<PropertyBucket> buckets;
					// Properties with the same name are grouped under one key, keeping document
					// order within the group.
					if (!Properties.TryGetValue(bucket.Name, out buckets))
					{
						buckets = new List<PropertyBucket>();
						Properties.Add(bucket.Name, buckets);
					}
					buckets.Add(bucket);
					return;
				}
			}
			public void AddChildren(IEnumerable<Bucket> arguments)
			{
				foreach (var item in arguments)
				{
					AddChild(item);
				}
			}
		}
		protected class PropertyBucket : Bucket
		{
			/// <summary>
			///		Return the name of the property.
			/// </summary>
			public String Name
			{
				get;
			}
			/// <summary>
			///		Return the external html associated with the node.
			/// </summary>
			public String HtmlContent
			{
				get;
			}
			/// <summary>
			///		Return the text associated with the node.
			/// </summary>
			public String Text
			{
				get;
			}
			/// <summary>
			///		Return an item that can be used to process sub properties.
			/// </summary>
			public ScopeBucket Item
			{
				get;
			}

			public PropertyBucket(String name, String html, String text)
			{
				Name = name;
				HtmlContent = html;
				Text = text;
			}
			public PropertyBucket(String name, ScopeBucket item)
			{
				Name = name;
				Item = item;
			}
		}
		#endregion

		#region Members
		private readonly List<MicroDataElement> _results;
		private readonly Stack<Bucket> _stack;
		#endregion

		#region Properties
		/// <summary>
		///		Return the stack enumerator that holds the most recent container
		///		value.
		/// </summary>
		protected ScopeBucket Scope
		{
			get
			{
				// The stack enumerates from the top, so this is the innermost open scope, or null
				// when none is open.
				return _stack
					.OfType<ScopeBucket>()
					.FirstOrDefault();
			}
		}
		#endregion
		#region Constructor
		public MicroDataExtractor()
		{
			_results = new List<MicroDataElement>();
			_stack = new Stack<Bucket>();
		}
		#endregion

		#region Properties
		/// <summary>
		///		Return a value indicating if more information should be emitted
		///		to the output log.
		/// </summary>
		protected bool Verbose
		{
			get
			{
				return false;
			}
		}
		#endregion
		#region Operations
		/// <summary>
		///		Provide a debug description of this instance.
		/// </summary>
		/// <returns>Return a buffer containing a debug description.</returns>
		public override String ToString() => GetType().Name;
		/// <summary>
		///		Emit trace information.
		/// </summary>
		/// <param name="message">The message to emit.</param>
		protected void Trace(String message)
		{

			if (Verbose)
			{
				Log.CreateDebug()
					.WithHeader("[{0,-30}] {1}", this, message)
					.Submit();
			}
		}
		/// <summary>
		///		Emit a warning indication in a context friendly way.
		/// </summary>
		/// <param name="message">The message to emit.</param>
		protected void Warning(String message)
		{
			Log.CreateWarning()
				.WithHeader(message)
				.Submit();
		}
		/// <summary>
		///		Extract micro data from the source.
		/// </summary>
		/// <param name="argument">The argument to process.</param>
		/// <returns>Return a job to process the results.</returns>
		/// <exception cref="ArgumentException">The argument tim is not supported.</exception>
		public IEnumerable<MicroDataElement> Extract(object argument)
		{
			// Loops at most twice: an IXPathNavigable is turned into a navigator and then handled
			// on the next pass; anything else, including null, throws.
			for (; ; )
			{
				var navigator = argument as XPathNavigator;
				if (navigator != null)
				{
					ExtractNavigator(navigator);
					break;
				}
				var nav = argument as IXPathNavigable;
				if (nav != null)
				{
					argument = nav.CreateNavigator();
					continue;
				}
				throw new ArgumentException("E3410-07: microdata extractor argument [" + argument + "] was not accepted.");
			}
			// Results accumulate across calls, so reusing one extractor returns earlier elements
			// too.
			return _results;
		}
		/// <summary>
		///		<para>
		///			Extract results from the navigator.
		///		</para>
		/// </summary>
		/// <param name="navigator">The navigator to process.</param>
		/// <returns>Return the results.</returns>
		private void ExtractNavigator(XPathNavigator navigator)
		{
			// An element is processed as the root; otherwise, such as for a document node, only
			// its top-level element children are walked.
			if (navigator.NodeType == XPathNodeType.Element)
			{
				ExtractElement(0, navigator);
				return;
			}
			if (navigator.MoveToFirstChild())
			{
				do
				{
					switch (navigator.NodeType)
					{
						case XPathNodeType.Element:
							ExtractElement(0, navigator);
							break;
						default:
							break;
					}
				}
				while (navigator.MoveToNext());
			}
			return;
		}
		/// <summary>
		///		<para>
		///			Process an element node, which is a node describing
		///			the structure of a MicroData element stream.
		///		</para>
		/// </summary>
		/// <param name="depth">The current depth in the tree processing.</param>
		/// <param name="navigator">The navigator to process.</param>
		/// <returns>Return the results.</returns>
		private void ExtractElement(int depth, XPathNavigator navigator)
		{
			Contract.Assert(navigator.NodeType == XPathNodeType.Element);
			var iterator = navigator.Select("@*");
			var attributes = new Dictionary<String, String>();
			while (iterator.MoveNext())
			{
				var attribute = iterator.Current;
				Contract.Assert(attribute.NodeType == XPathNodeType.Attribute);
				// Keyed by local name, so a later attribute with the same local name in another
				// namespace overwrites an earlier one.
				attributes[attribute.LocalName] = attribute.Value;
			}
			var levels = 0;
			var value = String.Empty;
			var hasPushedScope = false;
			try
			{
				if (attributes.ContainsKey("itemscope"))
				{
					/*
					     * Construct a scope that aggregates properties.  As soon 
					     * as a scope is pushed it will receive the properties 
					     * generated for the scope.
					     */
					if (attributes.TryGetValue("itemtype", out value))
					{
						// Read before pushing, because after the push Scope returns the new scope
						// instead of its parent.
						var inner = Scope;
						// push the type onto the stack, and it will now route properties to it until it gets pops (see below).
						var scope = new ScopeBucket(value);
						Push(scope);
						// Counts the pushes so the finally block pops exactly those, even if a
						// child throws.
						levels++;
						scope.Title = ReadAttributeText(attributes, "title");
						scope.SubTitle = ReadAttributeText(attributes, "subtitle");
						scope.ResourceIdentifier = ReadAttributeText(attributes, "resource-identifier");
						if (attributes.TryGetValue("itemprop", out value))
						{
							if (inner != null)
							{
								// Nested itemprop: the scope becomes a property of its parent
								// instead of text of its own.
								inner.AddChild(new PropertyBucket(value, scope));
								hasPushedScope = true;
							}
						}
					}
					else
					{
						// no type leave the peice scrape but warn.
						Warning("W3411-06: microdata itemtype required, scope ignored.");
					}
				}
				// Runs when the element is not a nested scope attached to a parent, so a scope
				// without itemprop, or a top-level one, can still feed itemprop into the scope
				// that is now innermost.
				if (!hasPushedScope)
				{
					// check that the current navigator has a value (if its key then 
					// each depth level thereafter should have a it too, if not it
					// could be a mal-formed schema).
					var scope = Scope;
					if (scope != null && attributes.TryGetValue("itemprop", out value))
					{
						switch (value)
						{
							case "keywords":
								// Keywords are split on commas into one property per entry, so "a,
								// b" yields two properties named keywords.
								scope.AddChildren(CreateKeywordProperties(value, navigator));
								break;
							default:
								scope.AddChild(CreateDefaultProperty(value, navigator));
								break;
						}
					}
				}
				iterator = navigator.SelectChildren(XPathNodeType.Element);
				while (iterator.MoveNext())
				{
					// Depth is passed on but not otherwise used in this method.
					ExtractElement(depth + 2, iterator.Current);
				}
			}
			finally
			{
				// Popping emits each closed scope into the results, so inner scopes are added
				// before their parents.
				while (0 < levels--)
				{
					Pop();
				}
			}
		}
		private IEnumerable<Bucket> CreateKeywordProperties(String value, XPathNavigator navigator)
		{
			// Empty entries remain; "a,,b" yields a blank middle keyword.
			var arguments = this.EncodePropertyText(navigator).Split(',').Select(e => e.Trim());
			foreach (var argument in arguments)
			{
				yield return new PropertyBucket(value, null, argument);
			}
		}
		private PropertyBucket CreateDefaultProperty(String name, XPathNavigator navigator)
		{
			var html = this.EncodePropertyHtml(navigator);
			var text = this.EncodePropertyText(navigator);
			return new PropertyBucket(name, html, text);
		}
		/// <summary>
		///		Provide a method to read a attribute in this context.
		/// </summary>
		private String ReadAttributeText(Dictionary<string, string> attributes, string v)
		{
			string value;
			if (attributes.TryGetValue(v, out value) && !String.IsNullOrEmpty(value))
			{
				return value.Trim();
			}
			return null;
		}
		/// <summary>
		///		Translate the property into its text form.
		/// </summary>
		/// <param name="navigator">The navigator to process.</param>
		private String EncodePropertyText(XPathNavigator navigator)
		{
			var value = navigator.Value.Trim();
			// Collapses every run of whitespace into a single space, so "a\n  b" becomes "a b".
			value = new Regex(@"\s+").Replace(value, m => " "); ;
			// from: https://schema.org/docs/gs.html - 
			// if there is no content, see if the url or content attribute is used.
			if (String.IsNullOrEmpty(value))
			{
				var select = navigator.Select("@content|@href");
				// Takes the first non-empty content or href attribute, in document order.
				while (select.MoveNext() && String.IsNullOrEmpty(value))
				{
					value = select.Current.Value;
				}
			}
			return value;
		}
		/// <summary>
		///		Translate the property into its external HTML form.
		/// </summary>
		/// <param name="navigator">The navigator to process.</param>
		private String EncodePropertyHtml(XPathNavigator navigator)
		{
			var type = navigator.GetType();
			String value = null;
			// Matched by type name through reflection, so no compile-time reference to the HTML
			// library is needed.
			if (type.Name == "HtmlNodeNavigator")
			{
				var node = type.GetProperty("CurrentNode");
				object current;
				if (null != node
					&& null != (current = node.GetValue(navigator)))
				{
					// defer to the api rather than poke internals.
					var prop = current.GetType().GetProperty("OuterHtml");
					if (null != prop)
					{
						value = prop.GetValue(current) as String;
					}
				}
			}
			else
			{
				value = navigator.OuterXml;
			}
			// If reflection finds no node or OuterHtml, value is still null here and Replace
			// throws.
			value = new Regex(@"\s+").Replace(value, m => " "); ;
			return value;
		}
		/// <summary>
		///		Push the bucket onto the stack.
		/// </summary>
		/// <param name="bucket">The bucket to push.</param>
		private void Push(Bucket bucket)
		{
			_stack.Push(bucket);
		}
		private Bucket Pop()
		{
			// Peek then Pop; on an empty stack Peek throws before anything is removed.
			var value = _stack.Peek();
			_stack.Pop();
			var scope = value as ScopeBucket;
			if (scope != null)
			{
				Trace("*** " + scope.ItemType);
				foreach (var pair in scope.Properties)
				{
					Trace("  " + pair.Key.PadRight(20) + " = " + pair.Value.Select(e => e.Text).ToSeparatorList());
				}
				// Only scope buckets are added to the results; property buckets carry no output of
				// their own.
				AddResult(scope.MicroData);
			}
			return value;
		}
		private static MicroDataElement CreateMicroDataElement(ScopeBucket type)
		{

			var data = new MicroDataElement();
			data.itemtype = type.ItemType;
			data.Title = type.Title;
			data.SubTitle = type.SubTitle;
			data.ResourceIdentifier = type.ResourceIdentifier;
			// Properties come out grouped by name in the order the names were first seen.
			data.Properties = type.Properties.Values.SelectMany(CreateMicroDataProperties).ToArray();
			return data;
		}
		private static IEnumerable<MicroDataProperty> CreateMicroDataProperties(IEnumerable<PropertyBucket> arguments)
		{
			foreach (var property in arguments)
			{
				yield return new MicroDataProperty
				{
					outerhtml = property.HtmlContent,
					itemprop = property.Name,
					text = property.Text,
					item = property.Item?.MicroData
				};
			}
		}

		/// <summary>
		///		Add the specified value to the results collection.
		/// </summary>
		/// <param name="argument">The argument to add.</param>
		private void AddResult(MicroDataElement argument)
			=> _results.Add(argument);
		/// <summary>
		///		Cleanse a given node.
		/// </summary>
		/// <param name="g">The value to cleanse.</param>
		/// <param name="content">Return the content string.</param>
		/// <returns>Return a value indicating if the content is valid.</returns>
		private bool CleanseMicroDataContent(XmlElement g, out String content)
		{
			var feed = new StringBuilder();
			using (var writer = XmlWriter.Create(feed, new XmlWriterSettings
			{
				Indent = false,
				OmitXmlDeclaration = true
			}))
			{
				g.WriteTo(writer);
			}
			content = feed.ToString();
			// Reports false only when writing the element produced no characters.
			return content.Length > 0;
		}
		/// <summary>
		///		Return the specified string, trimmed.
		/// </summary>
		/// <param name="value">The value to look at.</param>
		/// <returns>Return the resulting value.</returns>
		private String NormalizeAttributeValue(String value)
		{
			// Null or whitespace-only input gives null instead of an empty string.
			return String.IsNullOrWhiteSpace(value) ? null : value.Trim();
		}
		#endregion
	}
}
