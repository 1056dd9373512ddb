/*
 * Stream protection helpers: a GHASH for authentication, fresh IVs and single-block encryption of
 * a counter.
 */
using Security.Interfaces.Algorithms;

namespace Security.Interfaces.Protection
{
    public interface IStreamProtectionSupport : ISecurityProperties
    {
        IGHASH CreateGHASH();

        byte[] GenerateIV();

        byte[] EncryptBlock(byte[] counter);
    }
}
