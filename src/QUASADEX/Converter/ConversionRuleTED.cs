/*
 * Typed bases that seal the untyped OnApply. AConversionRule casts the argument to A,
 * RConversionRule gives the result type R, and ARConversionRule does both. An argument of the
 * wrong type raises InvalidCastException at the cast, and a null argument fails there too when A
 * is a value type.
 */
using System;
using System.Data.SqlClient;


using QUASADEX.Interfaces;
using Common;


namespace QUASADEX.Converter
{
    public abstract class AConversionRule<A> : ConversionRule
    {
        protected sealed override object OnApply(IExecutionContext ec, object argument)
        {
            return OnApplyA(ec, (A)argument);
        }

        protected abstract object OnApplyA(IExecutionContext ec, A argument);
    }

    public abstract class RConversionRule<R> : ConversionRule
    {
        protected sealed override object OnApply(IExecutionContext ec, object argument)
        {
            return OnApplyR(ec, argument);
        }

        protected abstract R OnApplyR(IExecutionContext ec, object argument);
    }

    public abstract class ARConversionRule<A, R> : ConversionRule
    {
        protected sealed override object OnApply(IExecutionContext ec, object argument)
        {
            return OnApplyAR(ec, (A)argument);
        }

        protected abstract R OnApplyAR(IExecutionContext ec, A argument);
    }
}
