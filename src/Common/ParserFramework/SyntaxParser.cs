/*
 * Parses text or token streams into objects using rules from a ProductionCache, through a stack of
 * SyntaxReductionStack instances where the top one receives each token through Reduce.
 * ProcessTokens drives the loop, while callbacks made during reduction (CompleteSelection,
 * ProcessOneOf, EndOfProduction, ParsingError) push or pop stacks, put tokens back for re-reading
 * and set a one-shot break flag that ends the innermost, possibly nested, token loop. Popping a
 * stack hands its result, after any suffix extensions, to the stack below it. Per-parse state
 * lives in fields, so the public Parse calls are serialized by one lock on the instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;

using Common.ParserFramework.Abstract;
using Common.ParserFramework.Exceptions;
using Common.ParserFramework.Parsing;
using Common.ParserFramework.Results;
using Common.ParserFramework.Syntax;
using Common.ParserFramework.TraceFlags;
using Common.Tokenization;
using Common.Tokens;

namespace Common.ParserFramework
{
    public class SyntaxParser
    {
        public string BaseURI { get; set; }

        private SyntaxParser()
        {
            // Binds to the shared ProductionCache.Instance; the cache-taking constructor below
            // falls back to it as well when given null.
            _cache = ProductionCache.Instance;
        }

        private SyntaxParser(ProductionCache cache)
        {
            _cache = cache ?? ProductionCache.Instance;
        }

        /// <summary>
        /// Parser constructor by grammar and parameters.
        /// </summary>
        /// <param name="production">The grammar production specifying the syntax for the parser w.r.t. this call.</param>
        /// <param name="target">Parameter identifying variable receiving parsed values.</param>
        public SyntaxParser(Production production, object target = null) : this()
        {
            // The production is compiled into a transition table on every construction of this
            // overload.
            Table table = new TableGenerator().Generate(production);
            Trace("[SyntaxParser] on production:\n{0}", table.ToDebugString());
            this._toprules = new TableRuleCollection(table);
            
            
            // Initialize uses this as the Result of the bottom ParsingStack; it plays no part when
            // the top rules are a SelectClassRule.
            this._target = target;

        }

        /// <summary>
        /// Parser constructor setup with known types.
        /// </summary>
        /// <param name="classtype">SPF decorated type identifying the top-level parsing rules for the parser.</param>
        public SyntaxParser(Type classtype) : this()
        {
            this._toprules = _cache.GetSelectionRules(classtype);
        }

        /// <summary>
        /// Parser constructor setup with known types.
        /// </summary>
        /// <param name="classtype">SPF decorated type identifying the top-level parsing rules for the parser.</param>
        public SyntaxParser(ProductionCache cache, Type classtype) : this(cache)
        {
            this._toprules = _cache.GetSelectionRules(classtype);
        }

        /// <summary>
        /// Parser constructor setup with known types.
        /// </summary>
        /// <param name="types">Collection of known syntax and parsing types.</param>
        public SyntaxParser(ProductionCache cache, TypeCollection types) : this(cache)
        {
            this._toprules = _cache.GetSelectionRules(types);
        }

        /// <summary>
        /// Parser constructor setup with known types.
        /// </summary>
        /// <param name="types">Collection of known syntax and parsing types.</param>
        public SyntaxParser(Type[] types) : this()
        {
            TypeCollection thetypes = new TypeCollection(types);
            // The types are loaded into the cache before their selection rules are requested from
            // it.
            _cache.LoadTypes(thetypes, false);
            this._toprules = _cache.GetSelectionRules(thetypes);
        }

        public object Parse(string text)
        {
            object ret;
            // The lock wraps the whole try/finally, so _tokenizer is cleared before the lock is
            // released; the nested Parse(tokens) takes the same lock again, which the Monitor
            // allows on the owning thread.
            lock (this._lockobj)
            try
            {
                // A fresh reader per call is held in _tokenizer so CompleteSelection can push
                // tokenizer rule sets while this text is parsed.
                _tokenizer = this.CreateTokenReader();
                var tokens = _tokenizer.Read(text);
                ret = this.Parse(tokens);
            }
            finally
            {
                _tokenizer = null;
            }

            return ret;
        }

        public object Parse(string text, out IEnumerable<Token> tokens)
        {
            object ret;
            lock (this._lockobj)
            try
            {
                _tokenizer = this.CreateTokenReader();
                // ReadToken queues every token it pulls from the enumerator, whitespace and
                // comments included, while put-back tokens are not queued again, so the caller
                // gets the tokens actually read, once each, in read order.
                _tokenresults = new Queue<Token>();

                var intokens = _tokenizer.Read(text);
                ret = this.Parse(intokens);
                // The queue object stays reachable through the out parameter after the field is
                // reset in finally.
                tokens = _tokenresults;
            }
            finally
            {
                _tokenresults = null;
                _tokenizer = null;
            }

            return ret;
        }

        /// <summary>
        /// Parse a token stream.
        /// </summary>
        /// <param name="tokens">Token stream resulting from an invocation of a tokenizer.</param>
        /// <returns>Parsed object/data.</returns>
        public object Parse(IEnumerable<Token> tokens)
        {
            lock (this._lockobj)
            {
                return this.ParseGuarded(tokens);
            }
        }

        /// <summary>
        /// Complete a XOR-selection.
        /// </summary>
        /// <param name="type">Selected type.</param>
        /// <param name="la">Lookahead token.</param>
        /// <param name="first">First token of selection.</param>
        /// <param name="last">Last token of selection.</param>
        internal void CompleteSelection(Type type, Token la, Token first, Token last)
        {
            // Only concrete types can be created for a completed selection.
            if (type.IsAbstract)
            {
                throw new ArgumentException("L2102-07: unable to instanciate abstract type [" + type.Name + "].");
            }

            // The selection stack is popped without a result, so nothing is reduced into the stack
            // below; the new instance travels instead as the Result of the ParsingStack pushed
            // further down.
            this.PopRules(null);
            object result;
            try
            {
                result = this.CreateInstance(type);
            }
            catch (Exception e)
            {
                // Creation failures are wrapped together with the current lookahead token.
                throw new ClassCreationException(this.LookAhead, type, e);
            }

            // Selection bounds are recorded only when both boundary tokens are known.
            if (first != null && last != null)
            {
                this.AssociateTokenWithResult(first, result, TokenResultPosition.SelectionStart);
                this.AssociateTokenWithResult(last, result, TokenResultPosition.SelectionEnd);
            }

            ReductionRuleCollection productionRules = this.Cache.GetRules(type);
            if (productionRules == null)
            {
                throw new ClassSyntaxNotFoundException("L2052-11: no syntax specification for type [" + type.Name + "].");
            }

            if (!(productionRules is ParsingClassRules))
            {
                throw new ArgumentException("L2102-08: expected [ParsingClassRules] got [" + productionRules + "].");
            }

            ParsingStack stack = new ParsingStack(this, productionRules);
            stack.Result = result;

            SyntaxTokenizerAttribute attribute = type.GetCustomAttribute<SyntaxTokenizerAttribute>();
            // Only a parse started from text can switch rules; on the token-stream overload
            // _tokenizer is null and the tokens given are parsed as read.
            if (attribute != null && _tokenizer != null)
            {
                this.Trace("use tokenizer rules [{0}] ...", attribute.RuleType);
                TokenizerRuleCollection rules = (TokenizerRuleCollection) Activator.CreateInstance(attribute.RuleType);

                // The lookahead is handed to the tokenizer together with the new rule set and is
                // not put back, so la is cleared to skip the putback at the end.
                _tokenizer.PushRuleSet(rules, LookAhead);
                stack.TokenizerRuleSet = rules;

                la = null;
            }

            // Rules are configured before the push, so the stack is complete when it starts
            // receiving tokens.
            stack.ConfigureRules();
            this.PushRules(stack);

            if (la != null)
            {
                // ReadToken serves the putback queue before the enumerator, so the new class stack
                // sees this lookahead first.
                this.PutbackToken(la);
            }
        }

        internal object CreateInstance(Type type)
        {
            this.Trace("OBJECT [{0}] CREATE ...", type.Name);
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Runs a nested token loop over a SelectionStack for the given types until a one-shot
        /// break ends it, then validates the top stack and pops it with the result, which PopRules
        /// reduces into the enclosing stack; the same result is also returned.
        /// </summary>
        internal object ProcessOneOf(TypeCollection types, Token la)
        {
            this.Trace("BEGIN ONE OF [{0}] ...", types.Types.Select(t => t.Name).ToSeparatorList(" "));
            ReductionRuleCollection ruleSet = this.Cache.GetSelectionRules(types);
            SelectionStack stack = new SelectionStack(this, (SelectClassRule)ruleSet);

            this.PushRules(stack);
            if (la != null)
            {
                this.PutbackToken(la);
            }
            this.ProcessTokens();

            // The top stack at this point is whatever remained once the inner loop broke, which
            // can be the class ParsingStack that CompleteSelection put in place of the selection
            // stack.
            object result = this.Stack.Validate();
            this.Trace("COMPLETED [{0}]", result.GetType().Name);
            this.PopRules(result);

            return result;
        }

        /// <summary>
        /// Ends the current production: the lookahead is queued again for the enclosing stack, and
        /// _breakonce stops only the innermost ProcessTokens loop, which clears the flag before
        /// leaving.
        /// </summary>
        internal void EndOfProduction(Token la)
        {
            this.PutbackToken(la);
            this._breakonce = true;
            this.Trace("PRODUCTION TERMINATED");
        }

        /// <summary>
        /// Process the extensions for the given argument.
        /// </summary>
        /// <param name="argument"></param>
        internal void ProcessExtension(object argument)
        {
            this.Trace("[ProcessExtension] [{0}] ...", argument.GetType().Name);
            ReductionRuleCollection rules;

            Type type = argument.GetType();
            // A failed suffix-rule lookup is reported as the lookahead being rejected by the
            // syntax; a null rule set pushes nothing.
            try
            {
                rules = this.Cache.GetSuffixRules(type);
            }
            catch (Exception e)
            {
                string message = "unable to parse token '" + LookAhead + "': the syntax does not accept it and no extension found for argument type [" + type.Name + "].";
                throw new SyntaxParsingException(LookAhead, message, e);
            }

            if (rules != null)
            {
                ParsingStack pstack = new ParsingStack(this, rules);
                // Suffix rules continue from the existing value, passed as Argument instead of a
                // new Result.
                pstack.Argument = argument;
                pstack.ConfigureRules();   
                PushRules(pstack);
            }
        }

        /// <summary>
        /// Wraps the argument with suffix rules while the last token read is an Identifier. The
        /// suffix stack runs its own nested loop, is validated and popped with null, so nothing is
        /// reduced into the parent here. A true return means argument was replaced, and PopRules
        /// loops until false, so a value followed by two suffix matches is wrapped twice, each time
        /// using the rules for the new value's type.
        /// </summary>
        internal bool ProcessExtensions2(ref object argument)
        {
            Type type = argument.GetType();

            ReductionRuleCollection rules = this.Cache.GetSuffixRules(type);
            if (rules == null)
            {
                return false;
            }

            // LookAhead is the token most recently handed to Reduce, not an unread token.
            if (!(LookAhead is Identifier))
            {
                return false;
            }

            this.Trace("EXTENSIONS OF [{0}]: {1}", argument.GetType().Name, rules);

            ParsingStack stack = new ParsingStack(this, rules);
            stack.Argument = argument;
            stack.IsSuffix = true;
            stack.ConfigureRules();

            this.PushRules(stack);
            this.ProcessTokens();

            object result = this.Stack.Validate();
            this.PopRules(null);

            if (result == null)
            {
                return false;
            }

            argument = result;
            return true;
        }

        /// <summary>
        /// Decides whether an error may close the current stack: if Validate throws, false is
        /// returned and nothing changes; otherwise the offending token is queued for the enclosing
        /// stack and the innermost loop is broken.
        /// </summary>
        internal bool ParsingError(SyntaxReductionStack stack, object la)
        {
            this.Trace("error:\n{0}", stack.ToSeparatorList(" "));
            try
            {
                stack.Validate();
            }
            catch (Exception)
            {
                return false;
            }

            if (la is Token)
            {
                this.PutbackToken((Token)la);
            }

            this._breakonce = true;
            return true;
        }

        /// <summary>
        /// Stops when no stacks remain, input is exhausted, or a callback set _breakonce;
        /// ProcessOneOf and ProcessExtensions2 call this method again from inside Reduce, and each
        /// flag is consumed by the innermost running loop.
        /// </summary>
        private void ProcessTokens()
        {
            while (true)
            {
                if (_stack.Count == 0)
                {
                    break;
                }

                Token token;
                if (!this.ReadToken(out token))
                {
                    break;
                }

                if (this.ShowTokens)
                {
                    Log.Debug(
                        "[SP] ==> {0,-20} {1} [ {2} ]", 
                        token,
                        (this.Stack is SelectionStack ? "S" : "P"),
                        this.Stack.ToSeparatorList(" "));
                }

                // Recorded before Reduce so callbacks reading LookAhead see the token being
                // reduced.
                _lastoken = token;

                this.Stack.Reduce(token);
                if (this._breakonce)
                {
                    // Cleared before breaking so the enclosing loop keeps reading instead of
                    // stopping too.
                    this._breakonce = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Read a non-whitespace non-comment token from stream ...
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private bool ReadToken(out Token token)
        {
            bool ret;
            do
            {
                // Put-back tokens are served first, in the order they were queued.
                if (_putback.Any())
                {
                    token = _putback.Dequeue();
                    ret = true;
                }
                else if (_tokenit.MoveNext())
                {
                    token = _tokenit.Current;
                    if (_tokenresults != null)
                    {
                        // Recorded before the ignore check, so whitespace and comments also reach
                        // the caller of the out-tokens overload.
                        _tokenresults.Enqueue(token);
                    }

                    ret = true;
                }
                else
                {
                    // An exhausted enumerator yields null, and an is-test on null is false, so the
                    // loop ends here instead of spinning.
                    token = null;
                    ret = false;
                }
            } while (this.ShouldTokenBeIgnored(token));

            if (ret && token is EndOfFile)
            {
                // Setting _eof ends the outer loop in ParseGuarded and stops PopRules from pushing
                // extensions on the bottom result.
                this._eof = token;
                this.Trace("EOF");
            }
            return ret;
        }
        
        [Conditional("DEBUG")]
        private void PrintStackState(string affix, object result = null)
        {
            this.Trace("{0} ({1}) ...", this.Stack, affix);
        }

        /// <summary>
        /// Associate the token with the result at the given position.
        /// </summary>
        /// <param name="token">Token to track position.</param>
        /// <param name="result">Result to be tracked.</param>
        /// <param name="position">Flag indication current position to be associated with result.</param>
        private void AssociateTokenWithResult(Token token, object result, TokenResultPosition position)
        {
            TokenResult tokenResult;
            // Each call attaches a separate TokenResult holding the one position given.
            token.WithResult(tokenResult = new TokenResult(result));
            tokenResult.AddPosition(position);
        }

        private bool ShouldTokenBeIgnored(Token token)
        {
            // Tokens of these kinds are skipped by ReadToken and never reach Reduce.
            return (token is Whitespace) || (token is Comment);
        }

        private void PushRules(SyntaxReductionStack pstack)
        {
            _stack.Push(pstack);
            this.PrintStackState("push");
        }

        private void PopRules(object result)
        {
            // The popped stack's output is appended first; _output is never cleared, so Output
            // accumulates across parses on the same instance.
            _output.AppendLine(this.Stack.Output);
            _stack.Pop();
            if (_stack.Count > 0)
            {
                this.PrintStackState("pop", result);
                if (result != null)
                {
                    this.Trace("RESULT [{0}]", result.GetType().Name);
                    // Suffix extensions transform the result before the new top stack receives it.
                    while (this.ProcessExtensions2(ref result))
                    {
                    }

                    this.Stack.Reduce(result);
                    this.AssociateTokenWithResult(_lastoken, result, TokenResultPosition.ProductionEnd);
                }
            }
            else
            {
                // When the bottom stack is popped before EOF, a suffix stack for the result is
                // pushed if the cache has rules for its type; without one, the next round in
                // ParseGuarded finds no stack and throws.
                if (result != null && _eof == null)
                {
                    this.ProcessExtension(result);
                }
            }
        }

        private TokenReader CreateTokenReader()
        {
            TokenReader tokenizer = new TokenReader();
            tokenizer.Settings.DefaultRuleSet = this.RuleSet;
            // Whitespace and comment tokens are kept in the stream; ReadToken skips them but
            // records them for the out-tokens overload.
            tokenizer.Settings.OmitWhitespace = false;
            tokenizer.Settings.BaseURI = this.BaseURI;

            return tokenizer;
        }

        /// <summary>
        /// Parse a token stream.
        /// </summary>
        /// <param name="tokens">Token stream resulting from an invocation of a tokenizer.</param>
        /// <returns>Parsed object/data.</returns>
        private object ParseGuarded(IEnumerable<Token> tokens)
        {
            // Loops until an EndOfFile token is read, each round running the token loop,
            // validating the top stack and popping it. After EOF the remaining stacks are unwound
            // one at a time: each parent is reduced with the EOF token and validated to give the
            // next result, so the final value comes from the bottom stack.
            object result = null;
            bool fail = false;

            this.Trace("START ...");

            try
            {

                this.Initialize(tokens);
                while (this._eof == null)
                {
                    try
                    {
                        this.ProcessTokens();
                        if (this.Stack == null)
                        {
                            // Reached when the bottom stack was popped before EOF and no extension
                            // stack replaced it.
                            throw new SyntaxParsingException(
                                LookAhead,
                                "E2140-25: syntax reduction stack is empty, parsing failed near " +
                                LookAhead.ToString().Quote() + "."
                            );
                        }

                        result = this.Stack.Validate();
                        if (this.LookAhead != null)
                        {
                            this.AssociateTokenWithResult(this.LookAhead, result, TokenResultPosition.ProductionEnd);

                        }
                    }
                    catch (Exception e)
                    {
                        this.Trace("error [{0}] token {1}: {2}", e.GetType().Name, this.LookAhead, e.Message);
                        // Marking failure keeps the finally block from popping stacks, which would
                        // otherwise reduce results into them after the error.
                        fail = true;
                        throw e;
                    }

                    this.PopRules(result);
                }

                while (_stack.Any())
                {
                    this.PopRules(result);
                    if (_stack.Any())
                    {
                        // Each parent gets the EOF token so it can finish its own production
                        // before validation.
                        this.Stack.Reduce(_eof);
                        result = this.Stack.Validate();

                        this.AssociateTokenWithResult(this._eof, result, TokenResultPosition.ProductionEnd);
                    }
                }

            }
            finally
            {
                if (!fail)
                {
                    while (_stack.Any())
                    {
                        this.PopRules(result);
                    }
                }

                // The stack is dropped on every exit; Initialize builds a new one for the next
                // parse.
                _stack = null;
            }

            this.Trace("FINAL RESULT [{0}]", result);
            return result;
        }

        private void Initialize(IEnumerable<Token> tokens)
        {
            // Per-parse state is rebuilt here; _output, _lastoken and _breakonce are left as they
            // were.
            _putback = new Queue<Token>();
            _errors = new List<Exception>();
            _stack = new Stack<SyntaxReductionStack>();
            _tokenit = tokens.GetEnumerator();
            _eof = null;

            if (_toprules == null)
            {
                throw new ArgumentException("E2549-03: SPF rules are unspecified.");
            }

            // Selection rules start with a SelectionStack; any other rule set starts with a
            // delimited ParsingStack that carries _target as its Result.
            SelectClassRule classrules = this._toprules as SelectClassRule;
            if (classrules != null)
            {
                this.PushRules(new SelectionStack(this, classrules));
            }
            else
            {
                this.PushRules(new ParsingStack(this, _toprules)
                {
                    IsDelimited = true,
                    Result = _target

                }.ConfigureRules());
            }
        }

        internal object GetNearestResult()
        {
            // Stack enumeration runs from top to bottom, so this returns the Result of the
            // innermost ParsingStack holding a non-null Result, or null when none does.
            return this._stack.OfType<ParsingStack>().Select(e => e.Result).OfType<object>().FirstOrDefault();
        }

        /// <summary>
        /// Puts a token back into stream.
        /// </summary>
        /// <param name="token">Token to put back into stream.</param>
        private void PutbackToken(Token token)
        {
            if (this.ShowTokens)
            {
                this.Trace("<== {0}", token);
            }

            // Tokens are appended, so several put back in turn are re-read in that same order
            // before new input.
            _putback.Enqueue(token);
        }

        /// <summary>
        /// Accumulated output of the syntax reduction stacks.
        /// </summary>
        public string Output { get { return this._output.ToString(); } }

        public Tokenization.TokenizerRuleCollection RuleSet { get; set; }

        public ProductionCache Cache { get { return this._cache; } }

        /// <summary>
        /// Stack for individual parsing rules.
        /// </summary>
        private SyntaxReductionStack Stack { get { return _stack.Count > 0 ? _stack.Peek() : null; } }
        
        /// <summary>
        /// Despite the name, this is the last token read rather than a token peeked ahead.
        /// </summary>
        internal Token LookAhead =>  this._lastoken;

        /// <summary>
        /// Object added to parser context for syntax processing callbacks.
        /// </summary>
        public object ContextObject { get; set; }

        /// <summary>
        /// Whether tokens are logged while parsing.
        /// </summary>
        public bool ShowTokens = false;

        /// <summary>
        /// Reference to stack undergoing processing.
        /// </summary>
        private Stack<SyntaxReductionStack> _stack;
        
        /// <summary>
        /// Output construction 
        /// </summary>
        StringBuilder _output = new StringBuilder();

        /// <summary>
        /// Token stream input to the parser.
        /// </summary>
        private System.Collections.Generic.IEnumerator<Token> _tokenit;

        /// <summary>
        /// Collection of tokens that have been pushed back in the stream to be re-processed.
        /// </summary>
        private Queue<Token> _putback;

        /// <summary>
        /// Guards every public Parse entry, since token position, stacks and queues are instance
        /// fields.
        /// </summary>
        private readonly object _lockobj = new object();

        private object _target;

        /// <summary>
        /// One-shot flag set by EndOfProduction and ParsingError and cleared by the first
        /// ProcessTokens loop that sees it.
        /// </summary>
        private bool _breakonce;

        private Token _lastoken;

        private List<Exception> _errors;

        private readonly ProductionCache _cache;

        private ReductionRuleCollection _toprules;

        /// <summary>
        /// Null until an EndOfFile token is read; reset by Initialize.
        /// </summary>
        private Token _eof;

        /// <summary>
        /// Non-null only during a Parse call that started from text.
        /// </summary>
        private TokenReader _tokenizer;

        /// <summary>
        /// Non-null only during the out-tokens overload; collects each token pulled from the
        /// enumerator.
        /// </summary>
        private Queue<Token> _tokenresults;

        /// <summary>
        /// Compiled out unless DEBUG is defined; indents 3 spaces per stacked rule set, so two
        /// stacks give six spaces.
        /// </summary>
        [Conditional("DEBUG")]
        internal void Trace(string format, params object[] args)
        {
            if (ClassTrace.IsTraceEnabled(typeof(TraceSyntaxParserGeneral)))
            {
                string indentspace = new string(' ', this.IndentLevel);
                Log.Debug(indentspace + format, args);
            }
        }

        private int IndentLevel
        {
            get { return this._stack == null ? 0 : 3 * _stack.Count; }
        }
    }
}
