// Stands in for the maker's ComState library: the command a window hands to Core, which sends it to the
// telephony server as a Base64 BinaryFormatter blob and gets it back as an ack. Only the members the tree uses.
using System;
using System.Collections.Generic;

namespace ComState
{
    [Serializable]
    public class CommandState
    {
        public CommandsTypes.CmdsType Command;
        public CommandsTypes.CmdCategory CmdCat;
        public CmdSender.CmdSenderCategory sender;
        public string device;
        public string dialed;
        public string group;
        public int CallStNr;
        public string ConnectionID;
        public string shortConnectionID;
        public string shortNewConnectionID;
        public bool newCall;
        public int consultOption;
        public bool Ack;
        public string Arg01;
        public string Arg02;
        public string Arg03;
        public List<string> ArgList;
    }
}
