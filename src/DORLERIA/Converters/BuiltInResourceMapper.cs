using DORLERIA.Diagnostics;
using Common;
using System;

namespace DORLERIA.Converters
{
    /// <summary>
    ///  This class contains methods to map requested resource file names
    ///  to the file name within the assemblies where they are
    ///  embedded.
    /// 
    ///  At the moment, these files are the listing style CSS and svg logo
    ///  image.
    /// </summary>
    public static class BuiltInResourceMapper
    {
        /// <summary>
        /// Matching ignores case, using the current culture's lower casing.
        /// </summary>
        public static bool IsResourceName(string filename)
        {
            switch(filename.ToLower())
            {
                case "default.css":
                case "logo-small.svg":
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Matching is case sensitive, unlike IsResourceName, so names that differ only in case
        /// pass through unchanged.
        /// </summary>
        public static string TranslateResourceName(string name)
        {
            switch(name)
            {
                case "default.css":
                    name = "AONDAVListingStyle.css";
                    break;
                case "logo-small.svg":
                    name = "AONDAVLogoSmall.svg";
                    break;
                default:
                    break;
            }

            return name;
        }
    }
}
