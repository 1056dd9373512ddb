using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Common;

namespace SQL2DB.BlockDevices {
   using Diagnostics;
   using Interop;


   /// <summary>
   /// SQL2DB File Operations.
   /// </summary>
   internal static class BlockDeviceFOP {


      /// <summary>
      /// Performs FileStream.Read operation independently of the state of associated stream position.
      /// </summary>
      /// <param name="fs">File manager instance for performing the read operation.</param>
      public static void Read(Stream fs, IOParameters io) {
         // Requires a single Read to return the full block; a short read, e.g. at end of file,
         // throws instead of retrying.
         int rb;
         int len = io.Length;
         byte[] rdbuf = new byte[len];
         rb = fs.Read(rdbuf, 0, len);
         if (rb != len) {
            Log.Restraint("E4193-28: @BlockDeviceFOP: " + fs.Position.ToString("X6") + " / " + fs.Length.ToString("X6"));
            throw new ApplicationException("E4193-28: block size mismatch ("
               + len + "," + rb + ").");
         }
         //memcpy
         if (IntPtr.Zero != io.BufferPtr) {
            Marshal.Copy(rdbuf, 0, io.BufferPtr + io.BufferOffset, len);
         }
         else {
            Array.Copy(rdbuf, 0, io.Buffer, io.BufferOffset, len);
         }
      }

      /// <summary>
      /// Common block data structure interface, set all items of a buffer to zero.
      /// </summary>
      /// <param name="io">The buffer section to zero.</param>
      public static void Zero(IOParameters io) {
         if(IntPtr.Zero != io.BufferPtr) {
            NativeMemoryHelper.VdbMemoryZero(io.BufferPtr + io.BufferOffset, io.Length);
         }
         else {
            Array.Clear(io.Buffer, io.BufferOffset, io.Length);
         }
      }


      /// <summary>
      /// Zeroes length bytes of current stream.
      /// </summary>
      /// <param name="s">The stream to zero.</param>
      /// <param name="length">The length to zero.</param>
      public static void ZeroSection(this Stream s, long length) {
         // Writes zeros from the current position in chunks of at most 16384 bytes; e.g. a length
         // of 40000 writes 16384, 16384, then 7232. A length of 0 writes nothing.
         RuntimeChecking.Check(0 <= length, "E4246-04: length must not be negative.");

         const int BSIZE = 16384;
         int bl = (int)Math.Min(length, (long)BSIZE);
         int wb;

         byte[] zs = new byte[bl];

         while (0L < length) {
            wb = (int)Math.Min(length, (long)bl);
            s.Write(zs, 0, wb);
            length -= wb;
         }
      }
   }

}
