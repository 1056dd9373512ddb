/*
 * Records an installed program: its package, its local directory and its executable path, rendered
 * by the named HTML converter.
 */
using QUASADEX.Attributes;

using Common;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Install
{
    [HtmlConverter("PackageToHtmlConverter")]
    public class InstalledProgramDescriptor
    {
        public object Package;
        public string LocalDirectory;
        public string ExecutablePath;
    }
}
