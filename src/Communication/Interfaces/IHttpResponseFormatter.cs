namespace Communication.Interfaces
{
    using Common;

    /// <summary>
    /// formatter of an http response (with options to qualify from an agent string)
    /// </summary>
    /// <remarks>
    /// This defines an object that collects content that is then serialized to an
    /// http stream.   Use method formatters to add links, scripts and so on as
    /// needed to a document
    /// </remarks>
    [ObjectFactory]
    public interface IHttpResponseFormatter
    {
        /// <summary>
        /// the title of a document (trims leading and trailing whitespace)
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// disables generation of a default link and scripts
        /// </summary>
        bool NoDefaultLinks { get; set; }

        /// <summary>
        /// The script URI is emitted as given, with no validation.
        /// </summary>
        void AddScript(string uri);

        /// <summary>
        /// adds a link to the content of the head section
        /// </summary>
        /// <param name="rel"></param>
        /// <param name="uri"></param>
        void AddLink(string rel, string uri);

        /// <summary>
        /// Adds a name/content meta entry to the head section.
        /// </summary>
        void AddMeta(string name, string content);

        /// <summary>
        /// The status line is passed in as a string and the result is written directly to the
        /// stream.
        /// </summary>
        void ResultToHttpResponse(System.IO.Stream s, string status, Object result);
    }
}
