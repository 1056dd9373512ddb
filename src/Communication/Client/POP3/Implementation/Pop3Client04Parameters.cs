/*
 * Holds the port, which starts at DefaultPort and is checked through
 * ValidateEventProcessing(false) on every set, and the InitiallySecure flag.
 */
using System.Net.Sockets;

namespace Communication.Client.POP3.Implementation
{
    public abstract class Pop3Client04Parameters : Pop3Client03IO
    {
        private int _port;
        public override int Port { get => _port; set => SetPort(value); }
        public override bool InitiallySecure { get; set; }

        protected Pop3Client04Parameters()
        {
            _port = DefaultPort;
        }

        private void SetPort(int value)
        {
            ValidateEventProcessing(false);
            _port = value;
        }

        
    }
}
