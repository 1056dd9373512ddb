using QUASADEX.Attributes;
using System;

namespace QUASADEX.Commands.Build.Results
{
    /// <summary>
    /// The class for the build version results
    /// </summary>
    [HtmlConverter("BuildResultToHtmlConverter")]
    public class BuildVersionResult
    {
        /// <summary>
        /// Name and Version are filled by whatever produced the build version result.
        /// </summary>
        public string Name;
        public Version Version;
    }

}
