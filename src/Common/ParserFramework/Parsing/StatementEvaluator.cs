/*
 * Runs the small statement language attached to a reduction rule against a target object and the
 * parsing stack. Evaluate(RuleAction, target) gets the parsed statement from
 * StatementEvaluatorRuleCache and walks its syntax tree. Token references read stack entries,
 * calls resolve methods on the target or the parser's context object, and property assignments
 * write members found through StatementEvaluatorMethodCache. Every value reaching a parameter or
 * member passes through CoerceParameter, and the target is held in a field only for one Evaluate
 * call.
 */
using Common.ParserFramework.Actions;
using Common.ParserFramework.Actions.Expressions;
using Common.ParserFramework.Actions.Statements;
using Common.ParserFramework.Exceptions;
using Common.Tokens;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Common.ParserFramework.Parsing {
    internal class StatementEvaluator {
        #region constructors & factories

        public StatementEvaluator(ParsingStack stack) {
            this._stack = stack;
        }

        #endregion
        private readonly ParsingStack _stack;

        /// <summary>
        /// _target is set only while Evaluate(RuleAction, target) runs and is cleared in its
        /// finally block; _startoken keeps the rule's first token for error reports.
        /// </summary>
        private object _target;
        private Token _startoken;
        private BindingFlags MethodFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Calls to Trace are removed at compile time unless VERBOSE is defined, so their arguments
        /// are not evaluated in other builds.
        /// </summary>
        [Conditional("VERBOSE")]
        private void Trace(string format, params object[] args) {
            Log.Debug(format, args);
        }

        #region evaluation

        public void Evaluate(RuleAction ra, object target) {
            // Any failure, including a rule action with no tokens (First throws) or a failing
            // method call, is wrapped in a RuleStatementException naming the rule.
            try {
                this._target = target;
                this._startoken = ra.Tokens.First();

                var statement = StatementEvaluatorRuleCache.GetStatement(ra);

                Evaluate(statement);
            } catch (Exception ex) {
                throw new RuleStatementException("E2528-06: statement evaluator rule [" + ra + "] failed.", ex);
            } finally {
                _target = null;
            }
        }

        protected virtual object Evaluate(RuleActionSyntax node) {
            if (node is StatementList) {
                return EvaluateList((StatementList) node);
            } else if (node is TokenValue) {
                return EvaluateTokenValue((TokenValue) node);
            } else if (node is Constant) {
                return EvaluateConstant((Constant) node);
            } else if (node is ExpressionStatement) {
                return Evaluate(((ExpressionStatement) node).E);
            } else if (node is Call) {
                return EvaluateCall((Call) node);
            } else if (node is ValueList) {
                return EvaluateValueList((ValueList) node);
            } else if (node is PropertyAssignment) {
                return EvaluatePropertyAssignment((PropertyAssignment) node);
            } else {
                throw new NotImplementedException("E2126-12: [" + (this?.ToString()) + "] unsupported argument [" + (node?.ToString()) + "].");
            }
        }

        protected virtual object EvaluatePropertyAssignment(PropertyAssignment node) {
            object target;

            var name = node.PropertyName;

            // The value is evaluated before the target is fetched, so running without a target
            // fails only after the value expression has run.
            var source = Evaluate(node.Value);

            target = GetTarget();
            // The member is matched by exact name on the target's runtime type, and the value is
            // coerced to the member's declared type before it is set.
            var member = StatementEvaluatorMethodCache.GetDataMember(target.GetType(), name);
            if (member == null)
                throw new ActionMethodNotFoundException("E2171-31: member " + name.Quote() + " was not found on object [" + target + "].");

            source = CoerceParameter(member.Type, source);
            member.SetValue(target, source);

            return null;
        }

        protected virtual object EvaluateValueList(ValueList node) {
            return node.Values.Select(v => Evaluate(v)).ToArray();
        }

        protected virtual object EvaluateCall(Call call) {
            object result;

            // The name print is handled here and is never looked up as a method; every other name
            // goes through InvokeMethod.
            if (call.MethodName == "print") {
                result = Print(call.Arguments);
            } else {
                result = InvokeMethod(call.MethodName, EvaluateCallArgments(call.Arguments));
            }

            return result;
        }

        protected virtual Array EvaluateCallArgments(Expression arguments) {
            // get actual arguments
            if (arguments == null)
                return new object[] { };

            // A ValueList evaluates to object[], which is spread into separate arguments, while a
            // single non-array value becomes a one-element array, so f(a, b) passes two arguments
            // and f(a) passes one.
            var target = Evaluate(arguments);
            Array actualArguemnts;
            if (target.GetType().IsArray)
                actualArguemnts = (Array) target;
            else
                actualArguemnts = new object[] { target };
            return actualArguemnts;
        }

        protected virtual object EvaluateConstant(Constant constant) {
            return constant.Value;
        }

        protected virtual object EvaluateTokenValue(TokenValue node) {
            // Indexes count back from the top of the stack: index 0 reads _stack[-1] and index 1
            // reads _stack[-2]. Only tokens and stack entries are accepted, and they are returned
            // raw for later coercion against the receiving type.
            var source = _stack[-1 - node.Index];

            if (source is Token)
                return source;
            else if (source is StackEntry)
                return source;
            else
                throw new ArgumentException();
        }

        protected virtual object EvaluateList(StatementList stmt) {
            foreach (var statement in stmt.Statements) {
                Evaluate(statement);
            }

            return null;
        }

        private object Print(Expression expression) {
            // A print with no argument writes (null); the text goes to the stack's output buffer
            // and the call yields null.
            object arg = expression == null ? "(null)" : Evaluate(expression);
            _stack.WriteOutput(ValueToText(arg));
            return null;
        }

        private string ValueToText(object value) {
            var sb = new StringBuilder();

            // Arrays are flattened recursively and joined with single spaces, so {a, {b, c}}
            // prints as a b c.
            if (value is Array) {
                foreach (var part in (Array) value) {
                    if (sb.Length > 0) sb.Append(" ");
                    sb.Append(ValueToText(part));
                }
            } else {
                sb.Append(value.ToString());
            }

            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// The target object is any object created as a result of contributions
        /// resulting from the token reduction process.  Example creation of a
        /// composite object.
        /// </summary>
        private object GetTarget() {
            if (_target == null) {
                throw new RuleActionException(this._startoken, "no target associated with statement evaluator.");
            }

            return _target;
        }

        private PropertyInfo GetPropertyInfo(object target, string propertyname) {
            Type t = target.GetType();
            var pinfo = t.GetProperty(propertyname);
            return pinfo;
        }

        private bool FindTargetAndMethod(string methodname, out object target, out MethodInfo method) {
            target = null;
            method = null;

            // Looks first on the target, then on the parser's context object, and stops at the
            // first hit; target ends as the object searched last. Because GetTarget throws without
            // a target, the context object is reached only when a target exists. GetMethod matches
            // by name alone, so an overloaded name raises an exception that is rethrown with the
            // method name.
            for (int i = 1; i <= 2 && null == method; i++) {
                if (i == 1) {
                    target = GetTarget();
                } else {
                    target = _stack.Parser.ContextObject;
                }

                if (target != null) {
                    try {
                        method = target.GetType().GetMethod(methodname, MethodFlags);
                    }
                    catch (Exception ex) {
                        throw new Exception("[StatementEvaluator] failed to resolve action method " + methodname.SQLIDQuote() + ".", ex);
                    }
                }
            }

            return (null != method);
        }
        /// <summary>
        /// Invoke a method where the passed arguments are known to be the actual type
        /// of the receiving method parameters in full sequence at the time of the call.
        /// </summary>
        private object InvokeMethod(string methodname, Array arguments) {
            object target;
            MethodInfo method;
            if (!FindTargetAndMethod(methodname, out target, out method)) {
                throw new ActionMethodNotFoundException("method '" + methodname + "' was not found on object [" + GetTarget().GetType().Name + "] or context.");
            }

            var methodparms = method.GetParameters();

            // The argument count must equal the parameter count exactly, and each argument is
            // coerced to the parameter at the same position.
            if (!(arguments.Length == methodparms.Length)) {
                throw new ArgumentException("method parameter argument mismatch method " + methodname.Quote() + ".");
            }

            object[] actualarguments = new object[arguments.Length];
            for (int i = 0; i < actualarguments.Length; i++) {
                actualarguments[i] = CoerceParameter(methodparms[i].ParameterType, arguments.GetValue(i));
            }

            object result;
            try {
                result = method.Invoke(target, actualarguments);
            } catch (TargetInvocationException ex) {
                var iex = ex.InnerException;
                if (iex != null) {
                    throw new RuleActionException("E3443-01: statement evaluator method [" + methodname + "] call failed [" + iex?.GetType()?.Name + "].", iex);
                }

                throw;
            }

            return result;
        }

        /// <summary>
        /// Coerce a value from the parser state stack into an actual method parameter value.
        /// </summary>
        private object CoerceParameter(Type type, object value) {
            // For value-type and string parameters, a stack entry stands for its last token, so an
            // entry ending in the token 42 passed to an int becomes that token; an entry with no
            // trailing token throws.
            if (type.IsValueType || type == typeof(string)) {
                if (value is StackEntry valueentry) {
                    Token? lasttoken = valueentry.GetLastToken();

                    if (lasttoken == null)
                        throw new ParameterCoercionException("E2528-05: statement evaluator failed to extract token from [" + valueentry.GetTarget() + "].");
                    value = lasttoken;
                }
            }

            // Tokens go to CoerceToken and entries yield their resolved target; other non-null
            // values must already be assignable to the type, and null passes through unchanged.
            if (value is Token token) {
                return CoerceToken(type, token);
            } else if (value is StackEntry entry) {
                return CoerceStackObject(type, entry);
            } else if (value != null) {
                if (!type.IsAssignableFrom(value.GetType())) {
                    throw new ParameterCoercionException("L2052-09: statement evaluator cannot coerce type [" + type.Name + "] from [" + value.GetType().Name + "].");
                }

                return value;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Used for reference-type parameters: the entry's resolved target must be non-null and
        /// assignable to the parameter type, otherwise the exception names the expected and actual
        /// types.
        /// </summary>
        private static object CoerceStackObject(Type type, StackEntry entry) {
            // this could be a token list or an entity with properties

            var target = entry.GetTarget();
            if (target == null)
                throw new Exception("L2052-04: argument is null, expected [" + type.Name + "].");
                
            var actualtype = target.GetType();
            if (type.IsAssignableFrom(actualtype)) {
                return target;
            } else {
                throw new Exception("L2052-05: incompatible argument, expected [" + type.Name + "] got [" + actualtype.Name + "].");
            }
        }

        private static object CoerceToken(Type type, object value) {
            var token = (Token)value;
            // Only the exact types below are converted, so a parameter typed object or as a Token
            // subclass reaches the final throw. Integers must come from DecimalInteger tokens and
            // are parsed with int.Parse or long.Parse, which throw on out-of-range text. Booleans
            // accept only the text 0 or 1, so 1 gives true and 2 throws.
            if (type == typeof(Common.Tokens.Token)) {
                return token;
            } else if (type == typeof(string)) {
                return token.Value;
            } else if (type == typeof(int)) {
                if (token is DecimalInteger) {
                    return int.Parse(token.Value);
                } else {
                    throw new NotImplementedException("Unable to coerce token " + token + " type [" + type.Name + "].");
                }
            } else if (type == typeof(long)) {
                if (token is DecimalInteger) {
                    return long.Parse(token.Value);
                } else {
                    throw new NotImplementedException("Unable to coerce token " + token + " type [" + type.Name + "].");
                }
            } else if (type == typeof(bool)) {
                if (token is DecimalInteger) {
                    if (token.Value == "0")
                        return false;
                    if (token.Value == "1")
                        return true;
                    throw new ArgumentException("token '" + token + "' is not acceptable as a boolean value.");
                } else {
                    throw new ArgumentException("token '" + token + "' is not acceptable as a boolean value.");
                }
            } else {
                throw new NotImplementedException("Unable to coerce token " + token + " type [" + type.Name + "].");
            }
        }


    }
}
