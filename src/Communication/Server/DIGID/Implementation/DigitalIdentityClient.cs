namespace Communication.Server.DIGID.Implementation
{
}
