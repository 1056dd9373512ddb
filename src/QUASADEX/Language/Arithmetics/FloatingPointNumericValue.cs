/*
 * Represents a double-precision value in expressions. Combine widens the right operand to double,
 * applies one of four operators and returns a new instance, so an existing value is never changed.
 */
namespace QUASADEX.Language.Arithmetics
{
    using QUASADEX.Interfaces;

    using System;

    /// <summary>
    /// This class represents a generic floating point number.
    /// </summary>
    public class FloatingPointNumericValue : NumericValue
    {
        private readonly double _value;

        public FloatingPointNumericValue(double value)
        {
            _value = value;
        }

        protected override IHaveANumericValue Combine(ArithmeticOperatorIdentifier opid, IHaveANumericValue right)
        {
            double value = Convert.ToDouble(right.BaseValue);

            switch (opid)
            {
                case ArithmeticOperatorIdentifier.Addition:
                    value = _value + value;
                    break;

                case ArithmeticOperatorIdentifier.Multiplication:
                    value = _value * value;
                    break;

                case ArithmeticOperatorIdentifier.Subtraction:
                    value = _value - value;
                    break;

                case ArithmeticOperatorIdentifier.Division:
                    // Division follows double rules, so a zero divisor gives infinity or NaN
                    // rather than throwing.
                    value = _value / value;
                    break;

                default:
                    throw OperatorUnsupported(opid);
            }

            return new FloatingPointNumericValue(value);
        }

        protected override object GetNumericValue()
        {
            return _value;
        }
    }
}
