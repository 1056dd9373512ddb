/*
 * Result record that pairs a request handle object with its ObjectState value.
 */
namespace QUASADEX.Commands.Security;

using StereoTypes;

public class CertificateRequestResult
    {
        public object RequestHandle;
        public QUASADEX.ObjectState State;
    }
