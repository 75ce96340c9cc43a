/*
 * Holds one device's current call details and fills in derived data on demand: a customer name
 * looked up in a SQLite database, an area name from AreaCodes, and per-agent call counts. The
 * direction comes from the dirZone prefix: OUT_P uses the callee, INC_P uses the caller. Lookups
 * need the Core instance passed to the constructor, which supplies the database path. The smaller
 * classes below carry a device's logical, service and statistic values.
 */
using System;

namespace Core
{
    /// <summary>
    /// Clone is a shallow MemberwiseClone, so a copy shares the same callStatistic object and core
    /// reference as the original.
    /// </summary>
    public class DeviceState : ICloneable
    {
        public string device { get; set; }
        public string device_mcr { get; set; }
        public string deviceCallState { get; set; }
        public string trunk { get; set; }
        public string dirZone { get; set; }
        public string callee { get; set; }
        public string caller { get; set; }
        public string callID { get; set; }
        public string calledDev { get; set; }
        public string icdMcr { get; set; }
        public string newCallID { get; set; }

        public string scID { get; set; }

        public string nScID { get; set; }

        public string scID_ToClear { get; set; }

        public long parentCall { get; set; } = 0;

        public string callerArea { get; private set; }
        public string customerName { get; private set; }
        public string AllAlertingDevices { get; set; } = string.Empty;

        public bool RingerActive { get; set; } = false;

        public CallStatistic callStatistic { get; set; }

        /// <summary>
        /// Set only by the DeviceState(Core) constructor; without it both Set methods return null,
        /// and GetAgentCallStatisticByTable dereferences it unchecked.
        /// </summary>
        Core core = null;

        public DeviceState()
        {
            callStatistic = new CallStatistic();
        }
        public DeviceState(Core core)
        {
            this.core = core;
            callStatistic = new CallStatistic();
        }

        public DeviceState(string device, string deviceState)
        {
            this.device = device;
            this.deviceCallState = deviceState;
            callStatistic = new CallStatistic();
        }

        /// <summary>
        /// Stores and returns the name found for the callee (OUT_P) or caller (INC_P). It returns
        /// null if core is null, if neither prefix matches, or if OUT_P has an empty callee. If the
        /// connection cannot be opened, it returns the previously stored customerName. A null
        /// dirZone throws.
        /// </summary>
        public string SetCustomerName()
        {
            if (core != null)
            {
                if (dirZone.StartsWith("OUT_P"))
                {
                    if (!String.IsNullOrEmpty(callee))
                    {
                        using (var conSq = SQLiteQuery.OpenConnection(null, core.settings.dbNetPath))
                            if (conSq != null)
                                customerName = SQLiteQuery.GetCustomerName(callee, conSq);

                        return customerName;
                    }
                }

                if (dirZone.StartsWith("INC_P"))
                {
                    using (var conSq = SQLiteQuery.OpenConnection(null, core.settings.dbNetPath))
                        if (conSq != null)
                            customerName = SQLiteQuery.GetCustomerName(caller, conSq);

                    return customerName;
                }
            }
            return null;
        }

        /// <summary>
        /// Works like SetCustomerName but without a database: an OUT_P call looks up the callee and
        /// an INC_P call looks up the caller. Both results are stored in callerArea. An empty
        /// number on either side yields null.
        /// </summary>
        public string SetCallerArea()
        {
            if (core != null)
            {
                if (dirZone.StartsWith("OUT_P"))
                {
                    if (!String.IsNullOrEmpty(callee))
                    {
                        callerArea = AreaCodes.AreaName(callee);
                        return callerArea;
                    }
                }

                if (dirZone.StartsWith("INC_P"))
                {
                    if (!String.IsNullOrEmpty(caller))
                    {
                        return callerArea = AreaCodes.AreaName(caller);
                    }
                }
            }
            return null;
        }

        public void GetAgentCallStatisticByTable(string group, DateTime start, DateTime end)
        {
            // The statistics database is calls.s3db in the same folder as dbNetPath, so a database
            // path in some folder leads to calls.s3db beside it.
            using (var con = SQLiteQuery.OpenConnection(null, System.IO.Path.GetDirectoryName(core.settings.dbNetPath) + @"\calls.s3db"))
            {
                if (con != null)
                {
                    System.Data.DataTable table = new System.Data.DataTable();
                    // The table is filled once for the start–end range. Each count then filters
                    // that same table by group and this device.
                    SQLiteQuery.GetPrimarySelectionTable(start, end, con, ref table);
                    this.callStatistic.answeredICD_Calls = LinqQuery.GetAnsweredCallsQtyByAgent(group, this.device, table);
                    this.callStatistic.outgoingCalls = LinqQuery.GetOutgoingCallsQtyByAgent(group, this.device, table);
                    this.callStatistic.transferedCalls = LinqQuery.GetTransferedCallsQtyByAgent(group, this.device, table);
                    this.callStatistic.answeredNonICD_Calls = LinqQuery.GetNonICD_AnsweredCallsQtyByAgent(group, this.device, table);
                    this.callStatistic.lostICD_Calls = LinqQuery.GetLostCallsQtyByAgent(group, this.device, table);
                }
            }
        }
        /// <summary>
        /// Only the listed strings become empty. parentCall, AllAlertingDevices, RingerActive,
        /// callStatistic, nScID, scID_ToClear, device_mcr and icdMcr keep their values.
        /// </summary>
        public void Reset()
        {
            callerArea = scID = newCallID = callID = calledDev = caller = callee = dirZone = trunk = deviceCallState = device = 
            customerName = String.Empty;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
    public class DeviceLogicalState
    {
        public string device { get; set; }
        public string deviceLogicalState { get; set; }

        public string group { get; set; }
    }
    public class DeviceServiceState
    {
        public string device { get; set; }
        public string deviceServiceState { get; set; }
    }

    public class CallStatistic
    {
        //agent statistic
        public string workTime { get; set; }
        /// <summary>
        /// The counts start at zero. GetAgentCallStatisticByTable overwrites five of them. It does
        /// not set workTime or notAnsweredICD_Calls.
        /// </summary>
        public int answeredICD_Calls { get; set; } = 0;
        public int transferedCalls { get; set; } = 0;
        public int answeredNonICD_Calls { get; set; } = 0;
        public int notAnsweredICD_Calls { get; set; } = 0;
        public int lostICD_Calls { get; set; } = 0;
        public int outgoingCalls { get; set; } = 0;
    }
}
