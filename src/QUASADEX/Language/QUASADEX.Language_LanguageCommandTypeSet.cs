/*
 * Declares the type set for the QUASADEX language: a fixed list of identifier, expression, syntax,
 * stereo-type, command and numeric types, plus two nested type sets for runtime type references
 * and command type-set descriptors. Callers reach the fixed list through GetAdditionalTypes and
 * the nested sets through GetTypeSets. GetTypes is not listed here; it comes from the GetAllTypes
 * call on this instance.
 */
using System;
using System.Collections.Generic;
using Common;

using QUASADEX.Interfaces;
using QUASADEX.Commands;
using QUASADEX.Diagnostics;
using QUASADEX.StereoTypes.Language;
using QUASADEX.Language.Abstract;
using QUASADEX.Language.Syntax;
using QUASADEX.Language.Arithmetics;

namespace QUASADEX.Language
{
    public class LanguageCommandTypeSet : ICompositeTypeSet
    {
        /// <summary>
        /// Static and shared by every instance. The array's order is the listing order, and the
        /// indentation only groups related entries visually without nesting them. Interfaces and
        /// abstract bases sit in the list next to the concrete syntax and command classes.
        /// </summary>
        private static readonly Type[] _types
            = {
                  typeof(IVariableIdentifier),

                      typeof(ICommandWithResult),

                      typeof(QUASADEX.Language.Abstract.IExpressionFactor),

                      typeof(IConditionSyntax),

                  // stereo-types

                  typeof(StereoType),

                  typeof(QUASADEX.StereoTypes.UnknownStereoType),    

                  typeof(QUASADEX.StereoTypes.Language.ValueStereoType),

                  typeof(QUASADEX.StereoTypes.Language.NumericValueStereoType),

                  typeof(QUASADEX.StereoTypes.Language.BooleanValueStereoType),

                  typeof(QUASADEX.StereoTypes.Language.StringValueStereoType),

                  typeof(QUASADEX.StereoTypes.Language.NumericValueStereoType),

                  // language syntax

                      typeof(QUASADEX.Language.Syntax.LiteralSyntax),

                      typeof(QUASADEX.Language.Syntax.QuotedLiteralSyntax),

                          typeof(QUASADEX.Language.Syntax.NumericLiteralSyntax),

                  typeof(KeyValuePairSyntax),

                  typeof(QUASADEX.Language.Abstract.IExpressionFactor),

                      typeof(IArgumentListSyntax),

                  typeof(IExpectCommand),

                      typeof(IProtectedValue),

                      typeof(IEvaluateCommand),

                      typeof(QUASADEX.Language.Syntax.ExpressionSyntax),

                      typeof(QUASADEX.Language.Syntax.LabelSyntax),

                      typeof(QUASADEX.Language.Syntax.TimeSpecifierSyntax),

                  typeof(QUASADEX.Language.Syntax.ArgumentSyntax),

                      typeof(QUASADEX.Language.Syntax.ArgumentListSyntax),

                      typeof(TimeSpecifierSyntax),

                      typeof(TimeRangeSyntax),

                      typeof(InitializerArgumentSyntax),

                      typeof(InitializerListSyntax),

                      typeof(InvocationSyntax),

                      typeof(OperatorSyntax),

                          typeof(UnaryOperatorSyntax),

                          typeof(BinaryOperatorSyntax),

                          typeof(NameValueDictionarySyntax),

                  typeof(Commands.LanguageCommand),

                      typeof(QUASADEX.Commands.ICommandBase),

                          typeof(QUASADEX.Commands.CommandSequence),

                          typeof(QUASADEX.Language.Commands.ReturnCommand),

                          typeof(QUASADEX.Language.Commands.CreateObjectCommand),

                          // functions

                          typeof(QUASADEX.Language.Syntax.ParameterSyntax),

                          typeof(QUASADEX.Language.Syntax.ParameterListSyntax),

                  typeof(QUASADEX.Commands.JsonBinaryIdentifier),

                      typeof(QUASADEX.Commands.Language.AssetValueSyntax),

                          typeof(Arithmetics.NumericValue),

                              typeof(IntegralNumericValue),

                                  typeof(PlatformIntegerNumericValue),
              };

        /// <summary>
        /// An iterator: each enumeration creates new instances of both nested type sets, runtime
        /// type references first, then the command type-set descriptors.
        /// </summary>
        public IEnumerable<ITypeSet> GetTypeSets()
        {
            yield return new RuntimeTypes.RuntimeTypeReferenceTypeSet();

            yield return new TypeSets.CommandTypeSetDescriptorTypeSet();
        }

        /// <summary>
        /// Expression-bodied; its result depends entirely on GetAllTypes, which is called on this
        /// instance.
        /// </summary>
        public IEnumerable<Type> GetTypes()
            => this.GetAllTypes();

        /// <summary>
        /// Returns the static array itself, so every caller gets the same array object.
        /// </summary>
        public IEnumerable<Type> GetAdditionalTypes()
            => _types;
    }
}
