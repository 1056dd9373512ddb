/*
 * Serves as the base for reduction stacks tied to one SyntaxParser. It collects the text written
 * by the statement evaluator's print calls, one line per call, and exposes it through Output.
 * One-of type processing and parsing-error handling are forwarded to the parser, and subclasses
 * decide validation and when the stack is at its stop state.
 */
using Common.ParserFramework.Syntax.Productions;
using Common.Tokens;
using System.Runtime.CompilerServices;
using System.Text;

namespace Common.ParserFramework.Parsing {
    internal abstract class SyntaxReductionStack : ReductionStack {
        private readonly SyntaxParser _parser;

        public SyntaxParser Parser {
            get { return _parser; }
        }

        public string? Output { get { return _output.ToString(); } }
        public bool IsSuffix { get; set; }

        private StringBuilder _output = new();


        public SyntaxReductionStack(SyntaxParser parser, ReductionRuleCollection rules) : base(rules) {
            _parser = parser;
        }

        public abstract object? Validate();
        public abstract bool IsAtStop();

        public void WriteOutput(string? text) {
            _output.AppendLine(text);
        }

        public object? ProcessSyntaxType(TypeCollection predicate, Token la) {
            return Parser.ProcessOneOf(predicate, la);
        }

        public bool ProcessParsingError(ParsingReductionRule rule, object? la) {
            return Parser.ParsingError(this, la);
        }
    }
}
