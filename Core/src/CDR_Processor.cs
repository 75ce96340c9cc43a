using System;
using System.IO;
using LaNet.XmlUtils;

namespace Core
{
    /// <summary>
    /// Call detail records: each record is one text line in InfoElement/CDR. With use_log on it is
    /// appended to log_path, the file the call view's "Log file" menu opens.
    /// </summary>
    public class CDR_Processor
    {
        private Core core;

        public CDR_Processor(Core core)
        {
            this.core = core;
        }

        public void Process(xmlParser MessReceived)
        {
            if (core.settings.use_log && !string.IsNullOrEmpty(core.settings.log_path))
            {
                File.AppendAllText(core.settings.log_path,
                    MessReceived.FindNode("InfoElement", null, null, "CDR", null, null) + Environment.NewLine);
            }
        }
    }
}
