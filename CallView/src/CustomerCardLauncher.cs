using Core;

namespace CallView
{
    /// <summary>
    /// Decides from the customer card settings whether a call opens a card, and asks Core to open it.
    /// </summary>
    public static class CustomerCardLauncher
    {
        /// <summary>
        /// runOnRemote, when not empty, is the number the card is opened for (a call from a SIP IVR);
        /// otherwise the caller of an incoming call or the called party of an outgoing one.
        /// </summary>
        public static void LaunchCard(Core.Core core, CIDLL.CallState callState, string runOnRemote)
        {
            CustomerCardSettings setts = core.settings.CustomerCardSetts;
            if (!setts.OpenAtCall || callState.IsCustomerCardOpen)
                return;

            bool incoming = callState.dir_zone.StartsWith("INC_");
            bool outgoing = callState.dir_zone.StartsWith("OUT_");
            string phone = !string.IsNullOrEmpty(runOnRemote) ? runOnRemote : (incoming ? callState.calling_dev : callState.called_dev);

            switch ((CallEventsToRunCard)setts.RunCardOnEvt)
            {
                case CallEventsToRunCard.incomingCall:
                    if (!incoming) return;
                    break;
                case CallEventsToRunCard.outgoingCall:
                    if (!outgoing) return;
                    break;
                case CallEventsToRunCard.cidReceived:
                    if (!incoming || string.IsNullOrEmpty(phone)) return;
                    break;
                case CallEventsToRunCard.answeredCall:
                    if (callState.CallStatus != "established" && callState.CallStatus != "co_to_ext_screened_transferred") return;
                    break;
                case CallEventsToRunCard.anyCall:
                    if (!incoming && !outgoing) return;
                    break;
                default:
                    return;
            }

            callState.IsCustomerCardOpen = true;
            core.On_EventCustomerCardLaunchRequest(core, phone, callState.CallStateNr, callState.InforowID);
        }
    }
}
