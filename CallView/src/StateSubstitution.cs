/*
 * Maps a device's call state to the state shown, turning "overflowNQ" into "canceling" for devices
 * listed as a group and passing other states through.
 */
using Core;
using System.Resources;

namespace CallView
{
    class StateSubstitution
    {
        public string SubstitutedState { get; set; }

        public StateSubstitution(DeviceState deviceState)
        {
            switch (deviceState.deviceCallState)
            {
                // For a non-group device, SubstitutedState stays null.
                case "overflowNQ":
                    if ((GetFromDN.GetName(deviceState.device, "group")!=null))
                    {
                        this.SubstitutedState = "canceling";
                    }
                    break;

                default:
                    this.SubstitutedState = deviceState.deviceCallState;
                    break;
            }


        }

    }
}
