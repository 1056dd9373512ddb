/*
 * Turns a "scheme:text" argument or bare text into a plain-text password handle; only the
 * "password" scheme is accepted.
 */
using System;
using Common;
using Security.Passwords;
using System.Linq;
using Security.Handles;

namespace Security
{
    public static class PasswordFactory {
        public static Interfaces.Passwords.IPasswordHandle Parse(string argument) {
            // Splits at the first colon only, so "password:a:b" keeps "a:b" as the text, while
            // "password:" yields one segment.
            var segments = argument.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
            Interfaces.Passwords.IPasswordHandle password;
            switch (segments[0]) {
                case "password":
                    // A missing text part becomes an empty password.
                    password = new PlainTextPassword(segments.Skip(1).FirstOrDefault() ?? string.Empty);
                    break;
                default:
                    throw new NotSupportedException($"E4661-08: password scheme {segments[0].Quote()} was not supported.");
            }
            return password;
        }

        public static Interfaces.Passwords.IPasswordHandle FromPlainText(string password) {
            return new PlainTextPassword(password ?? string.Empty);
        }
    }
}
