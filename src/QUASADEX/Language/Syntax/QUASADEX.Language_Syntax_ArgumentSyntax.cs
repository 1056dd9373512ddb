/*
 * Holds one parsed argument, which may be named. The grammar feeds each parsed expression to
 * SetValue: the first lands in Value, and a second one after '=' moves the first into ID.
 */
using System;

using Common;

using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using QUASADEX.Language.Abstract;
using QUASADEX.Language.Converters;

namespace QUASADEX.Language.Syntax
{
    /// <summary>
    /// Represents a single argument to a function or operator.
    /// </summary>
    [SyntaxSpecification(
        @"
        Argument = 
        (
            ExpressionSyntax . SetValue($) .
        );

        Argument 
        [
            '=' Argument
        ]
    "
    )]
    public class ArgumentSyntax
    {
        public IVariableIdentifier ID = null;

        public object Value = null;

        /// <summary>
        /// For "x = 5", the first call sets Value to x. The second call finds an
        /// IVariableIdentifier there, moves it to ID and stores 5. A second call when Value holds
        /// anything else throws E2171-10.
        /// </summary>
        private void SetValue(object value)
        {
            if (Value == null)
            {
                Value = value;
            }
            else if (Value is IVariableIdentifier)
            {
                ID = (IVariableIdentifier)Value;
                Value = value;
            }
            else
                throw new ArgumentException("E2171-10: QUASADEX argument left side must be a variable-identifier.");
        }

        private void SetNumericValue(String value)
        {
            SetValue(new NumericLiteralSyntax(value));
        }

        private void SetStringValue(String value)
        {
            SetValue(new QuotedLiteralSyntax(value));
        }

        private void SetNullValue()
        {
            SetValue(new NullSyntax());
        }
    }
}
