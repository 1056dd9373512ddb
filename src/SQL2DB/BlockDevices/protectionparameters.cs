/*
 * Holds the protection settings that a container receives through SetProtection when its directory
 * is first mapped.
 */
namespace SQL2DB.BlockDevices
{
    using Security.P4363;

    public class ProtectionParameters
    {
        public string Action;
        public string Method;
        public string KeyIdentifier;
        public ICredential Credential;
    }
}
