/*
 * Waitable event carrying the information key being inquired and a settable slot for the resulting
 * entry.
 */
using Common;
using QUASADEX.Identity.Abstract;

namespace QUASADEX.Identity.Information
{
    internal class InformationInquiryEvent : WaitableEvent
    {
        public InformationInquiryEvent(InformationKey key)
        {
            Key = key;
        }

        public InformationKey Key { get; }
        public IInformationEntry Result { get; set; }
    }
}
