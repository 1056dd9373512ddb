using Common;
using System;
using System.Security.Cryptography;

namespace QUASADEX
{
    /// <summary>
    /// Identifies a session context based on 160 or 256 bits of random information.
    /// </summary>
    public class SessionIdentifier : QUASADEX.Commands.BinaryIdentifier
    {
        /// <summary>
        /// The zero session identifier.
        /// </summary>
        public static readonly SessionIdentifier Zero = new SessionIdentifier(new byte[32]);

        /// <summary>
        /// Creates an empty instance of a SessionIdentifier.
        /// </summary>
        public SessionIdentifier() { }

        /// <summary>
        /// Creates an instance of a SessionIdentifier based on an existing array of 160 bits (20 bytes) or 256 bits (32 bytes).
        /// The array is cloned only when requested.
        /// </summary>
        public SessionIdentifier(byte[] data, bool clone = false)
        {
            if (data == null)
                throw new ArgumentException("E2883-06: session-identifier data expected.");

            // Both lengths are accepted here, but Parse and CreateRandom only ever produce 32
            // bytes.
            if (data.Length != 32 && data.Length != 20)
                throw new ArgumentException("E2160-17: session-identifier expected 160 or 256 data bits.");

            // Without cloning, the identifier shares the caller's array, so later writes to that
            // array change this identifier and its hash code.
            if (clone)
            {
                this.Data = new byte[data.Length];
                Array.Copy(data, this.Data, data.Length);
            }
            else
            {
                this.Data = data;
            }
        }

        /// <summary>
        /// Creates an object copy of a binary identifier.
        /// </summary>
        public SessionIdentifier(QUASADEX.Commands.BinaryIdentifier binary)
        {
            // The array is shared with the source identifier, not copied.
            this.Data = binary.Data;
        }

        /// <summary>
        /// Creates a session identifier from a random session identifier using the native machine random number generator.
        /// </summary>
        public static SessionIdentifier CreateRandom()
        {
            // 32 random bytes give the 256-bit form; the provider is used once and not disposed.
            var bytes = new byte[32];
            (new System.Security.Cryptography.RNGCryptoServiceProvider()).GetBytes(bytes);
            return new SessionIdentifier(bytes, false);
        }

        /// <summary>
        /// Creates a session identifier only if the given array is not null.
        /// </summary>
        public static SessionIdentifier CreateIf(byte[] id)
        {
            return id == null ? null : new SessionIdentifier(id, false);
        }

        /// <summary>
        /// Parses a session identifier string creating a new version of session.
        /// </summary>
        public static SessionIdentifier Parse(string argument)
        {
            byte[] bytearray;
            // A well-formed base32 string that decodes to 20 bytes is still rejected, so 160-bit
            // identifiers cannot round-trip through Parse.
            if (!Common.Base32Encoding.TryGetBytes(argument, out bytearray) || bytearray.Length != 32)
                throw new ArgumentException("E3634-11: session identifier argument " + argument.Quote() + " was not accepted.");

            return new SessionIdentifier(bytearray, false);
        }

        /// <summary>
        /// Returns a detailed string version of the of identifier.
        /// </summary>
        /// <returns>Returns a string of the session identifier.</returns>
        public override string ToString()
        {
            // The zero identifier and any other instance built with a non-null array print through
            // this branch; only the parameterless constructor can leave Data null here.
            return this.Data == null ? "(null-session-id)" : DigestFormatter.To20String(this.Data);
        }

        /// <summary>
        /// Returns a seven letter string representation of the session identifier.
        /// </summary>
        public string To7String()
        {
            return DigestFormatter.To7String(this.Data);
        }

        /// <summary>
        /// Specifies whether the object is equal to another.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // Equality accepts any BinaryIdentifier with equal bytes, not only SessionIdentifier,
            // so a session id can equal another identifier kind.
            var sid = obj as QUASADEX.Commands.BinaryIdentifier;

            if (sid != null)
                return (new ByteArrayComparer()).Compare(this.Data, sid.Data) == 0;

            return false;
        }

        /// <summary>
        /// Computes the hash code of the object.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 1;

            // Hash is computed over every byte with unchecked int arithmetic; for bytes {1, 2} it
            // is (1*47+1)*47+2 = 2258. Data being null throws here.
            for (int i = 0; i < Data.Length; i++)
                hash = hash * 47 + this.Data[i];

            return hash;
        }
    }
}
