using QUASADEX.Attributes;
using System;
using System.Linq;

namespace QUASADEX.Commands.Build.Results
{
    /// <summary>
    /// THIS IS A PLACEHOLDER FOR FUTURE ANTICIPATED FUNCTIONALITY. DO NOT USE - NOT CURRENTLY SUPPORTED.
    /// This class is container class used in the results from the build command 
    /// BuildInquiryTest when called with "Find native library" as the parameter to the call
    /// </summary>
    [HtmlConverter("BuildResultToHtmlConverter")]
    public class NativeLibraryBuildResult
    {
        /// <summary>
        /// Version here is a string, unlike the System.Version used by BuildVersionResult.
        /// </summary>
        public string InstallFile;
        public string SpecificPath;
        public string Version;
    }
}
