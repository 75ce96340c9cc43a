/*
 * Pairs a device string with a list of string arrays, started empty by the constructor.
 */
using System.Collections.Generic;

namespace DSS_Panel
{
    class DevCallStates
    {
        public string device { get; set; }
        public List<string[]> devCallStates { get; set; }
        public DevCallStates()
        {
            devCallStates = new List<string[]>();
        }

    }
}
