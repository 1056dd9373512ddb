namespace Communication.Client.SMTP.Implementation
{
}
