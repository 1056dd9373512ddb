/*
 * Applies DKIM relaxed canonicalization and feeds the result to the base digest through
 * WriteToBeDigested. Each header gets a lowercased name and one space per whitespace run in its
 * value, and its line, ended by CRLF unless it is a DkimSignatureHeader, then goes through Write
 * like body text. Write turns each space or tab run inside a line into one space, drops runs at
 * the end of a line, and holds line breaks back until more text arrives. OnBeforeGetValue closes
 * the body with one CRLF when WantBody is set.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Serialization.MIME.Headers;

namespace Serialization.MIME.Abstract
{
	/// <summary>
	/// Follows Relaxed canonicalization rules defined in
	/// RFC 4871 - DomainKeys Identified Mail (DKIM) Signatures
	/// </summary>
	internal abstract class RelaxedDigestor : Digestor
	{
		#region Fields

		/// <summary>
		/// 0 means inside line text, 1 a pending whitespace run, 11 after CR, and 12 after CRLF;
		/// the value survives between Write calls, so a run or a break split across buffers is
		/// still handled.
		/// </summary>
		private int _state;
		private int _linecount;

		#endregion

		#region Constructor

		protected RelaxedDigestor(string key)
			: base(key)
		{
			_state = 0;
		}

		#endregion

		#region WriteHeaders

		public override void WriteHeaders(IEnumerable<IMimeHeader> headers)
		{
			foreach (IMimeHeader header in headers) {
				string line;

				string val = header.Value;
				val = (new Regex(@"\s+")).Replace(val, m => " ");

				line = header.Name.ToLowerInvariant() + ":" + val;
				if (!(header is DkimSignatureHeader)) {
					line += "\r\n";
				}

				byte[] detail = Encoding.ASCII.GetBytes(line);
				Write(detail, 0, detail.Length);
			}
		}
		#endregion

		#region Write

		private static readonly byte[] _space = new byte[] { (byte)' ' };

		public override void Write(byte[] buffer, int offset, int length)
		{
			int lx;
			int d;
			int x0;
			char cb;

			x0 = lx = offset;

			for (d = offset; d < offset + length; d++) {
				cb = (char)buffer[d];
				switch (cb) {
					case '\r':
						if (1 == _state) {
							_state = 11;
						} else if (_state == 0) {
							WriteLineContent(buffer, x0, d - x0);
							_state = 11;
						} else if (12 == _state) {
							_state = 11;
						}
						break;
					case '\n':
						if (11 == _state) {
							_linecount++;
							_state = 12;
						}
						break;
					case '\t':
					case ' ':
						if (10 < _state) {
							x0 = lx = d;
							_state = 0;
						}
						if (_state == 0) {
							_state = 1;
							if (lx < d) {
								WriteLineContent(buffer, lx, d - lx);
							}
						}
						break;
					default:
						if (10 < _state) {
							x0 = lx = d;
							_state = 0;
						}
						if (1 == _state) {
							WriteLineContent(_space, 0, 1);
							_state = 0;
							x0 = lx = d;
						}
						break;
				}
			}
			if (lx < offset + length && _state == 0) {
				WriteLineContent(buffer, lx, offset + length - lx);
			}
		}

		protected override void OnBeforeGetValue()
		{
			// Complete unfinished line if wanted: empty line
			if (base.WantBody) {
				base.WriteToBeDigested(CRLF, 0, CRLF.Length);
			}
		}

		/// <summary>
		/// Flushes deferred breaks first: for "a\r\n\r\nb", "a" is written, _linecount reaches 2,
		/// and both CRLFs go out just before "b".
		/// </summary>
		private void WriteLineContent(byte[] buffer, int offset, int length)
		{
			while (0 < _linecount) {
				base.WriteToBeDigested(CRLF, 0, CRLF.Length);
				_linecount--;
			}
			base.WriteToBeDigested(buffer, offset, length);
		}

		#endregion 
	}
}
