/*
 * On each call-state update, RunExternalAppCheck checks whether the chosen event has happened and
 * arms a one-shot timer whose callback starts the program. CallStatusReceived cancels that timer
 * and forgets the call once the call is canceling. startedCalls and waitingStarts are shared
 * between the caller's thread and timer threads, and are touched only under the lock on
 * startedCalls. Only the last started process is kept in app, so acks reach its input alone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CIDLL;
using ComState;
using LaNet.Log;

namespace Core
{
    /// <summary>
    /// Starts settings.ext_app_path on the chosen call event (ext_app_on_evt, numbered as
    /// CallEventsToRunCard) after ext_app_delay seconds, once per call. The arguments are the
    /// chosen ones of caller, callee, DDI, CO and the other parameter (ext_app_parms[0..4]), each
    /// quoted, in that order. A start still waiting when its call ends is dropped. A path starting
    /// with "popup=" is the call view's own pop-up and is not started here.
    /// Each line the program writes to its output, "command [number]" with a CmdsType name, is sent
    /// for that call with sender ExternalApp; the ack comes back on its input as "command ack".
    /// </summary>
    public class ExternalApp
    {
        private Settings settings;
        /// <summary>
        /// Call numbers already scheduled or started. Add returning false is what limits a call to
        /// one start.
        /// </summary>
        private HashSet<long> startedCalls = new HashSet<long>();
        /// <summary>
        /// Timers that have not fired yet, keyed by call number. An entry being present is what
        /// lets its start go ahead.
        /// </summary>
        private Dictionary<long, Timer> waitingStarts = new Dictionary<long, Timer>();
        private Process app;

        public event ExtAppCommandSendingHandler EvtCommandSending;

        public ExternalApp(Settings settings)
        {
            this.settings = settings;
        }

        public void RunExternalAppCheck(CallState callState, CallState[] callStates)
        {
            if (string.IsNullOrEmpty(settings.ext_app_path) || settings.ext_app_path.StartsWith("popup=")) return;

            // incoming needs both an INC direction and an alerting status, while outgoing is any
            // originated status whatever the direction.
            bool incoming = callState.dir_zone != null && callState.dir_zone.StartsWith("INC") && callState.CallStatus.StartsWith("alerting");
            bool outgoing = callState.CallStatus.StartsWith("originated");
            bool run = false;
            // Any ext_app_on_evt value outside these five cases leaves run false, so nothing
            // starts.
            switch ((CallEventsToRunCard)settings.ext_app_on_evt)
            {
                case CallEventsToRunCard.incomingCall: run = incoming; break;
                case CallEventsToRunCard.outgoingCall: run = outgoing; break;
                // cidReceived also rejects an empty calling number and the literal "xxxxxxxxx".
                case CallEventsToRunCard.cidReceived: run = incoming && !string.IsNullOrEmpty(callState.calling_dev) && callState.calling_dev != "xxxxxxxxx"; break;
                case CallEventsToRunCard.answeredCall: run = callState.CallStatus == "established"; break;
                case CallEventsToRunCard.anyCall: run = incoming || outgoing; break;
            }
            lock (startedCalls)
            {
                // The call is marked inside the lock before its timer exists, so a second update
                // of the same call during the delay adds nothing.
                if (!run || !startedCalls.Add(callState.call_number)) return;

                string arguments = string.Empty;
                string[] values = { callState.calling_dev, callState.called_dev, callState.ddi_number, callState.co_line, settings.ext_app_other_param };
                for (int i = 0; i < values.Length; i++)
                    if (settings.ext_app_parms[i]) arguments += "\"" + values[i] + "\" ";

                // The call's index in callStates, or -1 if it is absent, is fixed now and goes
                // into every command the program sends.
                int callStNr = Array.IndexOf(callStates, callState);
                long callNumber = callState.call_number;
                string shortConnectionID = callState.shortConnectionID;
                // Fires once after ext_app_delay seconds, so 2.5 gives 2500 ms, and
                // Timeout.Infinite prevents repeats. The callback uses the locals copied above,
                // the values at scheduling time.
                waitingStarts[callNumber] = new Timer(state =>
                {
                    lock (startedCalls)
                    {
                        // If a cancel ran first it removed the entry, and the start is skipped.
                        if (!waitingStarts.Remove(callNumber)) return;
                    }
                    StartApp(arguments.TrimEnd(' '), callStNr, shortConnectionID);
                }, null, (int)(settings.ext_app_delay * 1000), Timeout.Infinite);
            }
        }

        public void CallStatusReceived(CallState callState, int roomNr, string userName, string connectionState)
        {
            // Only the canceling status clears a call. After that, a later update with the same
            // call number can schedule it again.
            if (callState.CallStatus != "canceling") return;
            lock (startedCalls)
            {
                startedCalls.Remove(callState.call_number);
                Timer waiting;
                if (waitingStarts.TryGetValue(callState.call_number, out waiting))
                {
                    waiting.Dispose();
                    waitingStarts.Remove(callState.call_number);
                }
            }
        }

        public void AckReceived(CommandState cmdAck)
        {
            // Acks of commands from other senders, or arriving while no program is running, are
            // dropped.
            if (cmdAck.sender != CmdSender.CmdSenderCategory.ExternalApp || app == null || app.HasExited) return;
            // The reply line is the command name and the Ack value, separated by one space.
            app.StandardInput.WriteLine(cmdAck.Command + " " + cmdAck.Ack);
        }

        private void StartApp(string arguments, int callStNr, string shortConnectionID)
        {
            try
            {
                // Both streams are redirected, which requires UseShellExecute false. Acks go to
                // input and commands come from output.
                Process process = new Process();
                process.StartInfo = new ProcessStartInfo(settings.ext_app_path, arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                };
                process.OutputDataReceived += (sender, e) =>
                {
                    if (string.IsNullOrWhiteSpace(e.Data)) return;
                    // Only the first two words are used: a command name, which must parse as
                    // CmdsType with case counted, and an optional second word sent as dialed.
                    string[] words = e.Data.Trim().Split(' ');
                    CommandsTypes.CmdsType command;
                    if (!Enum.TryParse(words[0], out command)) return;
                    EvtCommandSending?.Invoke(new CommandState
                    {
                        sender = CmdSender.CmdSenderCategory.ExternalApp,
                        CmdCat = CommandsTypes.CmdCategory.ExternalCommand,
                        Command = command,
                        device = settings.myExt,
                        CallStNr = callStNr,
                        shortConnectionID = shortConnectionID,
                        dialed = words.Length > 1 ? words[1] : null
                    });
                };
                process.Start();
                // Starts the asynchronous reads that raise OutputDataReceived once per line.
                process.BeginOutputReadLine();
                // Replaces any earlier process reference, so acks go only to the newest program.
                app = process;
            }
            catch (Exception ex)
            {
                // A program that fails to start is logged, and its call stays in startedCalls, so
                // it is not tried again for that call until the call is canceling.
                LogUtils.WriteErrLog(ex, "external application: " + settings.ext_app_path, true, "errorLog.txt");
            }
        }
    }
}
