/*
 * Third layer, which runs the password exchange. A client commitment, given as a point URI or a
 * key, starts a new password context; the context's challenge is encoded back to URI form and kept
 * in a ChallengeRequested state. A later verifier is decoded and checked against the requested
 * name. A correct password moves the machine to BindToAccount and leaves the event open. A wrong
 * one queues a not-accepted indication and completes the event without error, so the client may
 * try again.
 */
using QUASADEX;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using Common;
using Security.Interfaces.Passwords;
using System;

namespace Communication.Server.DIGID.Implementation.Client
{
    internal abstract class DigitalIdentityClient03Password : DigitalIdentityClient02AuthenticationData
    {
        // our members

        private DigitalIdentityClient00Abstract.MessageFormat _format;

        // initialization

        protected DigitalIdentityClient03Password(IExecutionTarget target) : base(target)
        {
            return;
        }

        // event processing

        protected override void ProcessCreateChallenge(DigitalIdentityClient00Abstract.CreateChallengeEvent e)
        {
            Exception error = null;

            try
            {
                // perform actions based on state

                if (State is DigitalIdentityClient00Abstract.HostingPossible mp)
                {
                    // From HostingPossible, or again from ChallengeRequested, a fresh context and
                    // challenge replace any earlier one, so a repeated commitment restarts the
                    // exchange.
                    SetState(StartPassword(e));
                }
                else if (State is DigitalIdentityClient00Abstract.ChallengeRequested cp)
                {
                    SetState(StartPassword(e));
                }
                else
                {
                    // The exception is handed back through the event below, not thrown to the
                    // sender.
                    throw new InvalidOperationException("E2109-37: cannot create challenge in state [" + State + "].");
                }
            }
            catch(Exception x)
            {
                error = x;
            }
            // Completion follows the catch, so it runs on both paths and this handler never leaves
            // its event open.
            e?.Complete(error);
        }

        protected override void ProcessPasswordVerify(DigitalIdentityClient00Abstract.PasswordVerifyEvent e)
        {
            Exception error = null;

            bool ok = false;

            try
            {
                // perform actions based on state

                if (State is DigitalIdentityClient00Abstract.ChallengeRequested state)
                {
                    // A wrong password returns false without an exception, so error stays null;
                    // the event is completed as a success while the state stays
                    // ChallengeRequested.
                    if (VerifyPassword(state, e))
                    {
                        // The event goes into BindToAccount uncompleted; entering that state
                        // starts the account binding in the bindings layer's OnStateChanged.
                        SetState(new DigitalIdentityClient00Abstract.BindToAccount(e));
                        ok = true;
                    }
                    else
                    {
                        // NOTICE Specific to services is that they should continue.
                    }                    
                }
                else
                {
                    throw new InvalidOperationException("E2110-13: cannot verify password in state [" + State + "].");
                }
            }
            catch(Exception x)
            {
                error = x;
            }
            // Only a verified password skips completion here; every other outcome, including
            // errors, completes the event now.
            if (!ok)
            {
                e.Complete(error);
            }
        }
        
        // helpers

        private DigitalIdentityClient00Abstract.StateBase StartPassword(DigitalIdentityClient00Abstract.CreateChallengeEvent e)
        {
            TraceSecurity("StartPassword", true, e.Commitment);

            // convert commitment to binary public key

            byte[] clipkey = ValidateCommitment(e.Commitment);

            // create password context

            var context = ((IPasswordService)PasswordManager).CreateContext();

            // generate challenge byte arrays: DH challenge + service commitment to client

            context.GenerateChallenge(clipkey, out byte[] challengedh, out byte[] challengespk);

            // create response parameter to return to client

            var response = "quasadex:2110:2:" + EncodePointToURI(challengedh) +
                                    ":" + EncodePointToURI(challengespk);

            // The response has three header parts followed by two four-part point URIs, for
            // example "quasadex:2110:2:ecc:c256:0xX1:0xY1:ecc:c256:0xX2:0xY2". This is the same
            // layout, with a three-part header, that the verifier decoder reads.
            TraceSecurity("StartPassword", false, (object)response);

            // create next state from context and challenge response to client

            return new DigitalIdentityClient00Abstract.ChallengeRequested(context, response);
        }

        /// <summary>
        /// Decodes the verifier into a 65-byte point r and a 32-byte scalar s, then lets the
        /// context check them for the requested name. Decode errors propagate to
        /// ProcessPasswordVerify, which completes the event with them.
        /// </summary>
        private bool VerifyPassword(DigitalIdentityClient00Abstract.ChallengeRequested state, DigitalIdentityClient00Abstract.PasswordVerifyEvent e)
        {
            bool ok = false;

            // parse context from work state

            var context = state.Context;

            // convert remote data from uri format to binary

            TraceSecurity("VerifyPassword", true, (object)e.Verifier);

            DecodePasswordVerifier(e.Verifier, out byte[] r, out byte[] s);

            // verify login - do the cryptography thing ...

            if (context.VerifyLogin(RequestedName, r, s))
            {
                ok = true;
            }
            else
            {
                // Queued rather than added directly; the indication is stored when
                // ProcessUserIndication handles the event later.
                QueueEvent(new DigitalIdentityClient00Abstract.UserIndicationEvent(new CredentialPasswordNotAcceptedIndication()));
            }
            return ok;
        }
        
        private byte[] ValidateCommitment(object argument)
        {
            // A null commitment is rejected before any context is created.
            argument = argument ?? throw new ArgumentException("E2110-03: client commitment required.");

            return ConvertPointToBinary(argument);
        }
        
        private byte[] ConvertPointToBinary(object argument)
        {
            byte[] k;

            // A URI string is decoded to the 65-byte point with the 0x04 prefix; a key object
            // supplies its raw bytes unchanged and selects no format.
            if (argument is string ss)
            {
                // convert from uri format

                SelectMessageFormat(DigitalIdentityClient00Abstract.MessageFormat.MessageFormatURI);

                k = DecodePointFromURI(ss);
            }
            else if (argument is Security.Key kk)
            {
                // convert from key data

                return kk.RawData;
            }
            else
            {
                throw new NotSupportedException("E2110-02: argument [" + argument + "] was not supported.");
            }
            return k;
        }

        private void SelectMessageFormat(DigitalIdentityClient00Abstract.MessageFormat format)
        {
            _format = format;
        }
        
        private string EncodePointToURI(byte[] argument)
        {
            // Splits the bytes into two equal halves, skipping one leading byte when the length is
            // odd. A 65-byte point gives i = 32 and j = 1, so bytes 1 to 32 and 33 to 64 become X
            // and Y, dropping the 0x04 prefix; a 64-byte input gives j = 0.
            int i = argument.Length / 2;
            int j = argument.Length % 2;

            return new string[]
            {
                "ecc",
                "c256",
                "0x" + argument.Extract(j, i).ToHex(0, int.MaxValue),
                "0x" + argument.Extract(j + i, i).ToHex(0, int.MaxValue),
            }
            .ToSeparatorList(":");
        }
    }
}
