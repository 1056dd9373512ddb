using System;

namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Handles the event a result writer raises before it writes the body.
    /// </summary>
    public delegate void ResultWriterBodyEventHandler(object sender, EventArgs e);
}
