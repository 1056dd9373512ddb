using Common;
using System;

namespace Cube.Interface.Network
{
    /// <summary>
    /// Identifies a node in a CUBE network.
    /// </summary>
    public sealed class Address : IEquatable<Address>, IComparable<Address>, IComparable
    {
        #region Constants

        /// <summary>
        /// Minimum and maximum are both 32, so a non-broadcast address is exactly 32 bytes long.
        /// </summary>
        public const int MinimumAddressBytes = 32;
        public const int MaximumAddressBytes = 32;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the broadcast address.
        /// </summary>
        public static Address Broadcast => new Address();

        #endregion

        #region Constructors

        /// <summary>
        /// An empty ID stands for the broadcast address.
        /// </summary>
        private Address()
        {
            ID = new byte[0];
        }

        /// <summary>
        /// Initializes a new instance of the Address class.
        /// </summary>
        internal Address(byte[] id)
        {
            // An empty array is allowed and means broadcast. A non-empty array must have at least
            // 32 bytes. Longer arrays are not rejected here. A null array throws
            // NullReferenceException.
            if (id.Length != 0 && id.Length < MinimumAddressBytes)
            {
                throw new ArgumentException("E2401-03: logical address argument " + ByteArrayExtensions.ToHex(id, 0, Int32.MaxValue) + " was not accepted.");
            }
            // Keeps the caller's array without copying it. Changing that array later changes this
            // address.
            ID = id;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a string that represents the current address.
        /// </summary>
        /// <returns>A string that represents the current address.</returns>
        public override String ToString()
        {
            if (ID.Length == 0)
            {
                return "(broadcast)";
            }
            else
            {
                return DigestFormatter.To20String(ID);
            }
        }

        /// <summary>
        /// Returns a string that represents the current address in 7 characters.
        /// </summary>
        /// <returns>A string that represents the current address in 7 characters.</returns>
        public String To7String()
        {
            if (ID.Length == 0)
            {
                return "(bc)    ";
            }
            else
            {
                // Returns the first 8 characters of the 20-character form. The broadcast form
                // "(bc)    " is padded to the same width.
                return DigestFormatter.To20String(ID).Substring(0, 8);
            }
        }

        #endregion

        #region Object Methods

        /// <summary>
        /// This method overrides Object.Equals.
        /// </summary>
        /// <seealso cref="System.Object.Equals(Object)"/>
        public override bool Equals(object obj)
        {
            if (obj is Address)
            {
                // Equality compares the bytes of the two IDs, not the references, so two broadcast
                // instances are equal.
                return new ByteArrayComparer().Compare(ID, (obj as Address).ID) == 0;
            }
            return false;
        }

        /// <summary>
        /// This method overrides Object.GetHashCode.
        /// </summary>
        /// <seealso cref="System.Object.GetHashCode()"/>
        public override int GetHashCode()
        {
            // Must stay consistent with Equals, so the hash is computed from the ID bytes.
            return new ByteArrayComparer().GetHashCode(ID);
        }

        #endregion

        #region Equals

        private static bool Equals(Address a, Address b)
        {
            // Cast to object so that the null checks do not call the overloaded == and recurse.
            var null_a = (object)a == null;
            var null_b = (object)b == null;

            if (null_a && null_b) return true;
            if (null_a || null_b) return false;

            return a.Equals(b);
        }

        public static bool operator ==(Address a, Address b) => Equals(a, b);

        public static bool operator !=(Address a, Address b) => !Equals(a, b);

        #endregion

        #region IComparable members

        /// <summary>
        /// Compares the current object with another object of the same type.
        /// </summary>
        /// <param name="obj">An address that is to be compared with this address.</param>
        /// <returns>
        /// A value that indicates the relative order of the compared addresses.
        /// </returns>
        public int CompareTo(object obj)
        {
            // A null or non-Address argument throws ArgumentException, unlike the usual CompareTo
            // convention where null sorts first.
            if (obj is Address other)
            {
                return new ByteArrayComparer().Compare(ID, other.ID);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Compares the current object with another object of the same type.
        /// </summary>
        /// <param name="other">An address that is to be compared with this address.</param>
        /// <returns>
        /// A value that indicates the relative order of the compared addresses.
        /// </returns>
        public int CompareTo(Address other)
        {
            return CompareTo((object)other);
        }

        #endregion

        #region IEquatable members

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">An address that is to be compared with this address.</param>
        /// <returns>
        /// Returns true, if the given Address is equal to this address, otherwise it returns false.
        /// </returns>
        public bool Equals(Address other)
        {
            return Equals((object)other);
        }

        /// <summary>
        /// Must not be changed after construction, because hashing, equality and the factory cache
        /// all depend on its bytes.
        /// </summary>
        public readonly byte[] ID;

        #endregion
    }
}
