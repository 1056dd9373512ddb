/*
 * Describes a password login attempt: user name, caller-settable opaque value, password handle,
 * method checks, validation and session upgrade.
 */
using Security.Interfaces.Passwords;

namespace Security {
	public interface IPasswordAuthenticationContext {
		string Username { get; } 
		string Opaque { get; set; }
		IPasswordHandle Password { get; }
		void ApplyPassword(IPasswordHandle password);
		bool Check(string method);
		void SetValid();
		void UpgradeSession(object session);
	}
}
