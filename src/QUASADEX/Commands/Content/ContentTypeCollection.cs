/*
 * List of content type strings. It is parsed as a comma-separated list, optionally in parentheses,
 * and Types is serialized as member 1.
 */
namespace QUASADEX.Commands.Content
{
	[Common.SyntaxSpecificationAttribute("\r\n        Inner = \r\n            general-string . Add($) .\r\n            { \r\n                ',' general-string . Add($) .\r\n            }\r\n            ;\r\n\r\n        Inner | '(' Inner ')'\r\n    ")]
	[QUASADEX.Attributes.SerializationSyntaxAttribute((QUASADEX.Attributes.SyntaxIdentifier)0x63)]
	public class ContentTypeCollection
	{
		[QUASADEX.Attributes.SerializationSyntaxAttribute(1L)]
		public System.Collections.Generic.List<object> Types = new System.Collections.Generic.List<object>();

		public ContentTypeCollection()
		{
		}

		/// <summary>
		/// The strings argument must not be null, because List.AddRange throws on null.
		/// </summary>
		public ContentTypeCollection(System.Collections.Generic.IEnumerable<string> strings)
		{
			this.Types.AddRange(strings);
		}

		/// <summary>
		/// Concatenates left and then right, skipping a null side, so two nulls give an empty list.
		/// For example, left [a] and right [b, c] give [a, b, c].
		/// </summary>
		public ContentTypeCollection(QUASADEX.Commands.Content.ContentTypeCollection left, QUASADEX.Commands.Content.ContentTypeCollection right)
		{
			if (left != null)
			{
				this.Types.AddRange(left.Types);
			}
			if (right != null)
			{
				this.Types.AddRange(right.Types);
			}
		}

		private void Add(string arg)
		{
			this.Types.Add(arg);
		}
	}
}
