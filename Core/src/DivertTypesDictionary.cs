/*
 * Maps each call divert type to the short label shown for it. The constructor rebuilds the static
 * map, so at least one instance must be created before DivertTypesDic is read, and every later
 * construction replaces it. Several types share one label, for example fwdBus and oflwBus both
 * give "FWD".
 */
using LaNet.Call;
using System.Collections.Generic;

namespace Core
{
    public class DivertTypesDictionary
    {
        /// <summary>
        /// A divert type not added below is absent, and reading it through the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        static public Dictionary<LaNet.Call.DivertTypes, string> DivertTypesDic { get; set; }

        public DivertTypesDictionary() {

            DivertTypesDic = new Dictionary<LaNet.Call.DivertTypes, string>();

            DivertTypesDic.Add(DivertTypes.generalRedirection, "CLI");
            DivertTypesDic.Add(DivertTypes.fwdBusDoAnyway, "FWD BSY");
            DivertTypesDic.Add(DivertTypes.oflwdBusDoAnyway, "FWD BSY");
            DivertTypesDic.Add(DivertTypes.fwdBus, "FWD");
            DivertTypesDic.Add(DivertTypes.oflwBus, "FWD");
            DivertTypesDic.Add(DivertTypes.fwdBusDoNoAns, "FWD NA");
            DivertTypesDic.Add(DivertTypes.oflwBusDoNoAns, "FWD NA");
            // No divert gives an empty label rather than a missing key.
            DivertTypesDic.Add(DivertTypes.none, "");
            DivertTypesDic.Add(DivertTypes.fwdDoAnyway, "OVF");
            DivertTypesDic.Add(DivertTypes.oflwdDoAnyway, "OVF");
            DivertTypesDic.Add(DivertTypes.fwdUncond, "OVF");
            DivertTypesDic.Add(DivertTypes.oflwUncond, "OVF");
            DivertTypesDic.Add(DivertTypes.fwdDoNoAns, "OVF NA");
            DivertTypesDic.Add(DivertTypes.oflwDoNoAns, "OVF NA");
            DivertTypesDic.Add(DivertTypes.fwdNoAns, "OVF NA");
            DivertTypesDic.Add(DivertTypes.oflwNoAns, "OVF NA");
            DivertTypesDic.Add(DivertTypes.pickup, "PICK UP BY");
            DivertTypesDic.Add(DivertTypes.redirection, "RDIR");
        }

    }
}
