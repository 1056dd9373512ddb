/*
 * Declares two trust elements with the same grammar: one or more comma-separated intents, the
 * keyword TO, then one target or a parenthesized list. A target is a string, a translated
 * identifier, a command's identity result or a number, and it is stored as object. Only the target
 * list differs: keys or names.
 */
using System.Collections.Generic;
using QUASADEX.Attributes;
using Common;

namespace QUASADEX.Commands.Trust;

[SerializationSyntax(SyntaxIdentifier.TrustKeyExpression)]
[HtmlConverter("PublicationRecordToHtmlConverter")]
[SyntaxSpecification( $@"
        Element = 
        (
            general-string . AddKey(MakeString($)) .
        |
            identifier-with-suffix . AddKey(Translate($)) .
        |
            FROM ICommandWithIdentityResult . AddKey($) .
        |
            number . AddKey(MakeLong($)) .
        )
        ;

        Intent . AddIntent($) .
        {{
            ',' Intent . AddIntent($) .
        }}
        TO
        (
            Element
        |
            '(' 
                Element {{ ',' Element }}
            ')'
        )
    ")]
public class KeyTrustElement : TrustElement
{
  /// <summary>
  /// Intents keep their parse order and are serialized first, before the targets.
  /// </summary>
  [SerializationSyntax(1)]
  public List<StereoType> Intents = new();

  [SerializationSyntax(2)]
  public List<object> KeyIdentifiers = new();
  
  private void AddIntent(StereoType intent)
  {
    Intents.Add(intent);
  }

  /// <summary>
  /// Values of mixed types (string, long, command result) share one list, so readers must test each
  /// entry's type.
  /// </summary>
  private void AddKey(object id)
  {
    KeyIdentifiers.Add(id);
  }
}

[HtmlConverter("PublicationRecordToHtmlConverter")]
[SerializationSyntax(SyntaxIdentifier.TrustNameExpression)]
[SyntaxSpecification( $@"
        Element = 
        (
            general-string . AddKey(MakeString($)) .
        |
            identifier-with-suffix . AddKey(Translate($)) .
        |
            FROM ICommandWithIdentityResult . AddKey($) .
        |
            number . AddKey(MakeLong($)) .
        )
        ;

        Intent . AddIntent($) .
        {{
            ',' Intent . AddIntent($) .
        }}
        TO
        (
            Element
        |
            '(' 
                Element {{ ',' Element }}
            ')'
        )
    ")]
public class NameTrustElement : TrustElement
{
  [SerializationSyntax(1)]
  public List<StereoType> Intents = new();

  [SerializationSyntax(2)]
  public List<object> Names = new();

  private void AddIntent(StereoType intent) => Intents.Add(intent);

  /// <summary>
  /// Although it is named AddKey to match the grammar action, it fills Names.
  /// </summary>
  private void AddKey(object id) => Names.Add(id);
}
