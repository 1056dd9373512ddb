/*
 * Holds the server port, 25 unless set; the setter stores any value without checking it.
 */
namespace Communication.Client.SMTP.Implementation
{
    public abstract class SmtpClient04Parameters : SmtpClient03IO
    {
        protected SmtpClient04Parameters() => _port = 25;

        public override int Port { get => _port; set => SetPort(value); }
        private void SetPort(int value) => _port = value;

        private int _port;
    }
}
