using System.Security.Cryptography;
using Security.Exceptions;
using Security.Interfaces;
using Security.Interfaces.Protection;
using Security.Protection;
using Security.Serialization;


namespace Security.Methods.Symmetric
{
    /// <summary>
    /// foundation for encryption protection in a symmetric environment.
    /// allows derivation of keys per session (+tweak)
    /// </summary>

    public abstract class SymmetricProtectionMethod : ProtectionMethod
    {

    }


    /// <summary>
    /// encrypt-then-mac method using aes-cbc + hmac-sha-256
    /// </summary>

    [BERProtocolSerialization(SecuritySerializationIdentifier.AesCbcHmacSha256ProtectionMethod)]
    public class AesCbcHmacSha256ProtectionMethod : SymmetricProtectionMethod
    {

    }



    /// <summary>
    /// gcm with aes, SP800-38D
    /// </summary>

    [BERProtocolSerialization(SecuritySerializationIdentifier.AesGcmProtectionMethod)]
    public class AesGcmProtectionMethod : SymmetricProtectionMethod
    {

    }




    /// <summary>
    /// ccm with aes, rfc3610
    /// </summary>

    [BERProtocolSerialization(SecuritySerializationIdentifier.Aes3056ProtectionMethod)]
    public class Aes3056ProtectionMethod : SymmetricProtectionMethod
    {

    }


}
