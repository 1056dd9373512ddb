/*
 * Password abstraction that reports an error, yields plain text, or compares against key bytes.
 */
using System;

namespace Security.Interfaces.Passwords {
	public interface IPasswordHandle {
		Exception Error { get; }
		bool GetPlainText(out string password);
		bool ComparePassword(IPasswordKeyHandle password);
	}
}
