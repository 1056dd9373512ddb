/*
 * Serializable elements of an ECIC chain entry: the ImplicitCertificate itself and the constraint
 * kinds it can carry, each with BER field tags.
 */
using Security.Serialization;
using Serialization;
using System.Collections.Generic;

namespace Security.ECIC.Elements
{
[BERProtocolSerialization((SecuritySerializationIdentifier) 49)]
public class ClassConstraint: Constraint {
    [global::Serialization.BERSerialization(2)]
    public string ClassIdentifier;

    public override string ToString() => $"{base.ToString()}({ClassIdentifier})";
}


public abstract class Constraint {
    public override string ToString() => GetType().Name;

    /// <summary>
    /// Defaults to Both. Binding data for an issuer or acceptor includes a constraint only when
    /// these flags share a bit with the requested signer.
    /// </summary>
    [global::Serialization.BERSerialization(1)]
    public ConstraintSigners Signers = ConstraintSigners.Both;
}

[BERProtocolSerialization((SecuritySerializationIdentifier) 33)]
public class ExternalConstraint: Constraint {
    [global::Serialization.BERSerialization(2)]
    public string KindURI;

    [global::Serialization.BERSerialization(3)]
    public byte[] Content;
}


[BERProtocolSerialization((SecuritySerializationIdentifier) 9)]
public class ImplicitCertificate {
    [global::Serialization.BERSerialization(1)]
    public string UPN;

    [global::Serialization.BERSerialization(2)]
    public byte[] Gamma;

    [global::Serialization.BERSerialization(3)]
    public List<Constraint> Constraints = new List<Constraint>();
    
    /// <summary>
    /// Left out of all binding data, so the accept signature stored here never signs itself.
    /// </summary>
    [global::Serialization.BERSerialization(16)]
    public byte[] Accept = null;
}

[BERProtocolSerialization((SecuritySerializationIdentifier) 42)]
internal class LegacyFormatConstraint: Constraint {
    [global::Serialization.BERSerialization(2)]
    public long Version = 0;
}

[BERProtocolSerialization((SecuritySerializationIdentifier) 34)]
internal class NoticeConstraint: Constraint {
    [global::Serialization.BERSerialization(2)]
    public string Text = null;
}
}
