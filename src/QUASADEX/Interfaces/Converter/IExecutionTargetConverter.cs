namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts execution targets from and to the forms the commands use.
    /// </summary>
    public interface IExecutionTargetConverter
    {
    }
}
