using System;
using ComState;
using CSTAHandler;
using LaChat.Commands;
using System.Windows.Controls;

namespace CallView
{
    /// <summary>
    /// Defines the <see cref="LocChangeHandler" />
    /// </summary>
    public delegate void LocChangeHandler(Int32 loc_x, Int32 loc_y);

    /// <summary>
    /// Defines the <see cref="TestCommandSendHandler" />
    /// </summary>
    public delegate void TestCommandSendHandler(string command, string state, string data, string number, bool _dialer_state);

    /// <summary>
    /// Defines the <see cref="ShowSetWndHandler" />
    /// </summary>
    public delegate void ShowSetWndHandler(bool ShowHide);

    /// <summary>
    /// Defines the <see cref="ReconnectHandler" />
    /// </summary>
    public delegate void ReconnectHandler();

    /// <summary>
    /// Defines the <see cref="dssVisualizationHandler" />
    /// </summary>
    public delegate void dssVisualizationHandler(string device, string deviceCallState, string CallID, string newCallID, string scID);

    /// <summary>
    /// Defines the <see cref="AckReceivedHandler" />
    /// </summary>
    public delegate void AckReceivedHandler(ComState.CommandState rvdAck);

    /// <summary>
    /// Defines the <see cref="CallViewFormClosedHandler" />
    /// </summary>
    public delegate void CallViewFormClosedHandler();

    /// <summary>
    /// Defines the <see cref="LanguageChangedHandler" />
    /// </summary>
    public delegate void LanguageChangedHandler(System.Globalization.CultureInfo language);

    /// <summary>
    /// Defines the <see cref="CallViewFormLoadedHandler" />
    /// </summary>
    public delegate void CallViewFormLoadedHandler(System.Globalization.CultureInfo language);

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
    /// Defines the <see cref="SendRequestHandler" />
    /// </summary>
    public delegate void SendRequestHandler(CommandState command);
}
