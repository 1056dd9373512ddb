using Cube.Exceptions;
using Cube.Interface;
using System;

namespace Cube.Validation
{
    /// <summary>
    /// Provides sanity checks and normalization of dispatcher-bound arguments.
    /// </summary>
    public static class ProviderValidator
    {
        /// <summary>
        /// An anchor or content key counts as valid only when it is exactly 32 bytes long; null and
        /// every other length are rejected.
        /// </summary>
        public static bool IsValidAnchor(byte[] d) => (d != null) && (d.Length == 32);

        /// <summary>
        /// Normalizes attachment parameters and checks for required keying material.
        /// </summary>
        /// <param name="parameters">Parameter arguments.</param>
        /// <returns>Normalized parameters.</returns>
        public static AttachmentParameters ValidateAttachmentParameter(AttachmentParameters parameters)
        {
            // The checks run in a fixed order, so a request with several faults reports the
            // content-key error first. The same instance comes back unchanged, and parameters must
            // not be null.
            if (!IsValidAnchor(parameters.ContentKey)) {
                throw new ParameterException("E2034-03: CUBE attachment parameters missing or invalid content-key."); }

            if (String.IsNullOrEmpty(parameters.ContentType)) {
                throw new ParameterException("E2034-02: CUBE method ATTACH requires [ContentType] parameter."); }

            // Access control may only be set together with a signature; a signature without access
            // control is still accepted.
            if (parameters.Signature == null && parameters.Access != null) {
                throw new ParameterException("E2034-05: CUBE method ATTACH signature required for access control."); }

            return parameters;
        }

        /// <summary>
        /// Normalizes CUBE HEAD method parameters.
        /// </summary>
        /// <param name="argument">Method parameters.</param>
        /// <returns>Normalized parameters.</returns>
        /// <exception cref="ArgumentException">Unknown parameter type given.</exception>
        public static HeadParameters ValidateHeadParameters(object argument)
        {
            // A missing HEAD argument becomes a default instance rather than null, so callers
            // never have to null-check the result.
            if (argument == null) {
                return new HeadParameters();
            }

            if (argument is HeadParameters p) {
                return p;
            }

            // A bare retention record is wrapped as a policy update, matching what the
            // HeadParameters(RetentionParameters) constructor sets.
            if (argument is RetentionParameters rp) {
                return new HeadParameters() {
                    UpdatePolicy = true,
                    Retention = rp
                };
            }

            throw new ArgumentException($"E2137-42: CUBE method HEAD unsupported argument [{argument}].");
        }

        /// <summary>
        /// Normalizes CUBE GET method parameters.
        /// </summary>
        /// <param name="argument">Method parameters.</param>
        /// <param name="create">Create object if not present.</param>
        /// <returns>Normalized parameters.</returns>
        /// <exception cref="ArgumentException">Unknown parameter type given.</exception>
        public static GetParameters ValidateGetParameters(object argument, bool create = false)
        {
            // Unlike HEAD and PUT, a null GET argument yields null unless create is true, so
            // callers must allow for "no parameters".
            if (argument == null) {
                return create ? new GetParameters() : null;
            }

            if (argument is GetParameters p) {
                return p;
            }

            throw new ArgumentException($"E2465-12: CUBE method GET unsupported argument [{argument}].");
        }

        /// <summary>
        /// Normalizes PUT method parameters.
        /// </summary>
        /// <param name="p">Method parameters.</param>
        /// <returns>Normalized parameters.</returns>
        /// <exception cref="ArgumentException">Unknown parameter type given.</exception>
        public static PutParameters ValidatePutParameters(object p)
        {
            if (p == null) {
                return new PutParameters();
            }

            if (p is PutParameters q) {
                return q;
            }
 
            // A single retention record and an array of retention infos are each wrapped; any
            // other type, including a bare RetentionInfo, is rejected.
            if (p is RetentionParameters rp) {
                return new PutParameters() { Retention = rp };
            }

            if (p is RetentionInfo[] rip) {
                return new PutParameters() { RetentionInfos = rip };
            }

            throw new ArgumentException($"E2154-09: CUBE method PUT parameter [{p}] was not accepted.");
        }
    }
}
