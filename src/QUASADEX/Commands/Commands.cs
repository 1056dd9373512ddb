/*
 * Holds the argument and record types that the command grammar fills. Classes with a grammar
 * string get parsed values through their named Add methods. PropertyContainer and
 * StaticPropertyContainer turn non-null public values into KeyValuePairSyntax records by
 * reflection. AssetIdentifier and VariableIdentifier print as prefixed strings. ServiceLocator
 * gathers specifiers and endpoints either from its grammar or from With methods, which change the
 * instance and return it.
 */
using Common;
using QUASADEX.Language.Abstract;
using System; using System.Collections; using System.Collections.Generic; using System.Globalization; using System.Linq; using System.Reflection; using System.Text; using QUASADEX.Language.Syntax; using System.IO; using QUASADEX;


using QUASADEX.Commands.Database.Parameters; using QUASADEX.Attributes; using QUASADEX.Commands; using QUASADEX.Language;

namespace QUASADEX.Commands;

public class JsonBinaryIdentifier
{ public string B64Value;
  public string P7Value;
  public string P20Value;
}

[HtmlConverter("ServiceLocatorToHtmlConverter")]
public abstract class NetworkEndPointDescriptor
{
  [SerializationSyntax(1)] public object PublicEndPoint;

  /// <summary>
  /// Boxes true into an object field, so PublicEndPoint stays null until this is called.
  /// </summary>
  protected void SetPublic() => PublicEndPoint = true;
}

