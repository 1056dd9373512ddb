/*
 * Builds an expression tree while the grammar runs. Operand rules push literals, identifiers and
 * nested syntax onto a private stack, and each operator action pops its operands and pushes a
 * single operator node in their place. Precedence comes from the grammar's nesting: Factor binds
 * tightest, then Term, Expression, Relation and RelationExpression. When the outermost rule
 * finishes, Pop moves the remaining top node into Value. For "a + b * c" the stack receives a, b
 * and c; Binary('*') replaces b and c with one node, then Binary('+') combines a with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;

using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using QUASADEX.Language.Abstract;
using QUASADEX.Language.Converters;

namespace QUASADEX.Language.Syntax
{
    /// <summary>
    /// Represents an expression used in QUASADEX.
    /// </summary>
    [SyntaxSpecification(
        @"
        Factor = 
        (
            identifier-with-suffix . Push(Translate($)) .
            [
                '('
                    [ 
                        IArgumentListSyntax . SetArguments($) . 
                    ]
                ')' . CloseInvoke() .
            ]
        |
            number . PushNumericValue($) .
        |
            separated-string . PushQuotedValue($) .
        |
            quoted-string . PushQuotedValue($) .
        |
            internet-string . PushQuotedValue($) .
        |
            '(' RelationExpression ')'
        |
            NOT Relation . Unary('!') .
        |
            EXISTS Factor . Unary('exists') .
        |
            BINARY Factor . Unary('base32') .
        |
            DATETIME Factor . Unary('datetime') .
        |
            IExpressionFactor . Push($) .
        |
            FROM ICommandWithResult . Push($) .
        |
            TRUE . PushBooleanValue($) .
        |
            FALSE . PushBooleanValue($) .
        )
        ;

        Term = 
            Factor 
            {
                '*' Factor . Binary('*') .
            |
                '/' Factor . Binary('/') .
            |
                LIKE Factor . Binary('like') .
            |
                IS 
                (
                    StereoType . BinaryWithStereoTypeArgument('is', $) .
                |
                    '(' StereoType . BinaryWithStereoTypeArgument('is', $) . ')'
                |
                    NULL . Unary('isnull') .
                )
            }
            ;

        Expression = 
            Term
            {
                '+' Term . Binary('+') .
            |
                '-' Term . Binary('-') .
            |
                '&' Term . Binary('&') .
            }
            ;

        Relation = 
            Expression
            [
                '=' Expression . Binary('==') .
            |
                EQUAL 
                (
                    GREATER Expression . Binary('>=') .
                |
                    LESS Expression . Binary('<=') .
                )
            |
                GREATER  Expression . Binary('>') .
            |
                LESS Expression . Binary('<') .
            ]
            ;

        RelationExpression =
            Relation 
            {
                AND Relation . Binary('&&') .
            |
                OR Relation . Binary('||') .
            }
            ;

        RelationExpression . Value = Pop() .
    "
    )]
    public class ExpressionSyntax
    {
        // Operands waiting for their operator; the final Pop into Value takes the top node.
        private System.Collections.Generic.Stack<object> _stack = new Stack<object>();

        // Set from the last Pop after the outermost rule completes.
        public object Value;

        private void Push(object argument)
        {
            _stack.Push(argument);
        }

        // Invoked when arguments appear inside the parentheses. The identifier pushed just before
        // must be an asset-or-variable identifier; otherwise the call is rejected with E2171-32.
        private void SetArguments(ArgumentListSyntax arglist)
        {
            var function = _stack.Peek();

            if (function is IAssetOrVariableIdentifier)
                ConvertInvoke(arglist);
            else
                throw new ArgumentException("E2171-32: cannot invoke [" + function + "].");
        }

        // Runs at the closing parenthesis whether or not arguments were given. For "f()" the top
        // is still the identifier and becomes an invocation with no arguments. After SetArguments,
        // the top is the invocation already built, and it is wrapped again only if it is itself an
        // asset-or-variable identifier.
        private void CloseInvoke()
        {
            var function = _stack.Peek();

            if (function is IAssetOrVariableIdentifier)
                ConvertInvoke(null);
        }

        // Replaces the identifier on top with an InvocationSyntax. A null list or null Arguments
        // yields an empty argument array, so the node's Arguments is not null.
        private void ConvertInvoke(ArgumentListSyntax arglist)
        {
            var function = _stack.Peek();

            _stack.Pop();

            _stack.Push(new Syntax.InvocationSyntax
            {
                Identifier = function,
                Arguments = (arglist != null ? arglist.Arguments?.ToArray() : null) ?? new object[0]
            });
        }

        private void PushNumericValue(String token)
        {
            Push(new NumericLiteralSyntax(token));
        }

        private void PushBooleanValue(String token)
        {
            Push(new BooleanLiteralSyntax(token));
        }

        private void PushQuotedValue(String token)
        {
            Push(new QuotedLiteralSyntax(token));
        }

        private object Pop()
        {
            return _stack.Pop();
        }

        // Fills the array from its end so operands keep their pushed order: with a then b on the
        // stack, PopMany(2) returns [a, b]. Popping an empty stack throws
        // InvalidOperationException.
        private object[] PopMany(int count)
        {
            var result = new object[count];

            while (count-- > 0)
            {
                result[count] = Pop();
            }

            return result;
        }

        private void Unary(String optoken)
        {
            Push(new Syntax.UnaryOperatorSyntax { Identifier = optoken, Arguments = PopMany(1) });
        }

        private void Binary(String optoken)
        {
            Push(new Syntax.BinaryOperatorSyntax { Identifier = optoken, Arguments = PopMany(2) });
        }

        // Pushes the stereo type as the right operand, so "x is T" produces an 'is' node with
        // arguments [x, T].
        private void BinaryWithStereoTypeArgument(String optoken, StereoType argument)
        {
            Push(argument);
            Binary(optoken);
        }
    }
}
