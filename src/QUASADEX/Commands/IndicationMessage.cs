/*
 * Command message with no members of its own, marked with its own serialization syntax identifier.
 */
namespace QUASADEX.Commands {
    using QUASADEX.Attributes;

    [SerializationSyntax(SyntaxIdentifier.IndicationMessage)]
    public class IndicationMessage: CommandMessage {}

}
