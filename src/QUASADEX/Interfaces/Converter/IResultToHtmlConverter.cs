/*
 * Declares a configurable renderer that turns a result object into HTML, either as a string or
 * written to a stream along with a status. Title, language, body class and resource manager are
 * settable properties. Links, components, scripts, a content handler and supported languages are
 * added through With methods, which return an IResultToHtmlConverter so they can be chained.
 */
using System;
using System.IO;
using Common.Html;

using QUASADEX.Commands;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface IResultToHtmlConverter
    {
        bool AutomaticIntegration { get; set; }

        string BodyClass { get; set; }

        string Language { get; set; }

        IHtmlResourceManager ResourceManager { get; set; }

        bool NoDefaultLinks { get; set; }

        string Title { get; set; }

        IResultToHtmlConverter WithLink(string relation, string uri);

        IResultToHtmlConverter WithComponent(string component);

        IResultToHtmlConverter WithScript(string uri);

        IResultToHtmlConverter WithContentHandler(ResultWriterContentEventHandler handler);

        IResultToHtmlConverter WithSupportedLanguages(params string[] languages);

        string ResultToHtmlString(object argument, bool indent = false);

        void ResultToHttpResponse(Stream s, string status, object result);
    }
}
