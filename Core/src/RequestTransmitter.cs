/*
 * Routes outgoing requests to the server. ProcessCommand fills in a default device and hands each
 * command to the builder class for its sender. The SendRequest overloads build queue, stage, task
 * and file requests as XML documents keyed by a category and a request name, and send them only
 * when a client is set. The TCP client sits in a static property, so every instance sends through
 * the client given to the most recent constructor.
 */
using System;
using System.Xml;
using LaNet.TCP;
using LaNet.XmlUtils;
using ComState;

namespace Core
{
    public class RequestTransmitter
    {
        private Core core;
        private static CarmonaAppsSyncClient tcpClient
        {
            get;
            set;
        }

        public RequestTransmitter(CarmonaAppsSyncClient _tcpClient, Core core)
        {
            tcpClient = _tcpClient;
            this.core = core;
        }

        public void ProcessCommand(CommandState command)
        {
            // A null or empty device is replaced by the user's extension; DialerCmds overwrites it
            // again in any case.
            if (string.IsNullOrEmpty(command.device)) command.device = core.settings.myExt;
            // Dialer window and DLR commands share one path. DssWindow and any sender not named
            // here fall to DssCmds, and core.socketID serves as the client ID on every path.
            switch (command.sender)
            {
                case CmdSender.CmdSenderCategory.DialerWindow:
                case CmdSender.CmdSenderCategory.DLR:
                    DialerCmds.Command_Execute(core, tcpClient, core.socketID, command);
                    break;

                case CmdSender.CmdSenderCategory.DssWindow:
                default:
                    DssCmds.Command_Execute(tcpClient, core.socketID, command);
                    break;

                case CmdSender.CmdSenderCategory.CallView:
                    CallViewCmds.Command_Execute(core, tcpClient, core.socketID, command);
                    break;

                case CmdSender.CmdSenderCategory.ExternalApp:
                    ExtAppsCmds.Command_Execute(tcpClient, core.socketID, command);
                    break;
            }
        }
        /// <summary>
        /// Starts a base document for category ctg with a COMMAND node holding the request name,
        /// then adds the nodes each request needs. parm and content fill different nodes per
        /// request; for example, NEED_ELEMENTS puts parm in QUEUE_NAME and content in STAGE_NAME.
        /// Requests not listed, and those with an empty case such as NEED_LAST_TASK_ID, carry only
        /// the COMMAND node.
        /// </summary>
        public void SendRequest(string ctg, string request, string parm, string content)
        {
            XmlDocument doc = xmlBuilder.SetupBaseDoc(ctg);
            xmlBuilder.AddNode(doc, ctg, null, null, null, 
                "COMMAND", null, null, request);

            switch (request)
            {
                case "UPDATE_FILE":
                    xmlBuilder.AddNode(doc, "FILE", null, null, null, 
                        "FILE_NAME", null, null, parm);
                    xmlBuilder.AddNode(doc, "FILE", null, null, null, 
                        "FILE_CONTENT", null, null, content);
                    break;
                case "NEED_QUEUE":
                    xmlBuilder.AddNode(doc, request, null, null, null, 
                        "QUEUE_NAME", null, null, parm);
                    break;
                case "NEED_STAGES":
                    xmlBuilder.AddNode(doc, "NEED_STAGES", null, null, null,
                        "IN_QUEUE", null, null, parm);
                    break;
                case "NEED_ELEMENTS":
                    xmlBuilder.AddNode(doc, request, null, null, null,
                        "QUEUE_NAME", null, null, parm);
                    xmlBuilder.AddNode(doc, request, null, null, null,
                        "STAGE_NAME", null, null, content);
                    break;
                case "UPDATE_ROW":
                    xmlBuilder.AddNode(doc, "ROW_INDEX", null, null, null, 
                        "VALUE", null, null, parm);
                    // Writes a copy to update_row.xml in the current directory before sending,
                    // replacing the file on each call.
                    doc.Save("update_row.xml");
                    break;
                case "NEED_FILE":
                    xmlBuilder.AddNode(doc, "NEED_FILE", null, null, null,
                        "FILE_NAME", null, null, parm);
                    break;
                case "NEED_LAST_TASK_ID": break;
                case "NEW_QUEUE":
                    xmlBuilder.AddNode(doc, request, null, null, null,
                        "FILE_NAME", null, null, content);
                    xmlBuilder.AddNode(doc, request, null, null, null,
                        "EXECUTIVE", null, null, parm);
                    break;
                // DELETE_TASK and FINALIZE_TASK fix the table to "tasks", with parm as the row
                // value and content as the queue. DELETE_STAGE does the same for "stages", with
                // parm as the stage name.
                case "DELETE_TASK":
                    xmlBuilder.AddNode(doc, request, null, null, null,
                        "TABLE", null, null, "tasks");
                    xmlBuilder.AddNode(doc, "DELETE_TASK", null, null, null,
                        "VALUE", null, null, parm);
                    xmlBuilder.AddNode(doc, "DELETE_TASK", null, null, null,
                        "IN_QUEUE", null, null, content);
                    break;
                case "FINALIZE_TASK":
                    xmlBuilder.AddNode(doc, request, null, null, null,
                        "TABLE", null, null, "tasks");
                    xmlBuilder.AddNode(doc, "FINALIZE_TASK", null, null, null,
                        "VALUE", null, null, parm);
                    xmlBuilder.AddNode(doc, "FINALIZE_TASK", null, null, null,
                        "IN_QUEUE", null, null, content);
                    break;
                case "DELETE_STAGE":
                    xmlBuilder.AddNode(doc, request, null, null, null,
                        "TABLE", null, null, "stages");
                    xmlBuilder.AddNode(doc, "DELETE_STAGE", null, null, null,
                        "STAGE_NAME", null, null, parm);
                    xmlBuilder.AddNode(doc, "DELETE_STAGE", null, null, null,
                        "IN_QUEUE", null, null, content);
                    break;
                case "UPDATE_RIGHTS": break;
                case "UPDATE_USERS": break;
            }
            // With no client the document is still built and, for UPDATE_ROW, saved, but it is not
            // sent and no error is raised.
            if (tcpClient != null) tcpClient.Send(doc.OuterXml, false, true);
        }

