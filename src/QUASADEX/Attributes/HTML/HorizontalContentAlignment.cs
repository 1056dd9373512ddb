namespace QUASADEX.Attributes.HTML
{
    /// <summary>
    /// Horizontal alignment of the content of an HTML cell.
    /// </summary>
    public enum HorizontalContentAlignment
    {
        Right,
    }
}
