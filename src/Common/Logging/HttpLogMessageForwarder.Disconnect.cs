namespace Common.Logging {
    public partial class HttpLogMessageForwarder {
        /// <summary>
        /// Forgets the location and returns to Initial; queued messages stay until Connect
        /// supplies a location again.
        /// </summary>
        private void ProcessDisconnect(DisconnectEvent e) {
            if(State is Initial || State is Final || State is Disposing) {
                ReportUnhandledEvent(e);
            }
            else {
                Location = null;
                SetState(new Initial());
            }
        }
    }
}
