/*
 * Parses a key store listing whose clauses repeat in any order. Translated identifiers and numbers
 * are appended to Sources, plain identifiers and dashed strings are appended to KindsRequested,
 * and AS sets Actor.
 */
namespace QUASADEX.Commands.Security;

using System.Collections.Generic;
using Common;

[SyntaxSpecification(@"
        {
            identifier-with-suffix . AddSource(Translate($)) .
        |
            number . AddSource(MakeLong($)) .
        |
            identifier . AddKind(MakeString($)) .
        |
            dashed-string . AddKind(MakeString($)) .
        |
            AS IdentitySpecifier . Actor = $ .
        } 
    ")]
    public class KeyStoreListCommand : KeyStoreCommand
    {
        /// <summary>
        /// Both lists start empty, so a bare command yields empty Sources and KindsRequested rather
        /// than nulls.
        /// </summary>
        public List<object> Sources = new List<object>(), KindsRequested = new List<object>();

        public object Actor;

        private void AddSource(object argument) => Sources.Add(argument);
        private void AddKind(object argument) => KindsRequested.Add(argument);

    }
