namespace QUASADEX.Commands.Build
{
    /// <summary>
    /// Data model for build package which is installable
    /// </summary>
    public sealed class InstallablePackageToolDescriptor : BuildToolDescriptor
    {
    }
}
