/*
 * Event data exposing an HTML body element that handlers can read or change.
 */
using System;

using Common.Html;

namespace QUASADEX.Interfaces
{
    public class ResultWriterBodyEventArgs
        : EventArgs
    {
        public HtmlElement Body;
    }
}
