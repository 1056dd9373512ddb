/*
 * Applies a conversion to an untyped argument within an execution context and returns the
 * converted object.
 */
namespace QUASADEX.Interfaces
{
    public interface IConversionRule
    {
        #region Methods

        object Apply(IExecutionContext ec, object argument);

        #endregion
    }
}
