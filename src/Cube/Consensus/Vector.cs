using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Cube.Extensions;

namespace Cube.Consensus
{
    /// <summary>
    /// Represents a point as n-dimensional vector.
    /// </summary>
    /// <remarks>
    /// This is an immutable class.
    /// </remarks>
    public class Vector
    {
        /// <summary>
        /// The values of vector in each direction.
        /// </summary>
        private readonly double[] _elements;

        /// <summary>
        /// Gets the number of elements.
        /// </summary>
        public int Length => _elements.Length;

        /// <summary>
        /// Gets the element value for the specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public double this[int index] => _elements[index];

        /// <summary>
        /// Gets the vector as array of integers.
        /// </summary>
        public int[] AsIntegers => _elements.Select(e => (int) e).ToArray();

        /// <summary>
        /// Initializes a new instance of the Vector class.
        /// </summary>
        public Vector()
        {
            _elements = new double[0];
        }

        /// <summary>
        /// Initializes a new instance of the Vector class with the bit based vector in the array.
        /// </summary>
        /// <param name="bytes">The array of bytes.</param>
        public Vector(byte[] bytes, int numbits = -1)
        {
            // A negative numbits means every bit of every byte; a smaller count truncates, a
            // larger one leaves the tail at 0.0.
            int numbytes = bytes.Length;
            if (numbits < 0) numbits = 8 * numbytes;
            _elements = new double[numbits];
            for(int j = 0; j < numbytes; j++)
            {
                var b = bytes[j];
                int i = 0;
                for(int k = 0; k < 8; k++)
                {
                    // Bits are taken least significant first, so byte 0x05 with numbits 4 yields
                    // [1, -1, 1, -1].
                    i = 8 * j + k;
                    if (i >= numbits) break;
                    bool bit = ((b >> k) & 1) != 0;
                    // Set bits map to +1 and clear bits to -1, so the vector is centred on zero
                    // rather than on 0.5.
                    _elements[i] = bit ? 1 : -1; // Central relaxation.
                }
                // Stops the outer loop once numbits elements are filled, so extra input bytes are
                // ignored.
                if (i >= numbits) break;
            }
        }

        /// <summary>
        /// Initializes a new instance of the Vector class with the elements in the array.
        /// </summary>
        /// <param name="v">The IEnumerable of doubles.</param>
        public Vector(IEnumerable<double> v)
        {
            // The sequence is copied into a new array, so later changes to a source array do not
            // reach this vector.
            _elements = v.ToArray();
        }

        /// <summary>
        /// Creates a string the represent the vector.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("[");
            foreach (var v in _elements) sb.AppendFormat(" {0,7:0.000}", v);
            sb.Append(" ]");
            return sb.ToString();
        }

        /// <summary>
        /// Returns string key.
        /// </summary>
        /// <returns></returns>
        public string ToKey()
        {
            var sb = new StringBuilder();
            // Only strictly positive elements become "1"; zero and negative both give "0", so a
            // vector from bits round-trips to its bit pattern.
            foreach (var v in _elements) sb.Append(v > 0 ? "1" : "0");
            return sb.ToString();
        }

        /// <summary>
        /// Calculates the scalar product (dot product) to another vector.
        /// </summary>
        /// <param name="b">Second vector.</param>
        /// <returns></returns>
        public double ScalarProduct(Vector b) => ScalarProduct(this, b);

        /// <summary>
        /// Multiplies every component by a factor.
        /// </summary>
        /// <param name="p">The factor.</param>
        /// <returns>Vector as a result of multiplying.</returns>
        public Vector ScalarMultiply(double p)
        {
            var n = Length;
            var ret = new double[n];
            for (int i = 0; i < n; i++) ret[i] = this[i] * p;
            return new Vector(ret);
        }

        /// <summary>
        /// Normalizes the length of vector to unit length of 1.0.
        /// </summary>
        /// <returns>Normalized vector.</returns>
        public Vector Normalize()
        {
            // Calculate the length.
            double sum = 0.0;
            for (int i = 0; i < Length; i++) sum += this[i] * this[i];
            sum = Math.Sqrt(sum);

            // Divide by the length.
            var r = new double[Length];
            // A zero-length vector divides by zero here, which in double arithmetic gives NaN
            // elements rather than an exception.
            for (int i = 0; i < Length; i++) r[i] = this[i] / sum;
            return new Vector(r);
        }

        /// <summary>
        /// Creates a vector from random bits.
        /// </summary>
        /// <param name="numbits">Number of bits (not bytes).</param>
        /// <returns></returns>        
        public static Vector FromRandomBits(int numbits)
        {
            // Round to byte-level.
            int bits = (numbits + 7) & ~7;
            // The array is sized by the rounded bit count, not by bytes, so numbits 10 allocates
            // 16 bytes where 2 would do; the constructor only reads the first numbits bits.
            var bytes = new byte[bits];
            var prov = RandomNumberGenerator.Create();
            prov.GetBytes(bytes);
            // Passing numbits keeps the result at exactly the requested length, for example 10
            // elements from the rounded 16 bits.
            return new Vector(bytes, numbits);         
        }

        // Handles vector calculations

        /// <summary>
        /// Calculates the scalar product (dot product) of a and b.
        /// </summary>
        /// <param name="a">First vector.</param>
        /// <param name="b">Second vector</param>
        /// <returns></returns>
        public static double ScalarProduct(Vector a, Vector b)
        {
            // Extra elements of the longer vector are ignored, which matches treating the shorter
            // one as padded with zeros.
            int n = Math.Min(a.Length, b.Length);
            double ret = 0.0;
            for (int i = 0; i < n; i++)
                ret += a[i] * b[i];
            return ret;
        }

        /// <summary>
        /// Add the vectors a and b. In case the vectors are of unequal length, the shorter is padded with zeros.
        /// </summary>
        /// <param name="a">First vector.</param>
        /// <param name="b">Second vector.</param>
        /// <returns>The sum of the two vectors.</returns>
        public static Vector Add(Vector a, Vector b)
        {
            // The longer length wins and missing elements count as 0.0, so [1, 2] plus [3] gives
            // [4, 2].
            int n = Math.Max(a.Length, b.Length); // To be kind.
            double[] un = new double[n];
            for (int i = 0; i < n; i++)
            {
                double x = 0.0;
                if (i < a.Length) x += a[i];
                if (i < b.Length) x += b[i];
                un[i] = x;
            }
            return new Vector(un);
        }
    }
}
