// Stands in for the maker's CommonTypes library: one SMS as the SMS window lists it and the server acknowledges
// it. Its state is shown in a list, so a change of state is announced.
using System;
using System.ComponentModel;

namespace CommonTypes
{
    [Serializable]
    public class Sms : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public string SmsID { get; set; } = Guid.NewGuid().ToString();
        public string Phone { get; set; }
        public string Text { get; set; }
        /// <summary>ID of the window that sent it; null for messages from a list.</summary>
        public string Originator { get; set; }
        /// <summary>Line of the CSV file, 1 for the first line after the header.</summary>
        public int FILELINENUMBER { get; set; }

        private string smsCurrentState;
        public string SmsCurrentState
        {
            get { return smsCurrentState; }
            set
            {
                smsCurrentState = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SmsCurrentState)));
            }
        }
    }

    /// <summary>
    /// An SMS request to the server and, coming back, its acknowledgement with the new state.
    /// </summary>
    [Serializable]
    public class SMS_Command
    {
        public string Command;
        public Sms sms;
        public string Status;
        public long dbID;
    }
}
