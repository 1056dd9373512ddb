namespace QUASADEX.Converter.Rules
{
    /// <summary>
    /// Abstract ConversionRule subclass that adds no members; NullToContentTypeSetConversionRule
    /// derives from it.
    /// </summary>
    abstract class NullConversionRule : ConversionRule
    {
	}
}
