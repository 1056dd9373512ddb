/*
 * Pairing action codes with lowercase names; invalid is 0, so an unset value reads as invalid.
 */
namespace QUASADEX.Commands.Identity.Parameters
{

public enum IdentityPairingActionCode
{
    invalid           = 0,
    sessioncommitment = 1,
    sessionchallenge  = 2
}
}
