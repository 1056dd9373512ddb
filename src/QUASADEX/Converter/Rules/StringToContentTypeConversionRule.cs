/*
 * Classifies a content-type string as a MIME descriptor, a dashed content-type name or a plain
 * descriptor argument.
 */
using QUASADEX.Commands.Content;
using Common.Commands;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using Common;
using System;
using System.Linq;
using StringObject = Common.StringExtensions;

namespace QUASADEX.Converter.Rules
{
    /// <summary>
    /// The string to content-type conversion rule.
    /// </summary>
    class StringToContentTypeConversionRule : AConversionRule<string>
    {
		#region methods
		protected override object OnApplyA(IExecutionContext ec, string s)
		{
			s = s.Trim();
			object result;

			// Any '/' marks a MIME type: parameters after the first ';' are dropped, so
			// "text/html; charset=utf-8" yields a descriptor with "text/html" as its second
			// argument.
			if (s.Contains('/'))
			{
				s = s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).First();
				result = new ContentTypeDescriptor(null, s);
			}
			else if (NameValidation.ValidateDashedString(s))
			{
				// Names that pass the dashed-name check are split on '-' and looked up in the
				// target's content-type dictionary; the first result's SyntaxType is returned, and
				// no match throws.
				CommandDictionary dict = ec.Target.GetContentTypeDictionary();
				CommandSelection match = dict.Select(s.Split('-'));

				if (!match.NoMatch)
				{
					result = match.Results.First().SyntaxType;
				}
				else
				{
					throw new ArgumentException("E2194-04: argument " + s.Quote() + " was not matched with a content-type.");
				}
			}
			else
			{
				// Every other string goes into the descriptor's first argument instead.
				result = new ContentTypeDescriptor(s, null);
			}

			return result;
		}
		#endregion
	}
}
