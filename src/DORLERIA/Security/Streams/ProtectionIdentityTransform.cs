using System;
using System.Security.Cryptography;
using Common;
using Security.Interfaces;

namespace DORLERIA.Security.Streams
{
    /// <summary>
    /// Performs an identity stream transform that passes data through unchanged.
    /// </summary>
    internal class ProtectionIdentityTransform : ICryptoTransform
    {
        /// <summary>
        /// Releases the resources used by the ICryptoTransform object.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Gets the input block size.
        /// </summary>
        public int InputBlockSize { get => 1; }

        /// <summary>
        /// Gets the output block size.
        /// </summary>
        public int OutputBlockSize { get => 1; }

        /// <summary>
        /// Gets a value indicating whether multiple blocks can be transformed.
        /// </summary>
        public bool CanTransformMultipleBlocks { get => true; }

        /// <summary>
        /// Gets a value indicating whether the current transform can be reused.
        /// </summary>
        public bool CanReuseTransform { get => true; }

        /// <summary>
        /// Transforms the specified region of the input byte array and copies the resulting transform to the specified region of the output byte array.
        /// </summary>
        /// <param name="inputBuffer"></param>
        /// <param name="inputOffset"></param>
        /// <param name="inputCount"></param>
        /// <param name="outputBuffer"></param>
        /// <param name="outputOffset"></param>
        /// <returns></returns>
        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            // With block sizes of 1, any count is a whole number of blocks and the output length
            // always equals inputCount; the output buffer must have room for inputCount bytes at
            // outputOffset.
            System.Array.Copy(inputBuffer, inputOffset, outputBuffer, outputOffset, inputCount);
            return inputCount;
        }

        /// <summary>
        /// Transforms the specified region of the specified byte array.
        /// </summary>
        /// <param name="inputBuffer"></param>
        /// <param name="inputOffset"></param>
        /// <param name="inputCount"></param>
        /// <returns></returns>
        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            // This returns a copy of exactly inputCount bytes, which is empty when the count is
            // zero, so the final block adds no padding.
            return ByteArrayExtensions.Extract(inputBuffer, inputOffset, inputCount);
        }
    }
}
