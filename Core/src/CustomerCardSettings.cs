/*
 * Holds customer card options, keeps the close interval at 1 or more, and offers a shallow Clone
 * for copies.
 */
namespace Core
{
    public class CustomerCardSettings
    {
        public bool MinimalistMode { get; set; }
        public bool OpenAtCall { get; set; }
        public bool CloseAfter { get; set; }
        /// <summary>
        /// Holds 0 until CloseInterval is first set, because the clamp runs only on assignment.
        /// </summary>
        private decimal closeInterval;
        public decimal CloseInterval
        { 
            get { return closeInterval; }
            set 
            {
                // Values below 1 are raised to 1: 0.5 or -3 store 1, while 2.5 stays 2.5.
                if (value < 1m)
                    closeInterval = 1m;
                else
                    closeInterval = value;
            }
        }
        public bool SaveCardContactToServerSpeedDial { get; set; }
        public bool ShowCompanyNickOnly { get; set; }
        public bool GetDataFromWebServer { get; set; }
        public bool RunOnCallFromSipIVR { get; set; }
        public System.Collections.Generic.List<string> IvrExts { get; set; }
        public string WebServerEndPoint { get; set; }
        private int runCardOnEvt;
        public int RunCardOnEvt
        {
            get { return runCardOnEvt; }
            set {
                if (value != runCardOnEvt)
                {
                    runCardOnEvt = value;
                }
            }
        }
        public CustomerCardSettings()
        {
            // Created here so callers can add extensions without a null check.
            IvrExts = new System.Collections.Generic.List<string>();
        }

        public CustomerCardSettings Clone()
        {
            // MemberwiseClone copies fields shallowly, so the clone and the original share one
            // IvrExts list; adding to one shows in the other.
            return (CustomerCardSettings)MemberwiseClone();
        }
    }
}
