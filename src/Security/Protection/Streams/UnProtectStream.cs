using System;
using System.IO;
using Security.Interfaces;
using Common;
using Security.Interfaces.Protection;
using Security.Exceptions;

namespace Security.Protection.Streams
{


    /// <summary>
    /// implements an SP 800-38D GCM unprotection stream.
    /// </summary>

    public class UnProtectStream : ProtectionStreamBase
    {

        /// <summary>
        /// Protected input laid out as optional IV, then ciphertext, then an optional tag block.
        /// </summary>
        private readonly Stream _input;
        private readonly Buffer _buffer;

        private long _logicalposition;
        /// <summary>
        /// The last block of the data read so far; it is treated as the tag until more input turns
        /// up.
        /// </summary>
        private readonly byte[] _authtag;



        public UnProtectStream(IStreamProtectionSupport p, Stream input, StreamProtectOptions options = null)
            : base(p, options)
        {

            _logicalposition = 0;
            _input = input;
            _buffer = new Buffer();
            _authtag = new byte[BlockSize];

            AddHandler<ReadEvent>(ProcessRead);
        }



        /// <summary>
        /// Decrypts in steps and checks the tag when the input ends; on a tag mismatch the read
        /// fails.
        /// </summary>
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
                        // Filled right away, so the first read already holds data with the tag
                        // block kept back.
                        PopulateBuffer();

                    }
                    else if ((State is Reading))
                    {

                        // unless using omittag, the last record of
                        // the input buffer is the authentication tag.
                        // the subsequent copy simply removes it from
                        // the last record (there may be space) and 
                        // copies it to the to-be-computed tag.
                        // 
                        // we repopulate on each step.  the last read
                        // operation will end at the authtag boundary
                        // (that is, we cannot read beyond the tag).

                        if (!Options.OmitTag)
                        {
                            // The block held back is not a tag after all, because more input
                            // follows; it goes back to the front as ciphertext and is decrypted
                            // with the next fill.
                            Array.Copy(_authtag, _buffer.Data, BlockSize);
                            _buffer.W = BlockSize;
                        }

                        PopulateBuffer();
                    }
                    else if ((State is EndOfFile))
                    {
                        // Plaintext from earlier reads has already been given out before the tag
                        // is checked here.
                        ValidateAuthentication();
                    }
                    else if ((State is Final))
                    {
                        break;
                    }
                    else
                        throw new InvalidOperationException();
                }

                e.Complete();
            }

            catch (Exception x)
            {
                e.Complete(x);
            }

        }


        private void Initialize()
        {

            byte[] iv;

            // Must match the OmitIV setting used when protecting, or the first data block is taken
            // as the IV.
            if (!Options.OmitIV)
            {
                // get the initial block from the frame.
                iv = _input.ReadBuffer(this.BlockSize);
            }
            else
            {
                // use static/transient IV.
                iv = P.GenerateIV();
            }

            this.Initialize(iv);

        }




        class Validating : StateBase { }


        /// <summary>
        /// Validates the authentication of the protected input data.
        /// </summary>
        /// <exception cref="SecurityAuthenticationException"></exception>

        private void ValidateAuthentication()
        {

            if (!Options.OmitTag)
            {

                // The same tag computation as ProtectStream: over ciphertext, keyed with KTag.
                byte[] t = GHASH.ComputeTag(KTag);

                if (!new ByteArrayComparer().Equals(t, _authtag))
                {
                    throw new SecurityAuthenticationException("E2027-05: authentication tag validation error.");
                }
            }


            SetState(new Final());
        }



        /// <summary>
        /// Fills the buffer, holds back its last block as the tag, then hashes and decrypts what is
        /// left.
        /// </summary>
        private void PopulateBuffer()
        {

            if (PopulateReadBuffer(_buffer, _input))
            {
                SetState(new EndOfFile());
            }

            if (!Options.OmitTag)
            {
                // the final block is the authenticator.

                if (_buffer.W < BlockSize)
                {
                    // Input shorter than one block cannot hold a tag.
                    throw new Exception($"E2290-10: protection [{this}] insufficient input, missing authentication tag.");
                }

                Array.Copy(_buffer.Data, _buffer.W - BlockSize, _authtag, 0, BlockSize);
                // The tag block is never decrypted and never hashed.
                _buffer.W -= BlockSize;

                GHASH.Write(_buffer.Data, 0, _buffer.W);
            }

            var com = new CounterModeOperation(P, Y0);
            // Decrypts from index 0, which includes a held-back block moved to the front, so
            // _logicalposition counts that block too.
            com.XorBuffer(_buffer.Data, 0, _buffer.W, _logicalposition);
            _logicalposition += _buffer.W;

        }





    }  // UnProtectStream


}
