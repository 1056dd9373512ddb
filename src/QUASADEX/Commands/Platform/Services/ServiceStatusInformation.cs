/*
 * Service status snapshot: installation and running flags, process identifier, image path,
 * arguments, start type, startup mode, group and display name, rendered by the converter named
 * ServiceInstallToHtmlConverter.
 */
using QUASADEX.Commands.Platform.Parameters;
using QUASADEX.Commands.Platform.Specifiers;
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Platform.Services
{
    [HtmlConverter("ServiceInstallToHtmlConverter")]
    public class ServiceStatusInformation
    {
        public string ServiceName;

        public bool IsInstalled;
        public bool IsRunning;

        public int ProcessIdentifier;
        public string ImagePath;
        public string Arguments;

        public object StartType;
        public ServiceStartupMode StartupMode;

        public string ServiceGroup;
        public string DisplayName;
    }
}
