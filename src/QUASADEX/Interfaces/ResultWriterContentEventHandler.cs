namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Handles a content of a result before the result writer writes it.
    /// </summary>
    public delegate void ResultWriterContentEventHandler(object sender, ResultWriterContentEventArgs e);
}
