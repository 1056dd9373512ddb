using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using Common;

namespace Communication.Interfaces.DAV
{
	public class DAVLockToken : ILockToken
	{
		public DAVLockSpec Spec { get; }

		public string Key { get; }

		public object LockHandle { get; set; }

        // create a new lock token with a random key

        public DAVLockToken(DAVLockSpec spec)
        {
			Spec = spec;

			// 32 bytes from a cryptographic generator. Base32 at 5 bits per character turns 256
			// bits into 52 characters.
			Byte[] random = new Byte[32];
			RandomNumberGenerator.Create().GetBytes(random);
			
            Key = "quasadex:dav-lock:" + random.ToBase32();
        }

        // build a representative for a lock token by "name"

		public DAVLockToken(DAVLockSpec spec, string token, object handle)
        {
			Spec = spec;
			Key = token;
			LockHandle = handle;
        }

		// build a representative for a lock token resolved from the file system.
		// the token is represented by the lock information object, which has been created by a file system.

		public DAVLockToken(IDAVLockInformation info)
		{
			// Key is never assigned here and stays null. The owner is a fixed placeholder and only
			// the handle comes from info.
			Spec = new DAVLockSpec("unspecified@owner.example");
			LockHandle = info.Handle;
		}

		public override string ToString()
		{
			return $"DAVLockToken({Key})";
        }

		public static bool Validate(string key)
		{
			// Accepts only "quasadex:", optionally followed by "dav-lock:", then exactly 52 uppercase letters or digits.
			var expr = new Regex("^quasadex\\:(dav-lock\\:)?[A-Z0-9]{52}$");
			return expr.IsMatch(key); 
		}
	}
}
