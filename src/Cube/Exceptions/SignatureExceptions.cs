using Cube.Interface;
using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// An abstraction class for signature exceptions used to make catching of specific
    /// exceptions easier.  You can catch the class <see cref="SignatureException"/> and get all
    /// signature-related exceptions, such as <see cref="SignerUnavailableException"/> or
    /// <see cref="SignerMismatchException"/>.
    /// </summary>
    [Serializable]
    public abstract class SignatureException : Exception, IProviderException
    {
        /// <summary>
        /// Abstract, so it is only ever thrown through one of the concrete signature exceptions
        /// below. Catching this type covers all of them.
        /// </summary>
        public SignatureException(string message) : base(message) { }
    }

    /// <summary>
    /// A mismatch between the provided signer name and the signer names counted in a signature.
    /// </summary>
    public class SignerMismatchException : SignatureException
    {
        /// <summary>
        /// Carries only a message and no signer names, so any names must be put into the message
        /// text.
        /// </summary>
        public SignerMismatchException(string message) : base(message) { }

    }

    /// <summary>
    /// Raised if the signer of an analysis is not available.  This may happen if the evaluation
    /// of a rule is cancelled before the evaluation was still running.
    /// </summary>
    public class SignerUnavailableException : SignatureException
    {
        /// <summary>
        /// Carries only a message. Callers catch it as a SignatureException or as this type.
        /// </summary>
        public SignerUnavailableException(string message) : base(message) { }
    }
}
