namespace Communication.Server.DIGID
{
    internal class AcceptorLocatorParser
    {
    }
}
