/*
 * Declares creating an IResultWriter either over an IHtmlWriter, with nested defaulting to false,
 * or over a Stream with an optional format object.
 */
using System;
using System.IO;

using Common;
using Common.Collections;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactoryAttribute]
    public interface IResultWriterFactory
    {
        IResultWriter Create(IHtmlWriter writer, Boolean nested = false);

        IResultWriter Create(Stream output, Object format = null);
    }
}
