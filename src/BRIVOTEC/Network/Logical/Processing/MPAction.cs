namespace BRIVOTEC.Network.Logical.Processing
{
	/// <summary>
	/// Defines the state of Message Processor state machine at any point in time.
	/// </summary>
    enum MPAction
    {
		/// <summary>
		/// Steps taken by the message processor; distinct from the states in MPState.
		/// </summary>
		Discard,
		Continue, Register, RecipientWait, RouteWait,
		Authenticate, MessageWait,
		MessageToRoute, MessageToNode, Close,
		MessageTranslate, SendToConnector
	}
}
