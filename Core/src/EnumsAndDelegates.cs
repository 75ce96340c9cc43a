/*
 * Declares enums and delegate types in the Core namespace: device categories, port types, property
 * selectors for groups and agents, user rights, triggers for running a card, call color classes
 * and connection states, plus the callback signatures for events. Most enums set explicit integer
 * values, so code that casts to or from int, or stores those numbers, depends on them staying
 * fixed. ConnectionStates and ColorModes instead number their members by position from 0.
 */
using CIDLL;
using CRM_Types;
using LaNet;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using ComState;
using LaNet.Utilits;
using LaChat;
using LaChat.Commands;
using LaNet.PROTOCOL;
using LaNet.XmlUtils;
using System;
using System.Xml;
using Npgsql;
using CommonTypes;

namespace Core
{
    /// <summary>
    /// Values are not in declaration order: other is 7, filling the gap between voiceUnit (6) and
    /// genericInteractiveVoice (8), and _null is 99.
    /// </summary>
    public enum DeviceCategory
    {
        acd = 0,
        group = 1,
        networkInterface = 2,
        park = 3,
        routeingDevice = 4,
        station = 5,
        voiceUnit = 6,

        genericInteractiveVoice = 8,
        listenerInteractiveVoice = 9,
        dtmfInteractiveVoice = 10,
        promptInteractiveVoice = 11,
        promptQueueInteractiveVoice = 12,
        messageInteractiveVoice = 13,

        conference = 14,
        other = 7,
        _null = 99
    };

    /// <summary>
    /// Numbers 5–7, 9, 11 and 15–19 are unused; casting one of them still gives an enum value, just
    /// an unnamed one, with no error.
    /// </summary>
    public enum PortType
    {
        none = 0,
        slt = 1,
        apt = 2,
        dptOld = 3,
        dpt = 4,
        isdn = 8,
        wireless = 10,
        ip_pt = 12,
        ip_pt_P2P = 13,
        sip = 14,
        sip_UT = 20
    };

    public enum GroupPropsEnum
    {
        None = 0,
        workTime = 1,
        answeredCalls = 2,
        lostCalls = 3,
        NonMemberAnsweredCalls = 4,
        outgoingCalls = 5,
        LoggedInDur = 6,
        Percents = 7,
        durations = 8,
        Lost = 9
    }
    public enum AgentPropsEnum
    {
        None = 0,
        workTime = 1,
        answeredCalls = 2,
        transferedCalls = 3,
        lostCalls = 4,
        NonIcdIncomingCalls = 5,   //Calls to groups for which the agent is not a member
        incomingCalls = 6,    //Calls to groups for which the agent is a member
        outgoingCalls = 7,
        LoggedInDur = 8,
        allCalls = 9,
        Percents = 10,
        durations = 11,
        Outbound = 12,
        Inbound = 13
    }
    /// <summary>
    /// Starts at 1, so default(UserRights), which is 0, is none of the named rights.
    /// </summary>
    public enum UserRights
    {
        addCustomer = 1,
        editCustomer = 2,
        assigncustomertooperator = 3,
        callcontrol = 4,
        editmonitoredgroups = 5,
        editmonitoredexts = 6,
        MAKE_CALLS = 7,
        outer_contacts = 8,
        DoorOpen = 9
    }

    /// <summary>
    /// Not a flags enum: anyCall is its own value 4, not a combination of the others.
    /// </summary>
    public enum CallEventsToRunCard
    {
        incomingCall = 0,
        outgoingCall = 1,
        cidReceived = 2,
        answeredCall = 3,
        anyCall = 4
    }

    public delegate void AgentStateReceivedHandler(DeviceLogicalState deviceLogicalState);
    public delegate void BlinkerHandler(int blinks);
    /// <summary>
    /// The tens digit selects local simple, local group, public simple or public group: 1–4 for
    /// calls not answered, 6–9 for the same four answered. The units digit is 1 plain, 2
    /// transfered, 3 overflowed in domain and 4 overflowed out of domain. For example, 73 is
    /// localGroupOverflowedInDomainAnswered. No value has tens digit 5.
    /// </summary>
    public enum CallColorDescriptions
    {
        none = 0x0,
        localSimpleNA = 11,
        localSimpleTransferedNA = 12,
        localSimpleOverflowedInDomainNA = 13,
        localSimpleOverflowedOutDomainNA = 14,

        localGroupNA = 21,
        localGroupTransferedNA = 22,
        localGroupOverflowedInDomainNA = 23,
        localGroupOverflowedOutDomainNA = 24,

