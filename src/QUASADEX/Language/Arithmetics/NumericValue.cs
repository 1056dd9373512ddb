namespace QUASADEX.Language.Arithmetics
{
    using QUASADEX.Attributes;
    using QUASADEX.Interfaces;
    using QUASADEX.StereoTypes.Language;

    using System;

    /// <summary>
    /// This is the base class for numeric values in the CFSL language. It is a little more flexible
    /// than that of the C# IConvertible interface.
    /// </summary>
    [HtmlConverter("NumericValueToHtmlConverter")]
    public abstract class NumericValue : IHaveANumericValue, IObjectWithStereoType
    {
        /// <summary>
        /// Computed on every read through the subclass, so it is a boxed int, long or double
        /// depending on the type.
        /// </summary>
        public object BaseValue { get => GetNumericValue(); }

        /// <summary>
        /// The string representation of this object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return GetType().Name;
        }

        protected abstract object GetNumericValue();

        /// <summary>
        /// This gets the kind of object this is.
        /// </summary>
        /// <returns></returns>
        public StereoType GetKind() => new NumericValueStereoType();

        /// <summary>
        /// Combines this value with another using the specified operator.
        /// </summary>
        /// <param name="opid"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public IHaveANumericValue CombineArithmetically(
            ArithmeticOperatorIdentifier opid, 
            IHaveANumericValue right)
        {
            // Public entry point that hands off to the subclass implementation.
            return Combine(opid, right);
        }

        protected abstract IHaveANumericValue Combine(ArithmeticOperatorIdentifier opid, IHaveANumericValue right);

        protected Exception OperatorUnsupported(ArithmeticOperatorIdentifier opid)
        {
            // The message names the operator and the type of the left operand.
            return new NotSupportedException("E2171-25: operator [" + opid + "] is not supported on [" + this + "].");
        }

        protected Exception NumericTypeUnsupported(object argument)
        {
            return new NotSupportedException("E2171-26: right-hand argument [" + argument + "] not supported on [" + this + "].");
        }
    }

    public abstract class IntegralNumericValue : NumericValue
    {
    }
}
