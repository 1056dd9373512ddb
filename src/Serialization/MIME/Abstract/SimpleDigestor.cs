using System.Collections.Generic;
using System.Text;
using Serialization.MIME.Headers;

namespace Serialization.MIME.Abstract
{
	/// <summary>
	/// Implements Digestor: follows simple canonicalization rules defined by
	/// DomainKeys Identified Mail (DKIM) Signatures RFC 4871.
	/// </summary>
	internal abstract class SimpleDigestor : Digestor
	{
		public SimpleDigestor(string key) : base(key)
		{
		}

		public override void WriteHeaders(IEnumerable<IMimeHeader> headers)
		{
			foreach (IMimeHeader header in headers) {
				// Headers are hashed as "Name: Value" CRLF, in UTF-8 and without any changes.
				// The signature header is written without a trailing CRLF.
				byte[] detail = Encoding.UTF8.GetBytes(header.Name + ": " + header.Value + (header is DkimSignatureHeader ? "" : "\r\n"));
				base.WriteToBeDigested(detail, 0, detail.Length);
			}
		}

		#region Digestor

		/// <summary>
		/// State 0 is content, 1 is after CR, 2 is after CRLF. _linecount holds line ends until
		/// content arrives, so only trailing empty lines are dropped.
		/// </summary>
		private int _state = 0, _linecount = 0;

		public override void Write(byte[] buffer, int offset, int length)
		{
			char c;
			int x0, x1;
			x0 = x1 = offset;
			for (x1 = offset; x1 < offset + length; x1++) {
				c = (char)buffer[x1];
				if (_state == 0) {
					if (c == '\r') {
						WDown(buffer, x0, x1 - x0);
						x0 = x1;
						_state = 1;
					}
				} else if (1 == _state) {
					if (c == '\n') {
						_linecount++;
						_state = 2;
					} else {
						// A lone CR is content: the CR is written along with the text around it.
						WDown(buffer, x0, x1 - x0);
						x0 = x1;
						_state = 0;
					}
				} else if (2 == _state) {
					if (c == '\r') {
						x0 = x1;
						_state = 1;
					} else {
						x0 = x1;
						_state = 0;
					}
				}
			}
			// A CR at the end of a buffer is held until the next call decides whether it ends a
			// line.
			if (_state == 0 && x0 < x1) {
				WDown(buffer, x0, x1 - x0);
			}
		}

		protected override void OnBeforeGetValue()
		{
			// Complete unfinished line if wanted: empty line
			if (base.WantBody) {
				// Ends the body with a single CRLF.
				WDown2(CRLF, 0, CRLF.Length);
			}
		}

		private void WDown(byte[] buffer, int offset, int length)
		{
			while (0 < _linecount) {
				WDown2(CRLF, 0, CRLF.Length);
				_linecount--;
			}
			WDown2(buffer, offset, length);
		}

		private void WDown2(byte[] buffer, int offset, int length)
		{
			base.WriteToBeDigested(buffer, offset, length);
		}


		#endregion
	}

}