        publicSimpleNA = 31,
        publicSimpleTransferedNA = 32,
        publicSimpleOverflowedInDomainNA = 33,
        publicSimpleOverflowedOutDomainNA = 34,

        publicGroupNA = 41,
        publicGroupTransferedNA = 42,
        publicGroupOverflowedInDomainNA = 43,
        publicGroupOverflowedOutDomainNA = 44,

        localSimpleAnswered = 61,
        localSimpleTransferedAnswered = 62,
        localSimpleOverflowedInDomainAnswered = 63,
        localSimpleOverflowedOutDomainAnswered = 64,

        localGroupAnswered = 71,
        localGroupTransferedAnswered = 72,
        localGroupOverflowedInDomainAnswered = 73,
        localGroupOverflowedOutDomainAnswered = 74,

        publicSimpleAnswered = 81,
        publicSimpleTransferedAnswered = 82,
        publicSimpleOverflowedInDomainAnswered = 83,
        publicSimpleOverflowedOutDomainAnswered = 84,

        publicGroupAnswered = 91,
        publicGroupTransferedAnswered = 92,
        publicGroupOverflowedInDomainAnswered = 93,
        publicGroupOverflowedOutDomainAnswered = 94
    }
    public delegate void CallStateReceivedHandler(CallState callState, int roomNr, string userName, string connectionState);
    public delegate void ChatCommandReceived(ChatCommand chatCommand);
    public delegate void ChatMessageReceived();
    public delegate void ClosingAll();
    public delegate void CmdAckAgentStateReceivedHandler(CommandState cmdAck);
    public delegate void CmdAckReceivedHandler(CommandState cmdAck);
    /// <summary>
    /// No explicit values: NONE is 0, BACKGROUND 1, FOREGROUND 2.
    /// </summary>
    public enum ColorModes { NONE, BACKGROUND, FOREGROUND }
    public delegate void CommandSendingHandler(CommandState cmd);
    public delegate void ConnectionAcceptedHandler();
    public delegate void ConnectionControllerDisposed();
    public delegate void ConnectionRejected(string cause);
    /// <summary>
    /// status here is a plain int, not the ConnectionStates enum that ConnectionStateChangedHandler
    /// takes.
    /// </summary>
    public delegate void ConnectionStatusChanged(int status, string cause);
    /// <summary>
    /// Numbered by position from 0 (connectionAccepted) to 14 (closed); inserting or reordering
    /// members changes these numbers.
    /// </summary>
    public enum ConnectionStates
    {
        connectionAccepted,
        connected,
        disconnected,
        reconnecting,
        closedByServer,
        serverClosed,
        unspecifiedError,
        specifiedError,
        connectedButNotReady,
        userNotFound,
        userAlreadyLoggedIn,
        wrongPsw,
        pending,
        loggedIn,
        closed
    };
    public delegate void ConnectionStateChangedHandler(ConnectionStates status);
    public delegate void CoreCompletelyInitialized();
    public delegate void CoreLanguageChanged(object sender, ExtendedEventArgs e);
    public delegate void CustomerCardCallRequestHandler(string phone);
    public delegate void DeviceInCallStateReceivedHandler(DeviceState deviceState);

    public delegate void DeviceServiceStateHandler(DeviceServiceState deviceServiceState);
    public delegate void HeartbeatReceived(System.DateTime serverTime);
    public delegate void LicenseDataReceived(XmlDocument doc);
    public delegate void LoginHandler(GeneralData gd);
    public delegate void LoginResultHandler(GeneralData generalData);
    public delegate void NotificationReceivedHandler(NotificationArgument notificationArg);
    public delegate void PresenterCaptionUpdater(string caption, string user, string state, string nick, bool callControl);
    public delegate void RingerStateReceived(CallState callState);
    public delegate void SecondTick();
    public delegate void SettingsChangedHandler();
    public delegate void SettingsCompletedHandler();
    public delegate void SettingsUpdateHandler(Settings settings);

    public delegate void SettingsReceived();
    public delegate void SettingsReceiveCompleted(List<string[]> pbx_dss_parms_list, List<string> myCosSetts, Settings settings, string login, string socketID);
    public delegate void SettingsStatusHandler(int PrgBarValue, string StatusLabelText, string WndText);
    public delegate void StartCustomerCardHandler(Core core, string phone, int roomNr, Guid inforowId);
    public delegate void SMS_CommandAckReceived(SMS_Command smsCommandAck);
    public delegate void ExpandCustomerCardHandler(Guid inforowId);
    public delegate void ExtAppCommandSendingHandler(CommandState dss_cmd);
}
