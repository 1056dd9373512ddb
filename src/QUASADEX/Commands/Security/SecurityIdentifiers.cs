/*
 * Four small security enums: access control actions, certificate request activation options,
 * security primitive identifiers and service permission scope.
 */
namespace QUASADEX.Commands.Security
{

public enum AccessControlAction
{
    Grant   = 0,
    Revoke  = 1,
    Replace = 2
}

public enum CertificateRequestActivationOptions
{
    Default      = 0,
    NoActivation = 1
}

/// <summary>
/// Starts at 1, so the zero default names no primitive.
/// </summary>
public enum SecurityPrimitiveIdentifier
{
    DSASIGN            = 1,
    CreateSymmetricKey = 2,
    TranscryptKey      = 3
}

public enum ServicePermissionScope
{
    None       = 0,
    FullAccess = 1
}
}
