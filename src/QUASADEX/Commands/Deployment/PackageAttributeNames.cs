/*
 * String constants naming deployment service attributes, all sharing the prefix
 * quasadex:deployment:service:; being const, their values are compiled into each assembly that
 * references them, so a changed value needs those rebuilt.
 */
using QUASADEX.Commands;

namespace QUASADEX.Commands.Deployment
{

public static class PackageAttributeNames
{
    public const string ServiceName             = "quasadex:deployment:service:ServiceName";
    public const string DisplayName             = "quasadex:deployment:service:DisplayName";
    /// <summary>
    /// The last segment is Arguments, not the constant's name ServiceProgramArguments.
    /// </summary>
    public const string ServiceProgramArguments = "quasadex:deployment:service:Arguments";
}
}
