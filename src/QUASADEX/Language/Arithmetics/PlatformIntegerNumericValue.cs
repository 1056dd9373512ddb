/*
 * Holds a 64-bit integer and combines it with another numeric value. An int or long right operand
 * stays in integer arithmetic, except division, which always gives a floating point result. A
 * double right operand is handed to FloatingPointNumericValue, and any other type throws.
 */
namespace QUASADEX.Language.Arithmetics
{
    using QUASADEX.Interfaces;

    using System;

    /// <summary>
    /// This represents the platform integer value, i.e. an integer of a native register width.
    /// </summary>
    public class PlatformIntegerNumericValue : IntegralNumericValue
    {
        private long _value;
        public PlatformIntegerNumericValue(long value)
        {
            _value = value;
        }

        protected override object GetNumericValue()
        {
            return _value;
        }

        protected override IHaveANumericValue Combine(ArithmeticOperatorIdentifier opid, IHaveANumericValue right)
        {
            // A null BaseValue is rejected before any type test, so a missing operand fails with
            // its own error and not the unsupported-type one.
            object rvx = right.BaseValue ?? throw new InvalidOperationException("E2171-27: numeric value required.");
            // Widening int to long lets the single long branch below serve both; for example 7
            // plus int 3 gives long 10.
            if (rvx is int) rvx = Convert.ToInt64(rvx);

            if (rvx is long rv)
            {
                switch (opid)
                {
                    case ArithmeticOperatorIdentifier.Addition:
                        // Addition, subtraction and multiplication use plain long operators, so on
                        // overflow they follow the assembly's checked or unchecked setting.
                        return new PlatformIntegerNumericValue(_value + rv);

                    case ArithmeticOperatorIdentifier.Subtraction:
                        return new PlatformIntegerNumericValue(_value - rv);

                    case ArithmeticOperatorIdentifier.Multiplication:
                        return new PlatformIntegerNumericValue(_value * rv);

                    case ArithmeticOperatorIdentifier.Division:
                        // Both sides are cast to double before dividing, so 7 / 2 gives 3.5 and a
                        // zero divisor gives infinity or NaN instead of a DivideByZeroException.
                        return new FloatingPointNumericValue((double)_value / (double)rv);

                    default:
                        throw OperatorUnsupported(opid);
                }
            }
            else if (rvx is double)
            {
                // The integer is promoted to a floating point value and the same operator is
                // applied there, so 2 + 0.5 gives 2.5.
                return new FloatingPointNumericValue(_value).CombineArithmetically(opid, right);
            }
            else
            {
                // Any BaseValue that is not an int, long or double ends here, for example a float
                // or a decimal.
                throw NumericTypeUnsupported(right);
            }
        }
    }
}
