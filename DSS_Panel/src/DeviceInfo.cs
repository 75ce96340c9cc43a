/*
 * Holds one device's number, name and state for display, and derives a combined label and a
 * foreground and background brush pair from either a state string or a group-empty flag. The two
 * constructors fill the same fields. The bool overload leaves deviceState unset, and the feature
 * and one-touch properties are filled only through their setters.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace DSS_Panel
{
    class DeviceInfo
    {
        public string deviceDN { get; set; }
        public string deviceName { get; set; }
        public string deviceState { get; set; }
        public string deviceFullName { get; set; }
        public string featureName { get; set; }
        public string oneTouchName { get; set; }
        public string featureValue { get; set; }
        public string oneTouchValue { get; set; }
        public SolidColorBrush stateColor { get; set; }
        public SolidColorBrush backgroundStateColor { get; set; }

        public DeviceInfo(string deviceDn, string deviceName, string deviceState)
        {
            this.deviceDN = deviceDn;
            this.deviceName = deviceName;
            this.deviceState = deviceState;
            // Joins number and name, so "100" and "Lobby" give "100: Lobby".
            this.deviceFullName = deviceDn + ": " + deviceName;
            // Only "ous", "ins", null and "" set colours, and any other string leaves both brushes
            // null. "ous", null and "" all get red on yellow.
            switch (deviceState)
            {
                case "ous":
                    this.stateColor = Brushes.Red;
                    this.backgroundStateColor = Brushes.Yellow;
                    break;
                case "ins":
                    this.stateColor = Brushes.Blue;
                    this.backgroundStateColor = Brushes.White;
                    break;
                case null:
                    this.stateColor = Brushes.Red;
                    this.backgroundStateColor = Brushes.Yellow;
                    break;
                case "":
                    this.stateColor = Brushes.Red;
                    this.backgroundStateColor = Brushes.Yellow;
                    break;
            }
        }

        public DeviceInfo(string deviceDn, string deviceName, bool groupEmpty)
        {
            this.deviceDN = deviceDn;
            this.deviceName = deviceName;            
            this.deviceFullName = deviceDn + ": " + deviceName;
            // An empty group gets black on yellow, and a non-empty one gets blue on white, the
            // same as "ins".
            switch (groupEmpty)
            {
                case true:
                    this.stateColor = Brushes.Black;
                    this.backgroundStateColor = Brushes.Yellow;
                    break;
                case false:
                    this.stateColor = Brushes.Blue;
                    this.backgroundStateColor = Brushes.White;
                    break;               
            }
        }        
    }
}
