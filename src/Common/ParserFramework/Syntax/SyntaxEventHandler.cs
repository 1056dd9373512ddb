namespace Common.ParserFramework.Syntax
{
    /// <summary>
    /// Signature definition for event handler.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e">Information about the event.</param>
    public delegate void SyntaxEventHandler(object sender, SyntaxEventArgs e);
}
