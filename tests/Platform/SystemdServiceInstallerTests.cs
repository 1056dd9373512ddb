using Platform.Services;
using Xunit;

namespace DRATAVELHostProgram.Tests.Platform;

public class SystemdServiceInstallerTests
{
    [Fact]
    public void InstallWritesUnitAndUninstallRemovesIt()
    {
        var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        var installer = new SystemdServiceInstaller(directory, "true");

        installer.InstallService("/opt/cuho/host.sh --raas --service cuho -d \"/srv/my repo\" -p 5%", "cuho", "CUBE Repository");

        var text = File.ReadAllText(Path.Combine(directory, "cuho.service"));
        Assert.Contains("Description=CUBE Repository\n", text);
        Assert.Contains("ExecStart=/opt/cuho/host.sh --raas --service cuho -d \"/srv/my repo\" -p 5%%\n", text);
        Assert.Contains("WantedBy=multi-user.target", text);
        var status = installer.QueryStatus("cuho");
        Assert.True(status.IsInstalled && status.IsRunning);

        installer.UnInstallService("cuho");
        Assert.False(installer.QueryStatus("cuho").IsInstalled);
        Directory.Delete(directory);
    }

    [Fact]
    public void AQuotedProgramPathWithSpacesIsStartedThroughTheRuntime()
    {
        var text = new SystemdServiceInstaller(Path.GetTempPath(), "true").GetUnitText("\"/opt/my cuho/host.exe\" --raas --service cuho", "cuho", null);

        Assert.Contains("ExecStart=" + System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName + " \"/opt/my cuho/host.exe\" --raas --service cuho\n", text);
    }

    [Fact]
    public void FailingServiceManagerStopsInstallAndReportsNotRunning()
    {
        var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        var installer = new SystemdServiceInstaller(directory, "false");

        Assert.Throws<InvalidOperationException>(() => installer.InstallService("/opt/cuho/host.sh", "cuho", null));
        var status = installer.QueryStatus("cuho");
        Assert.True(status.IsInstalled);
        Assert.False(status.IsRunning);
        Directory.Delete(directory, true);
    }
}
