namespace Communication.Client.WebSocket
{
	/// <summary>
	/// Decoded frame header; PayloadOffset and PayloadLength locate the payload in the buffer.
	/// </summary>
	public class WebSocketFrameHeader
	{
		/// <summary>
		/// This is a final frame.
		/// </summary>
		/// <remarks>
		/// Otherwise, subsequent data frames follow.
		/// </remarks>
		public bool IsFinal;

		/// <summary>
		/// JavaScript in the client browser will mask data for enhanced security.
		/// </summary>
		public bool IsMasked;

		/// <summary>
		/// Data masking key if masking is specified;
		/// MUST be present if the mask bit is set, and MUST NOT be present otherwise.
		/// </summary>
		public byte[] MaskingKey;

		/// <summary>
		/// See section 5.2 of RFC6455 for op-code definitions.
		/// The most relevant codes are \x01 (text) and \x02 (binary).
		/// </summary>
		public WebSocketCode Code;

		/// <summary>
		/// Number of octets in the payload.
		/// </summary>
		public long PayloadLength;

		/// <summary>
		/// Position of the payload within the stream/buffer .
		/// </summary>
		public int PayloadOffset;

        /// <summary>
        /// Offset of the first byte after the payload. For example, offset 2 with length 125 gives
        /// 127.
        /// </summary>
        public long Limit
            => PayloadOffset + PayloadLength;
    }
}
