using System;
using System.Data.SqlClient;

using QUASADEX.Interfaces;
using QUASADEX.Diagnostics;
using Common;


namespace QUASADEX.Converter
{
    public abstract class ConversionRule : IConversionRule
    {
        /// <summary>
        /// Shared across all rule types; Interlocked keeps sequence numbers unique when rules are
        /// constructed on several threads.
        /// </summary>
        private static int _seqseed;
        private readonly int _sequence;

        protected ConversionRule()
        {
            _sequence = System.Threading.Interlocked.Increment(ref _seqseed);
        }

        public override string ToString()
        {
            return GetType().Name + "(" + _sequence + ")";
        }

        /// <summary>
        /// By default a null result from a rule is rejected by ConversionRuleApplication; override
        /// to return true for rules that may legitimately yield null.
        /// </summary>
        public virtual bool AllowNullResult => false;

        internal virtual void OnApplied(object argument, object result)
        {
        }

        /// <summary>
        /// Applies this conversion to the specified argument.
        /// </summary>
        /// <param name="ec">
        /// The execution context.
        /// </param>
        /// <param name="argument">
        /// The argument to convert.
        /// </param>
        /// <returns>
        /// An object that has possibly been converted.
        /// </returns>
        public object Apply(IExecutionContext ec, object argument)
        {
            object result;

            // The application wrapper records the argument's type before conversion so the effect
            // check and trace can report input and output types.
            using (ConversionRuleApplication trace = new ConversionRuleApplication(argument, this))
            {
                result = OnApply(ec, argument);

                // A null result throws here unless AllowNullResult is true; non-null results
                // trigger OnApplied and optional tracing.
                result = trace.Effect(result);
            }

            return result;
        }

        protected abstract object OnApply(IExecutionContext ec, object argument);

        /// <summary>
        /// Evaluated once when the type is first used, so changing the trace flag afterwards has no
        /// effect on this value.
        /// </summary>
        protected static bool VerboseExceptions = ClassTrace.IsTraceEnabled(typeof(ConverterVerboseErrorTraceFlag));
    }
}
