namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts expressions from and to the forms the commands use.
    /// </summary>
    public interface IExpressionConverter
    {
        string ConvertToString(IExecutionContext ec, object argument);

        int ConvertToInt32(IExecutionContext ec, object argument);

        double ConvertToDouble(IExecutionContext ec, object argument);

        /// <summary>
        /// A null argument gives defaultvalue.
        /// </summary>
        bool ConvertToBoolean(IExecutionContext ec, object argument, bool defaultvalue = false);

        object Evaluate(IExecutionContext ec, object argument);

        /// <summary>
        /// Returns the argument with the expressions in it evaluated.
        /// </summary>
        object EvaluateExpressions(IExecutionContext ec, object argument);
    }
}
