/*
 * Holds a content transform request. Input comes from a namespace path or from another
 * result-producing command, and the request also has an optional destination, format, parameters
 * and an ordered list of Apply steps. Both the syntax and the fluent With methods go through
 * AddApply, so parsed text and code build the same list.
 */
using System.Collections.Generic;

namespace QUASADEX.Commands.Content
{
	[Common.SyntaxSpecificationAttribute(@"
        {
            NamespacePathSpecifier . Input = $ .
        |
            FROM ICommandWithResult . Input = $ .
        |
            TO NamespacePathSpecifier . Destination = $ .
        |
            FORMAT 
            (
                TYPE ContentType . Format = $ .
            |
                LabelSyntax . Format = $ .
            )
        |
            PARAMETERS NameValueDictionarySyntax . Parameters = $ .
        |
            APPLY LabelSyntax . AddApply($) .
        |
            REPLACE . Replace = MakeLong(1) .
        }
    ")]
	public class ContentTransformCommand : QUASADEX.Commands.Content.ContentCommand, QUASADEX.Commands.ICommandWithResult, QUASADEX.Commands.ICommandBase
	{
		public object Input;

		public object Format;

		public QUASADEX.Language.Syntax.NameValueDictionarySyntax Parameters;

		public object Destination;

		/// <summary>
		/// REPLACE stores MakeLong(1) here. Without that clause the field stays null.
		/// </summary>
		public object Replace;

		public System.Collections.Generic.List<object> Apply;

		/// <summary>
		/// Creates the list on first use and appends the argument, keeping call order.
		/// </summary>
		private void AddApply(object argument)
		{
			this.Apply = this.Apply ?? new System.Collections.Generic.List<object>();
			this.Apply.Add(argument);
		}

		public QUASADEX.Commands.Content.ContentTransformCommand WithApply(object argument)
		{
			this.AddApply(argument);
			return this;
		}

		/// <summary>
		/// Adds text-replacer as one more Apply entry. It does not set Replace.
		/// </summary>
		public QUASADEX.Commands.Content.ContentTransformCommand WithReplaceText()
		{
			this.AddApply("text-replacer");
			return this;
		}
	}
}
