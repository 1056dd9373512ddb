/*
 * Wraps a single settable text string, which is given at construction.
 */
using System.Diagnostics.Contracts;

using Common.Tokenization;
using Common.Tokens;

namespace Common.ParserFramework
{
	public class ProductionErrorHint
	{
		public string Text { get; set; }

		public ProductionErrorHint(string text)
		{
			Text = text;
		}
	}
}
