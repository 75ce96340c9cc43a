/*
 * Builds one row per group token, each with Log off and Log on buttons and a label of the group
 * number and name. A press sends a dispatcher command through EvtSendCallCommand, with the agent's
 * extension as device and the group as dialed. It then switches the row's buttons at once, without
 * waiting for the server's ack. SetState depends on the order in which each row's children are
 * added.
 */
using System.Windows;
using System.Windows.Controls;
using ComState;

namespace CallView
{
    /// <summary>
    /// The agent's groups, each with log on / log off. A group token is the group number with a
    /// one-character prefix: "i" logged in, "o" logged out.
    /// </summary>
    public partial class GroupLoginForm : Window
    {
        public event SendRequestHandler EvtSendCallCommand;

        private CallViewForm callView;

        public GroupLoginForm(string[] dndGroups, CallViewForm callView)
        {
            InitializeComponent();
            this.callView = callView;
            if (dndGroups == null)
                return;
            foreach (string token in dndGroups)
            {
                if (string.IsNullOrEmpty(token))
                    continue;
                // Drops the prefix character, so "i601" gives "601". The number goes into both
                // buttons' Tag, where SendGroupCommand reads it as the dialed value.
                string group = token.Remove(0, 1);

                DockPanel row = new DockPanel();
                row.Margin = new Thickness(0, 2, 0, 2);
                Button btnLogoff = new Button() { Content = "Log off", Width = 60, Margin = new Thickness(2, 0, 0, 0), Tag = group };
                Button btnLogin = new Button() { Content = "Log on", Width = 60, Margin = new Thickness(2, 0, 0, 0), Tag = group };
                Label lblGroup = new Label() { Content = group + " " + GetFromDN.GetName(group, "group") };
                btnLogin.Click += Login_Click;
                btnLogoff.Click += Logoff_Click;
                DockPanel.SetDock(btnLogoff, Dock.Right);
                DockPanel.SetDock(btnLogin, Dock.Right);
                // Children[0] must be log off and Children[1] log on, as SetState reads them. The
                // label is added last, so it fills the space the docked buttons leave.
                row.Children.Add(btnLogoff);
                row.Children.Add(btnLogin);
                row.Children.Add(lblGroup);
                // Any prefix other than "i" counts as logged out.
                SetState(row, token.StartsWith("i"));
                spGroups.Children.Add(row);
            }
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            SendGroupCommand((Button)sender, CommandsTypes.CmdsType.dlrLogin);
        }

        private void Logoff_Click(object sender, RoutedEventArgs e)
        {
            SendGroupCommand((Button)sender, CommandsTypes.CmdsType.dlrLogoff);
        }

        private void SendGroupCommand(Button button, CommandsTypes.CmdsType command)
        {
            CommandState groupCommand = new CommandState();
            groupCommand.sender = CmdSender.CmdSenderCategory.DSS;
            groupCommand.Command = command;
            groupCommand.CmdCat = CommandsTypes.CmdCategory.Disp;
            groupCommand.device = callView.settings.myExt;
            groupCommand.dialed = button.Tag.ToString();
            // The row's buttons switch whether or not a handler is attached to the event.
            if (EvtSendCallCommand != null)
                EvtSendCallCommand(groupCommand);
            // button.Parent is the row DockPanel built in the constructor, so its two buttons flip
            // to match the command just sent.
            SetState((DockPanel)button.Parent, command == CommandsTypes.CmdsType.dlrLogin);
        }

        /// <summary>
        /// The button of the state the group is in is disabled, so only the other one can be pressed.
        /// </summary>
        private static void SetState(DockPanel row, bool loggedIn)
        {
            ((Button)row.Children[0]).IsEnabled = loggedIn;
            ((Button)row.Children[1]).IsEnabled = !loggedIn;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
