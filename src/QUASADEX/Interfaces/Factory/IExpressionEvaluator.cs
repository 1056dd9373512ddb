using System;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactoryAttribute]
    public interface IExpressionEvaluator
    {
        /// <summary>
        /// Sets the status of variable substitution to MUST, where all variables referenced during the evaluation must be present as a valid variable
        /// in the evaluation context.
        /// </summary>
        Boolean RequireVariables { get; set; }

        /// <summary>
        /// One argument can produce several values, so an array is returned.
        /// </summary>
        Object[] Evaluate(Object argument);
    }
}
