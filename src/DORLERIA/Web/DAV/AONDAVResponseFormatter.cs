/*
 * Renders a response as an HTML page built from an embedded template. Each ${tag} placeholder is
 * replaced with a fixed title, the status text or a summary of the exception, and the page is
 * written to the given stream as UTF-8.
 */
using Communication.Interfaces;
using Common;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System;

namespace DORLERIA.Web.DAV
{
    [ObjectFactory(100)]
    class AONDAVResponseFormatter : IHttpResponseFormatter
    {
        public string Title
        {
            get;
            set;
        }

        public bool NoDefaultLinks
        {
            get;
            set;
        }

        public void AddLink(string rel, string uri)
        {
        }

        public void AddMeta(string name, string content)
        {
        }

        public void AddScript(string uri)
        {
        }

        public void ResultToHttpResponse(Stream s, string status, object result)
        {
            var error = result as Exception;
            string html;

            // The template is read from the assembly's embedded resources on every call.
            using (var reader = new StreamReader(GetType().Assembly.GetResourceStream("AONDAVErrorPage.html")))
            {
                html = reader.ReadToEnd();
            }

            // Tag names are letters only and are matched case-insensitively; for example ${Header}
            // becomes the status, while an unknown tag such as ${foo} is replaced by an empty
            // string.
            html = new Regex(@"\$\{(?<tag>[a-z]+)}", RegexOptions.IgnoreCase).Replace(html, m => Replace(m.Groups["tag"].Value, status, error));

            // Disposing the StreamWriter also closes the caller's stream s.
            using (var writer = new StreamWriter(s, Encoding.UTF8))
            {
                writer.Write(html);
            }
        }

        private string Replace(string tag, string status, Exception error)
        {
            switch(tag.ToUpper())
            {
                case "TITLE": return "Request Failed - DORLERIA";
                case "HEADER": return status;
                case "MESSAGE": return error.ToSummaryString();
                default: return string.Empty;
            }
        }
    }
}
