namespace BRIVOTEC.Network.Logical.Processing
{
	/// <summary>
	/// Defines the state of Message Processor state machine at any point in time.
	/// </summary>
    public enum MPState
    {
		/// <summary>
		/// Stages of message processing; Failed and Completed are the end states.
		/// </summary>
		Initial, Register, RecipientWait, Routing, Authentication, Dispatch, WaitMessage, TranslateIncoming,
		Convey, Execute, Transmit, Deliver, Connector,
		Failed, Completed 
	}
}
