/*
 * Wraps a numeric argument as an ObjectReference owned by the current target.
 */
using QUASADEX.Interfaces;
using QUASADEX.RuntimeTypes;
using System;

namespace QUASADEX.Converter.Rules
{
    /// <summary>
    /// The argument to object-reference conversion rule.
    /// </summary>
    public class LongToObjectReferenceConversionRule : RConversionRule<ObjectReference>
    {
        #region methods
        protected override ObjectReference OnApplyR(IExecutionContext ec, object argument)
        {
            ObjectReference reference = new ObjectReference();
            // Convert.ToInt64 accepts convertible numeric types and numeric strings; a null
            // argument gives handle 0, and values outside the long range throw OverflowException.
            reference.Handle = Convert.ToInt64(argument);
            reference.Owner = ec.Target.TargetIdentifier;
            return reference;
        }
        #endregion
    }
}
