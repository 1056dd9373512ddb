/*
 * Treats a policy class as content when its numeric value lies from 1 through 15.
 */
namespace Cube.Interface
{
    public static class RetentionPolicyClassExtensions
    {
        public static bool IsContent(this RetentionPolicyClass qr) => (1 <= (int)qr && (int)qr < 16);
    }
}