        /// <summary>
        /// Handles requests that need two parameters and a numeric cause. Here FINALIZE_TASK adds
        /// CAUSE from parm2 and CAUSE_INT as decimal text, so cause_int 7 becomes "7".
        /// UPDATE_TASKS_QUEUES sends parm as OLD_VALUE and parm2 as NEW_VALUE. Any other request
        /// sends only the COMMAND node.
        /// </summary>
        public void SendRequest(string ctg, string request, string parm, string parm2, string content, Int32 cause_int)
        {
            XmlDocument doc = xmlBuilder.SetupBaseDoc(ctg);
            xmlBuilder.AddNode(doc, ctg, null, null, null,
                "COMMAND", null, null, request);

            switch (request)
            {
                case "FINALIZE_TASK":
                    xmlBuilder.AddNode(doc, request, null, null, null,
                        "TABLE", null, null, "tasks");
                    xmlBuilder.AddNode(doc, "FINALIZE_TASK", null, null, null,
                        "VALUE", null, null, parm);
                    xmlBuilder.AddNode(doc, "FINALIZE_TASK", null, null, null,
                        "IN_QUEUE", null, null, content);
                    xmlBuilder.AddNode(doc, "FINALIZE_TASK", null, null, null,
                        "CAUSE", null, null, parm2);
                    xmlBuilder.AddNode(doc, "FINALIZE_TASK", null, null, null,
                        "CAUSE_INT", null, null, cause_int.ToString());
                    break;
                case "UPDATE_TASKS_QUEUES":
                    xmlBuilder.AddNode(doc, "UPDATE_TASKS_QUEUES", null, null, null,
                        "OLD_VALUE", null, null, parm);
                    xmlBuilder.AddNode(doc, "UPDATE_TASKS_QUEUES", null, null, null,
                        "NEW_VALUE", null, null, parm2);
                    break;
            }
            if (tcpClient != null) tcpClient.Send(doc.OuterXml, false, true);
        }

        /// <summary>
        /// Adds to a document the caller already built instead of creating one, so ctg is not used
        /// and the caller's document is changed in place. Task and stage requests append the row
        /// index from parm, and UPDATE_TABLE appends the table name. Unknown requests send content
        /// as given.
        /// </summary>
        public void SendRequest(string ctg, string request, string parm, XmlDocument content)
        {
            switch (request)
            {
                case "UPDATE_TASK":
                    xmlBuilder.AddNode(content, "ROW_INDEX", null, null, null,
                    "VALUE", null, null, parm);
                    // UPDATE_TASK and NEW_TASK also save the finished document to update_row.xml
                    // and added_row.xml in the current directory; stage requests do not.
                    content.Save("update_row.xml");
                    break;
                case "NEW_TASK":
                    xmlBuilder.AddNode(content, "ROW_INDEX", null, null, null,
                    "VALUE", null, null, parm);
                    content.Save("added_row.xml");
                    break;
                case "UPDATE_STAGE":
                    xmlBuilder.AddNode(content, "ROW_INDEX", null, null, null,
                    "VALUE", null, null, parm);
                    break;
                case "NEW_STAGE":
                    xmlBuilder.AddNode(content, "ROW_INDEX", null, null, null,
                    "VALUE", null, null, parm);
                    break;
                case "UPDATE_TABLE":
                    xmlBuilder.AddNode(content, request, null, null, null,
                        "TABLE_NAME", null, null, parm);
                    break;
            }
            if (tcpClient != null) tcpClient.Send(content.OuterXml, false, true);
        }
    }
}
