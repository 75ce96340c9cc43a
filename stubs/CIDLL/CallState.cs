// Stands in for the maker's CIDLL library, which no registry serves: written from its callers in this tree.
using System;
using System.Collections.Generic;
using LaNet.XmlUtils;

namespace CIDLL
{
    /// <summary>
    /// One row of the call table. The constructor and CallStateSet take the row's state from a call
    /// event; the message processor and the call view set the other members.
    /// </summary>
    public class CallState
    {
        public Guid InforowID { get; set; }
        public int CallStateNr;
        public string CallStatus;
        public long call_number;

        public string dir_zone;
        public string calling_dev;
        public string called_dev;
        public string alerting_dev;
        public string LastRedirDev;
        public string answ_ext;
        public string call_subj { get; set; }
        public string objProperty0id;

        public string local_state;
        public string ParkCell;
        public string calls_in_front;
        public string Intruder;
        public string callUpdateState;
        public bool no_show;
        public string shortConnectionID { get; set; }
        public string strCurrentConnection;
        public string ConnectionToClear { get; set; }
        public string heldInitiatedScID { get; set; }
        public string monitorCorossRefID;
        public string cross_id;
        public string call_id;
        public string ddi_number;
        public string co_line;
        public string ICD_mcr;
        public string usedCOmcr;
        public string fromEvent;
        public bool cliRouted;
        public string failState;

        public string begin_time;
        public string establih_time;
        public string establish_ext;
        public string end_time;

        public string calls_in_conf;
        public string addedParty;
        public string conf_joining_dev;
        public string conf_leaving_dev;
        public string conferencingDev;
        public List<string> ConfParties = new List<string>();

        public List<string> CallingDevCOS = new List<string>();
        public List<string> CalledDevCOS = new List<string>();
        public List<string> ConnectedDevCOS = new List<string>();
        public List<string> ringingInGroupscID = new List<string>();

        public int UsedContainerMobileDeviceNr = -1;
        public bool ringerActivated;
        public bool connectionActive { get; set; }
        public bool connected_blinking { get; set; }
        public bool IsCustomerCardOpen { get; set; }
        public System.Timers.Timer AppDelayTimer;

        public CallState(string status, int row, string dir_zone, string calling_dev, string called_dev, string lastRedirDev,
            string connected_dev, string myExt, int max_rows, byte[] call_ref, xmlParser msg, string objProperty0id)
        {
            CallStateSet(status, row, dir_zone, calling_dev, called_dev, lastRedirDev, connected_dev, myExt, max_rows, call_ref, msg, objProperty0id);
        }

        /// <summary>
        /// Takes the new status and row, and the parties and states the event carries; what the event
        /// leaves out (null) keeps its earlier value.
        /// </summary>
        public void CallStateSet(string status, int row, string dir_zone, string calling_dev, string called_dev, string lastRedirDev,
            string connected_dev, string myExt, int max_rows, byte[] call_ref, xmlParser msg, string objProperty0id)
        {
            CallStatus = status;
            CallStateNr = row;
            this.dir_zone = dir_zone ?? this.dir_zone;
            this.calling_dev = calling_dev ?? this.calling_dev;
            this.called_dev = called_dev ?? this.called_dev;
            LastRedirDev = lastRedirDev ?? LastRedirDev;
            answ_ext = connected_dev ?? answ_ext;
            this.objProperty0id = objProperty0id ?? this.objProperty0id;
            local_state = Info(msg, "local_state") ?? local_state;
            ParkCell = Info(msg, "park_cell") ?? ParkCell;
            conf_joining_dev = Info(msg, "AddedParty") ?? conf_joining_dev;
            Intruder = Info(msg, "Intruder") ?? Intruder;
        }

        private static string Info(xmlParser msg, string name)
        {
            return msg.FindNode("InfoElement", null, null, name, null, null);
        }
    }
}
