namespace Common.Diagnostics
{
    /// <summary>
    /// Static import point for diagnostic text output helpers (using static Common.Diagnostics.TextWriterExtensions).
    /// </summary>
    public static class TextWriterExtensions
    {
    }
}
