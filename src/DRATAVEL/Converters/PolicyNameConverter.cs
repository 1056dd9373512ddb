using System.Text;

using Common;

namespace DRATAVEL.Converters
{
    /// <summary>
    /// Retention policy names are "owner:storagegroup"; a name without an owner belongs to the
    /// calling user, and an owner's policy without a storage group is the owner's standard policy.
    /// </summary>
    public static class PolicyNameConverter
    {
        private const char Separator = ':';

        /// <summary>
        /// The owner is the text before the last separator; storage groups hold no separator.
        /// </summary>
        public static void ExtractPolicyName(string username, string policyname, out string owner, out string storagegroup)
        {
            var split = (policyname ?? "").LastIndexOf(Separator);

            owner = (split < 0) ? username : policyname.Substring(0, split);
            storagegroup = (split < 0) ? policyname : policyname.Substring(split + 1);

            if (string.IsNullOrEmpty(storagegroup))
            {
                storagegroup = null;
            }
        }

        public static string BuildPolicyName(string owner, string storagegroup) => owner + Separator + storagegroup;

        /// <summary>
        /// The SHA-256 of the policy name.
        /// </summary>
        public static byte[] BuildPolicyKey(string owner, string storagegroup)
            => Encoding.UTF8.GetBytes(BuildPolicyName(owner, storagegroup)).ToSHA256();
    }
}
