namespace Communication.Interfaces
{
    /// <summary>
    /// An open session on a mail box, through which its entries are read.
    /// </summary>
    public interface IMailBoxSession
    {
    }
}
