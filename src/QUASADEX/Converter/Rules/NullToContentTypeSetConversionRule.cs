/*
 * Ignores its inputs and returns a new set holding one UnspecifiedContentType;
 * ContentTypeConverter applies it to null arguments.
 */
using QUASADEX.ContentTypes;

namespace QUASADEX.Converter.Rules
{
    class NullToContentTypeSetConversionRule : NullConversionRule
    {
		#region methods
		protected override object OnApply(QUASADEX.IExecutionContext ec, object argument)
		{
			return new ContentTypeSet(new UnspecifiedContentType());
		}
		#endregion
	}
}
