using ComState;
using CSTAHandler;
using LaChat.Commands;
using System.Windows.Controls;

namespace CallView
{
    /// <summary>
    /// Passes the info row number and status along with the pressed Button, so the handler can
    /// update that button.
    /// </summary>
    public delegate void SendButtonHandler(int InfoRowNr, string status, Button button);

    /// <summary>
    /// Raised to open a chat for the given ChatCommand.
    /// </summary>
    public delegate void ChatOpenRequest(ChatCommand chatCommand);

    /// <summary>
    /// Defines the <see cref="CommandSendingHandler" />
    /// </summary>
    public delegate void CommandSendingHandler(CommandState cli_command);

    /// <summary>
    /// Defines the <see cref="SendRequestdHandler" />
    /// </summary>
    public delegate void SendRequestdHandler(CommandState command);
}
