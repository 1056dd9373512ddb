using System;

namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Handles the event a result writer raises before it writes the content.
    /// </summary>
    public delegate void ResultWriterContentEventHandler(object sender, EventArgs e);
}
