namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts credentials from and to the forms the commands use.
    /// </summary>
    public interface ICredentialConverter
    {
        ICredentialObject ConvertToCredentialObject(IExecutionContext ec, object argument);

        object ConvertToAuthenticationData(IExecutionContext ec, object argument);
    }
}