/// <summary>
/// In this interpolated string, doubled braces become single braces (repetition). The grammar takes
/// one ExpressionSyntax or a parenthesized comma list, and each element goes to AddElement in
/// source order.
/// </summary>
[SyntaxSpecification( $@"

        Element = ExpressionSyntax . AddElement($) . ;

        (
            Element
        |
            '(' Element {{ ',' Element }} ')'
        )
    ")]
public class ProgramParameterExpression
{
  /// <summary>
  /// The grammar names this method, so the method name and the action text must match.
  /// </summary>
  private void AddElement(object e) => Elements.Add(e);

  public List<object> Elements = new();
}


/// <summary>
/// Reads fields through GetType(), so public fields declared on subclasses become records too.
/// </summary>
public class PropertyContainer : QUASADEX.Interfaces.IRecordSource
{
  public Type GetRecordType()
  { return typeof(QUASADEX.Language.Syntax.KeyValuePairSyntax); }

  /// <summary>
  /// Values are read lazily during enumeration, and null fields are skipped. A field A = "x" with B
  /// = null yields one record, with Key "A".
  /// </summary>
  public IEnumerable<object> GetRecords()
  {
    foreach (var field in GetType().GetFields(
      System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
    { var value = field.GetValue(this);
      if (value is not null)
        yield return new KeyValuePairSyntax{ Key = field.Name, Value = value };
    }
  }
}

/// <summary>
/// Takes one service or a parenthesized list, the keyword AT, then one endpoint or a list. A bare
/// identifier-with-suffix becomes an endpoint through AddHandleEndPoint.
/// </summary>
[SyntaxSpecification( $@"
        EndPoint = 
        (
            NetworkEndPointDescriptor . AddEndPoint($) . 
        |
            identifier-with-suffix . AddHandleEndPoint(Translate($)) .
        )
        ;

        Service = ServiceSpecifier . AddSpecifier($) . ;

        (
            Service
        |
            '(' Service {{ ',' Service }} ')'
        )
        AT
        (
            EndPoint
        |
            '(' EndPoint {{ ',' EndPoint }} ')'
        )
    ")]
[SerializationSyntax(SyntaxIdentifier.IdentityExtension_ServiceLocator)]
[HtmlConverter("ServiceLocatorToHtmlConverter")]
public class ServiceLocator
{
  [SerializationSyntax(1)]
  public List<ServiceSpecifier> Specifiers = new();

  [SerializationSyntax(2)]
  public List<NetworkEndPointDescriptor> EndPoints = new();

  public void AddSpecifier(ServiceSpecifier spec) { Specifiers.Add(spec); }

  public void AddEndPoint(NetworkEndPointDescriptor ep) { EndPoints.Add(ep); }

  /// <summary>
  /// Wraps the translated identifier, so EndPoints can hold more than one descriptor type.
  /// </summary>
  public void AddHandleEndPoint(object argument) 
  {
    EndPoints.Add(new Commands.Network.HandleEndPointDescriptor
      {
        Handle = argument,
      });
  }

  // Exported Members

  public ServiceLocator WithSpecifier(ServiceSpecifier argument)
  {
    // Changes this instance and returns it, so chained calls build up one locator.
    Specifiers.Add(argument);
    return this;
  }
  

  public ServiceLocator WithSpecifiers(IEnumerable<ServiceSpecifier> arguments)
  {
    // List.AddRange throws ArgumentNullException when arguments is null.
    Specifiers.AddRange(arguments);
    return this;
  }
  

  public ServiceLocator WithEndPoint(NetworkEndPointDescriptor argument)
  {
    EndPoints.Add(argument);
    return this;
  }
  

  public ServiceLocator WithEndPoints(IEnumerable<NetworkEndPointDescriptor> arguments)
  {
    EndPoints.AddRange(arguments);
    return this;
  }
  
}


public abstract class ResolutionScope
{
}



public abstract class ServiceSpecifier : Specifier
{
}

public abstract class Specifier
{
}


/// <summary>
/// Unlike PropertyContainer, this reads public static properties of StaticType. StaticType must be
/// assigned before the records are enumerated.
/// </summary>
public class StaticPropertyContainer : QUASADEX.Interfaces.IRecordSource
{
  public Type StaticType;

  public Type GetRecordType()
  { return typeof(QUASADEX.Language.Syntax.KeyValuePairSyntax); }

  public IEnumerable<object> GetRecords()
  {
    foreach(var field in StaticType.GetProperties( BindingFlags.Static | BindingFlags.Public ))
    { var value = field.GetValue(null);
      if (value is not null)
        yield return new KeyValuePairSyntax{ Key = field.Name, Value = value };
    }
  }
}

[HtmlConverter("StorageLocatorToHtmlConverter")]
public abstract class StorageLocator : Specifier
{
}


public abstract class StreamLocator : Specifier
{
}

[SerializationSyntax(SyntaxIdentifier.AssetIdentifier)]
public class AssetIdentifier : QUASADEX.Interfaces.IAssetIdentifier
{
  [SerializationSyntax(1)] public string Key { get; set; }

  [SerializationSyntax(2)] public string Suffix { get; set; }

  [SerializationSyntax(3)] public StereoType Kind { get; set; }

  public AssetIdentifier()
  {
  }

  public AssetIdentifier(string key)
  {
    // A null key is accepted. A key starting with '$' is rejected, since ToString adds that prefix
    // itself.
    if (key is not null && key.StartsWith("$"))
    {
      throw new ArgumentException("asset key must not start with a '$'.");
    }

    Key = key;
  }

  public AssetIdentifier(string key, string suffix)
    : this(key)
  {
    Suffix = suffix;
  }

  /// <summary>
  /// This copy does not repeat the '$' check. A null kind keeps argument.Kind.
  /// </summary>
  public AssetIdentifier(QUASADEX.Interfaces.IAssetIdentifier argument, StereoType kind = null)
  {
    Key = argument.Key;

    Suffix = argument.Suffix;

    Kind = kind ?? argument.Kind;
  }
  
  [GeneratorIgnore]
  public AssetIdentifier Clone() => (AssetIdentifier) MemberwiseClone();

  [GeneratorIgnore]
  public AssetIdentifier WithKind(StereoType kind)
  {
    var result = Clone();

    result.Kind = kind;

    return result;
  }

  public override string ToString()
  { return "$" + Key + Suffix; }
}


public class VariableIdentifier
  : QUASADEX.Interfaces.IVariableIdentifier
{
  public string Key { get; set; }

  public string Suffix { get; set; }

  public VariableIdentifier()
  {
  }

  public VariableIdentifier(string key, string suffix = null)
  {
    Key = key;

    Suffix = suffix;
  }

  public override string ToString()
  { return "@" + Key + Suffix; }
}

public abstract class ErrorReason : StereoType
{
}

public abstract class NamespaceLocator : INamespaceLocator
{
}
