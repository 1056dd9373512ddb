/*
 * Declares rendering an XmlContentSpecifier to HTML through either an IResultWriter or an
 * IHtmlWriter. TransformSelect returns a Stream and takes optional arguments that default to null.
 */
using System;
using System.IO;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Content;
using QUASADEX.Commands.Content.Specifiers;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface IXmlToHtmlConverter
    {
        void Write(IResultWriter output, XmlContentSpecifier spec);

        void Write(IHtmlWriter writer, XmlContentSpecifier spec);

        Stream TransformSelect(IExecutionContext ec, XmlContentSpecifier spec, Object arguments = null);
    }
}
