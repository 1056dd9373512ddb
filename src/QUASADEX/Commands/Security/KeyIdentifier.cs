/*
 * Wraps a key ID string for serialization and display.
 */
using QUASADEX.Attributes;
using System;

namespace QUASADEX.Commands.Security;

[SerializationSyntax(SyntaxIdentifier.KeyIdentifier)]
[HtmlConverter("KeyStoreToHtmlConverter")]
public class KeyIdentifier
{
    [SerializationSyntax(1L)] public String ID;

    /// <summary>
    /// Lets a plain string be used where a KeyIdentifier is expected: "k1" becomes an object with
    /// ID "k1", whose ToString gives KeyIdentifier(k1). A null string still yields an object, with
    /// a null ID.
    /// </summary>
    public static implicit operator KeyIdentifier(String s) { return new KeyIdentifier(s); }

    public KeyIdentifier() { }
    public KeyIdentifier(String s) { ID = s; }

    public override String ToString() => $"KeyIdentifier({ID})";
}
