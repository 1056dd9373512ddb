using Cube.Interface.Retention;

namespace Cube.Retention
{
    /// <summary>
    /// Creates a retention policy for an anonymous principal.
    /// </summary>
    public class AnonymousRetentionPolicyTemplate : RetentionPolicyTemplate
    {
        // Provides qualified name.
        protected override string QualifiedName => "anonymous";

        // Provides explicit policy kind.
        protected override RetentionPolicyKind Kind => RetentionPolicyKind.Anonymous;
    }
}
