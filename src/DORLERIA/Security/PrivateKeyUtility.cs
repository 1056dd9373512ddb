/*
 * Reports what kind of key an object holds. A certificate is first replaced by its RSA private
 * key, and for any asymmetric algorithm the type, size and key exchange are recorded. For RSA, a
 * test signature decides HasPrivateKey.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DORLERIA.Security.Data;
using Common;

namespace DORLERIA.Security
{
    public static class PrivateKeyUtility
    {
        public static SecurityKeyProviderInfo GetKeyInfo(this object argument)
        {
            var result = new SecurityKeyProviderInfo();

            if (argument is X509Certificate2 xr)
                argument = xr.GetRSAPrivateKey();

            if (argument is AsymmetricAlgorithm rsa)
            {
                result.Implementation = rsa.GetType().FullName;
                result.KeySize = rsa.KeySize;
                result.KeyExchange = rsa.KeyExchangeAlgorithm;

                if (rsa is RSA rsap)
                    try
                    {
                        // Signing a fixed digest proves that the private key can be used; any
                        // failure is logged and leaves HasPrivateKey false.
                        rsap.SignHash("".ToSHA256(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                        result.HasPrivateKey = true;
                    }
                    catch (System.Exception xe)
                    {
                        Log.CreateWarning().WithHeader("W5125-10: private key access error:")
                            .WithExceptionData(xe).Submit();
                    }
            }

            return result;
        }

        public static string GetKeyInfoString(object argument)
        {
            return GetKeyInfo(argument).ToDebugString();
        }
    }

}
