/*
 * Describes an HTTP client from a request's User-Agent header or from a raw user-agent string. The
 * constructor takes the first space-separated token as product name and version and, for a
 * request, the first preferred language. The product name then tells whether the client is Mozilla
 * or one of the WebDAV redirectors. The cookie and mobile checks are computed lazily on first
 * read.
 */
using System;
using System.Linq;
using System.Web;
using Common;
using Communication.Interfaces;

namespace Communication.Server.HTTP
{
    [ObjectFactory(999)]
    internal class HttpUserAgentQualifier : IUserAgentQualifier
    {
        private string _productname;
        private string _productversion;
        private Lazy<bool> _disablecookies;
        private Lazy<bool> _ismobile;
        private string _language;
        private string _useragent;
        public bool DisableCookies { get { return _disablecookies.Value; } }
        public bool IsMozilla { get { return MozillaProductName == _productname; } }
        public bool IsMobile { get { return _ismobile.Value; } }
        public string Language { get { return _language; } }
        public bool IsWindowsRedirector { get { return WindowsRedirector == _productname; } }
        public bool IsOSXRedirector { get { return OSXRedirector == _productname; } }
        public bool IsDAVFSRedirector { get { return LinuxRedirector == _productname; } }
        public string OriginalString { get { return _useragent; } }
        public string Application { get { return _productname; } }
        public string Version { get { return _productversion; } }

        const string MozillaProductName = "Mozilla";
        const string WindowsRedirector = "Microsoft-WebDAV-MiniRedir";
        const string OSXRedirector = "WebDAVFS";
        const string LinuxRedirector = "davfs2";

        public HttpUserAgentQualifier(object argument)
        {
            string languages;

            // Only HttpRequestBase and string arguments are accepted; anything else, including
            // null, throws ArgumentException.
            switch (argument)
            {
                case HttpRequestBase request:
                    _useragent = request.UserAgent;
                    languages = SelectLanguage(request.UserLanguages);
                    break;
                case string txt:
                    _useragent = txt;
                    // A raw string carries no language list, so Language is null.
                    languages = null;
                    break;
                default:
                    throw new ArgumentException("E2196-19: user agent qualifier argument [" + argument + "] was not supported.");
            }

            ParseUserAgent(_useragent);
            _disablecookies = new Lazy<bool>(AreCookiesDisabled);
            _ismobile = new Lazy<bool>(DetectMobileClient);
            _language = languages;
        }

        public override string ToString()
        {
            return GetType().Name + "(" + _productname + ")";
        }

        private void ParseUserAgent(string argument)
        {
            argument = argument ?? string.Empty;
            // Splitting at most once keeps everything after the first space together in the second
            // part, which is then not examined.
            string[] parts = argument.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0)
            {
                // "Mozilla/5.0 (X11)" yields product "Mozilla" and version "5.0"; "davfs2" alone
                // yields product "davfs2" and a null version; for "a/b/c" the version is "b".
                string[] program = parts[0].Split('/');
                _productname = program.First();
                _productversion = program.Skip(1).FirstOrDefault();
            }
            else
            {
                // A null, empty or all-space agent leaves both fields null, so every product
                // comparison is false.
                _productname = null;
                _productversion = null;
            }
        }

        private string SelectLanguage(string[] languages)
        {
            // Takes the first entry of the language list, and a null list gives null.
            return languages?.FirstOrDefault();
        }

        private bool AreCookiesDisabled()
        {
            // The Mozilla case and every other product both end with false.
            switch (_productname)
            {
                case MozillaProductName:
                    break;
            }

            return false;
        }

        private bool DetectMobileClient()
        {
            return false;
        }
    }
}
