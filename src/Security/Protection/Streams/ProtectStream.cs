/*
 * Encrypts an input stream as it is read: the output is the IV block unless OmitIV, then the
 * counter-mode ciphertext of the input, then the GHASH tag unless OmitTag. ProcessRead steps
 * through the states Initial, Reading, EndOfFile and Final, refilling the shared buffer only after
 * SatisfyRead has drained it. A reset rewinds the input and returns to Initial, so the next read
 * starts again with a newly generated IV.
 */
using System;
using System.IO;
using Security.Interfaces;
using Common;
using Security.Interfaces.Protection;

namespace Security.Protection.Streams
{
    /// <summary>
    /// implements an SP 800-38D GCM protection stream.
    /// </summary>

    public class ProtectStream : ProtectionStreamBase
    {

        private readonly Stream _input;
        private readonly Buffer _buffer;
        private long _logicalposition;


        /// <summary>
        /// ProtectStream does not override IsResetSupported, so the getter defers to the base,
        /// which throws.
        /// </summary>
        public override long Position
        {
            get => IsResetSupported() ? _input.Position : base.Position;
            set => base.Position = value;
        }



        public ProtectStream(IStreamProtectionSupport p, Stream input, StreamProtectOptions options = null)
            : base(p, options)
        {

            _input = input ?? throw new ArgumentNullException();
            _buffer = new Buffer();

            AddHandler<ReadEvent>(ProcessRead);
            AddHandler<ResetEvent>(ProcessReset);
        }



        void ProcessRead(ReadEvent e)
        {

            try
            {

                while (SatisfyRead(_buffer, e))
                {

                    if ((State is Initial))
                    {
                        Initialize();
                        SetState(new Reading());
                    }
                    else if ((State is Reading))
                    {
                        PopulateBuffer();
                    }
                    else if ((State is EndOfFile))
                    {
                        ComputeTag();
                    }
                    else if ((State is Final))
                    {
                        break;
                    }
                    else
                        throw new InvalidOperationException();


                } // while (SatisfyRead...)

                e.Complete();

            }
            catch (Exception x)
            {
                e.Complete(x);
            }
        }



        void ProcessReset(ResetEvent e)
        {
            _input.Seek(0, SeekOrigin.Begin);
            _buffer.Clear();
            _logicalposition = 0;

            SetState(new Initial());

        }





        private void Initialize()
        {

            byte[] iv = P.GenerateIV();

            this.Initialize(iv);

            // The IV fills the first block of the buffer and is emitted as-is, ahead of any
            // ciphertext.
            if (!Options.OmitIV)
            {
                Array.Copy(iv, 0, _buffer.Data, 0, this.BlockSize);
                _buffer.W = this.BlockSize;
            }


        }


        private void PopulateBuffer()
        {

            // Encryption starts after whatever the buffer already holds: 16 bytes of IV on the
            // first fill, 0 afterwards because SatisfyRead resets W.
            int offset = _buffer.W;

            // EndOfFile is set before the last chunk is processed, so those bytes are still
            // encrypted and hashed below.
            if (PopulateReadBuffer(_buffer, _input))
            {
                SetState(new EndOfFile());
            }


            int count = _buffer.W - offset;


            var com = new CounterModeOperation(P, Y0);
            // The keystream is positioned by the count of bytes already encrypted: a first fill of
            // 1008 bytes after the IV puts the next fill's first byte at position 1008.
            com.XorBuffer(_buffer.Data, offset, count, _logicalposition);



            if (!Options.OmitTag)
            {
                // GHASH is fed the ciphertext, after the XOR.
                GHASH.Write(_buffer.Data, offset, count);
            }

            _logicalposition += count;



        } 



        private void ComputeTag()
        {

            if (!Options.OmitTag)
            {
                var t = GHASH.ComputeTag(KTag);
                // With OmitTag the buffer stays empty, so the next loop pass reaches Final and the
                // read ends.
                Array.Copy(t, _buffer.Data, this.BlockSize);
                _buffer.W = this.BlockSize;
            }


            SetState(new Final());
        }


    }  // ProtectStream


}
