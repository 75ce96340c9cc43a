/*
 * Acts as the client's central hub. Login data and settings go into a GeneralData and a set of
 * message processors. ConnectionController events drive login: a successful login requests
 * settings, and the settings reply fills speed-dial and station lists and starts the database
 * models. PBX device and agent state messages update the shared pbx_dss_parms_list before they
 * reach subscribers. Most state sits in public or static fields that other classes read directly.
 * SetupGDandProcessors (through a constructor or CoreSetup) must run before StartConnection, and
 * StartConnection must succeed before any send method is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Data;
using System.Threading;
using System.Xml;
using System.Globalization;

using CIDLL;
using LaNet.Log;
using LaNet.Contact;
using LaNet.Settings;
using LaNet.Serialization;
using LaNet.PROTOCOL;
using LaNet.Utilits;

using ComState;

using LaChat.Commands;
using Npgsql;

using CRM_Types;

using System.Windows;

using CSTAHandler;
using CSTAHandler.KmeSpecificPrivateData;
using KmeSystemData = CSTAHandler.KmeSpecificPrivateData.KmeSystemData;
using KmeServices = CSTAHandler.KmeSpecificPrivateData.KmeServices;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Xml.Linq;
using LaChat;
using DbUpdates;
using System.Collections.ObjectModel;
using Core.CRM.Model;
using Core.Utilits;

namespace Core
{
	public class Core
	{
		#region Notifications

		/// <summary>
		/// Each On_ or ON_ invoker below raises its event only when a handler is attached, so
		/// nothing happens with no subscribers.
		/// </summary>
		public event SecondTick EvtSecondTick;
		protected virtual void On_EvtSecondTick()
		{
			if(EvtSecondTick != null) EvtSecondTick();
		}						

		public event PresenterCaptionUpdater EvtUpdateAgentUiCaption;
		public virtual void On_EvtUpdateAgentUiCaption(string caption, string user, string state, string nick, bool callControl)
		{
			if(EvtUpdateAgentUiCaption != null) EvtUpdateAgentUiCaption(caption, user, state, nick, callControl);
		}

		public event BlinkerHandler EvtBlinkerRequired;
		protected virtual void ON_EvtBlinkerRequired(int blinks)
		{
			if(EvtBlinkerRequired != null) EvtBlinkerRequired(blinks);
		}

		public event SMS_CommandAckReceived SMS_CommandAckReceivedEvent;
		public void On_SMS_CommandAckReceivedEvent(CommonTypes.SMS_Command smsCommandAck)
		{
			if(SMS_CommandAckReceivedEvent != null)
				SMS_CommandAckReceivedEvent(smsCommandAck);
		}

		public event LicenseDataReceived LicenseDataReceivedEvent;
		public void On_LicenseDataReceivedEvent(XmlDocument doc)
		{
			if(LicenseDataReceivedEvent != null) LicenseDataReceivedEvent(doc);
		}

		public event CustomerCardCallRequestHandler EventCustomerCardCallRequest;

		public event ConnectionAcceptedHandler ConnectionAcceptedEvent;
		public event LoginHandler LoginHandlerEvent;

		public event SettingsCompletedHandler SettingsCompletedHandlerEvent;

		public event ConnectionRejected ConnectionRejectedEvent;
		public void On_ConnectionRejectedEvent(String cause)
		{			
			if(ConnectionRejectedEvent != null)
			{
				ConnectionRejectedEvent(cause);
			}
		}

		/// <summary>
		/// Runs when the settings processor reports that the server's settings have arrived.
		/// Subscribers are told first; then the external app, the speed-dial list from the
		/// database, the station contacts built from pbx_dss_parms_list, and the entity models are
		/// set up in that order.
		/// </summary>
		private void SettingsMessProcessor_EvtServerSentSettings()
		{
			if(SettingsCompletedHandlerEvent != null)
			{
				SettingsCompletedHandlerEvent();
			}

			SetupExternalAppAndSound();

			SetupLocalSpeedDialingList();
			SetupStationsContacts();

			SetupEntityModels();
		}

		public event NotificationReceivedHandler EvtNotificationReceived;
		public void On_EvtNotificationReceived(NotificationArgument notificationArg)
		{			
			if(EvtNotificationReceived != null) EvtNotificationReceived(notificationArg);
		}

		public event ChatCommandReceived ChatCommandReceivedEvent;
		public void On_ChatCommandReceivedEvent(ChatCommand chatCommand)
		{			
			if(ChatCommandReceivedEvent != null) ChatCommandReceivedEvent(chatCommand);
		}

		
		public event ChatMessageReceived ChatMessageReceivedEvent;
		protected virtual void On_ChatMessageReceivedEvent()
		{
			if(ChatMessageReceivedEvent != null) ChatMessageReceivedEvent();
		}

		public event HeartbeatReceived EvtHeartbeat;
		public void On_EvtHeartbeat(DateTime serverTime)
		{
			if(EvtHeartbeat != null) EvtHeartbeat(serverTime);
		}

		public event CallStateReceivedHandler EvtCallStateReceived;
		public void On_Evt_CallStateReceived(CallState callState, int roomNr, string userName, string connectionState)
		{
			if(EvtCallStateReceived != null)
			{
				EvtCallStateReceived(callState, roomNr, userName, connectionState);
			}
		}

		public event RingerStateReceived EvtRingerStateReceived;
		public void On_EvtRingerStateReceived(CallState callState)
		{
			if(EvtRingerStateReceived != null)
			{				
				EvtRingerStateReceived(callState);
			}
		}

		public event DeviceInCallStateReceivedHandler EvtDeviceStateReceived;
		public void On_EvtDeviceStateReceived(DeviceState deviceState)
		{
			if(EvtDeviceStateReceived != null) EvtDeviceStateReceived(deviceState);
		}

		public event DeviceServiceStateHandler EvtDeviceServiceStateReceived;
		/// <summary>
		/// The shared station row is updated before subscribers are notified, so handlers reading
		/// pbx_dss_parms_list already see the new service state.
		/// </summary>
		public void On_EvtDeviceServiceStateReceived(DeviceServiceState deviceServiceState)
		{
			UpdatePbxDssParams(deviceServiceState);

			if(EvtDeviceServiceStateReceived != null) EvtDeviceServiceStateReceived(deviceServiceState);
		}

		

		public event AgentStateReceivedHandler EvtAgentStateReceived;
		public void On_EvtAgentStateReceived(DeviceLogicalState deviceLogicalState)
		{
			// Group and station rows are rewritten first, so subscribers see the updated logged-on
			// markers.
			UpdatePbxDssParams(deviceLogicalState);			

			if(EvtAgentStateReceived != null) EvtAgentStateReceived(deviceLogicalState);
		}

		public event ClosingAll ClosingCallViewEvent;
		protected virtual void On_ClosingCallViewEvent()
		{
			if(ClosingCallViewEvent != null) ClosingCallViewEvent();
		}

		public event StartCustomerCardHandler EventCustomerCardLaunchRequest;
		public void On_EventCustomerCardLaunchRequest(Core core, string phone, int roomNr, Guid inforowId)
		{
			EventCustomerCardLaunchRequest?.Invoke(core, phone, roomNr, inforowId);
		}

		public event ExpandCustomerCardHandler EventExpandCustomerCardRequest;
		public void On_EventExpandCustomerCardRequest(Guid inforowId)
		{
			EventExpandCustomerCardRequest?.Invoke(inforowId);
		}

		#endregion

		public static List<string> myCosSetts = new List<string>();
		/// <summary>
		/// Static, so it is shared by every Core instance. As read in this class, each row holds:
		/// [1] the number, [2] the type "station" or "group", [3] the service state, [4] the
		/// display name, [8] a station's group list and [9] a group's device list or a station's
		/// port type.
		/// </summary>
		public static List<string[]> pbx_dss_parms_list = new List<string[]>();

		public static CultureInfo serverCultureInfo;
		public static DateTimeFormatInfo dtFormatInfo;

		public LaNet.PROTOCOL.GeneralData gd;

		public byte[][] room;
		/// <summary>
		/// Every row of room starts as a reference to this one array.
		/// </summary>
		public byte[] empty = { 0x00, 0xff, 0x00, 0xff, 0x00 }; // PROTOCOL

		public TimeSpan timeDelta = new TimeSpan();

		public long call_nr = 0;
		public string server_status = "START";
		public String[] dss_parms = new String[10];

		public ExternalApp extApp;

		public ConnectionController cController;

		public Settings settings
		{ get; set; }

		

		public SettingsMessagesProcessor settingsMessProcessor;
		public NotificationProcessor notificationProcessor;
		public ChatProcessor chatProcessor;
		public SMS_Processor smsProcessor;
		public HeartbeatProcessor heartbeatProcessor;
		public CallMessagesProcessor callMessProcessor;
		public AckMessagesProcessor ackMessProcessor;
		public LogicMaintenanceMessagesProcessor logicMaintenanceProcessor;
		public CDR_Processor cdrProcessor;

		public static string pgDateTimeFormat { get; set; }

		public static bool PgUsePublicIp { get; set; }
		public static string PgPublicIp { get; set; } 

		public string socketID { get; set; }
		public string localEndpoint { get; set; }

		public static string ContactCenterID { get; set; }
		public static string ContactCenterDssFileName { get; set; }

		public static string PbxModel { get; set; }
		
		public CallState[] CallStArray { get; set; }

		public static DataTable objectives;
		public static DataTable users;
		public static DataTable rights;
		public static DataTable evaluations;

		public string userDbID;
		public string user_name;
		public object supervisorAsObject;
		public static List<SpeedDialContact> speedDial;
		public static List<SpeedDialContact> localSpeedDial;
		public static List<SpeedDialContact> stationContacts;

		public DateTime lastArchivationDate { get; set; }
		public DateTime firstRecordDate { get; set; }

		#region CRM
		/// <summary>
		/// Opens a new connection for this call only, and the using block closes it. The static
		/// localSpeedDial list is replaced with the rows for this user and contact center.
		/// </summary>
		public void SetupLocalSpeedDialingList()
		{
			using(NpgsqlConnection conn = PG_Query.OpenConnection(
				settings.pg_ip, settings.pg_port, settings.mainDbName, settings.pg_login, settings.pg_psw))
			{
				localSpeedDial = PG_Phones.GetLocalSpeedDial(userDbID, ContactCenterID, conn);
			}
		}

		/// <summary>
		/// Rebuilds the static stationContacts list from scratch out of the "station" rows of
		/// pbx_dss_parms_list. Rows of any other type are ignored.
		/// </summary>
		public void SetupStationsContacts()
		{
			stationContacts = new List<SpeedDialContact>();

			foreach(string[] parms in pbx_dss_parms_list)
			{
				//parms[2] =  type

				if(parms[2] == "station")
				{
					// Rows are filtered only while this setting is on; when it is off, every
					// station row becomes a contact.
					if(settings.ShowUndefinedPhonesInStationsList)
					{
						// An empty but non-null [0] skips both tests below, so such a row is
						// always kept.
						if(parms[0] != null)
						{
							//device is logged in
							if(!string.IsNullOrEmpty(parms[0]))
							{
								// A physical line, or a station whose service state is "ous", is
								// left out of the list.
								KmeSystemData.PortType deviceType = (KmeSystemData.PortType)GetFromDN.GetDevicePortTypeInt(parms[9]);

								if(deviceType == KmeSystemData.PortType.PhysLine || parms[3] == "ous")
								{
									continue;
								}
							}
						}
						else
						{
							// Here [9] is parsed directly with Convert.ToInt16, which throws on a
							// non-numeric value.
							if(Convert.ToInt16(parms[9]) == (int)KmeSystemData.PortType.PhysLine || parms[3] == "ous")
							{
								continue;
							}
						}
					}

					// Only the number and display name are taken; each contact is stamped with the
					// static contact center id.
					SpeedDialContact contact = new SpeedDialContact()
					{
						ContactPhone = parms[1], /*dn or po or rsrv*/
						ContactName = parms[4], /*display_name */
						ContactCenterID = Core.ContactCenterID,
					};

					stationContacts.Add(contact);
				}
			}
		}

		/// <summary>
		/// Each of these three speed-dial writers opens and closes its own connection. Add and edit
		/// are keyed by userDbID, while delete passes only the contact.
		/// </summary>
		public void SpeedDialContactAdded(SpeedDialContact contact)
		{
			using(NpgsqlConnection conn = PG_Query.OpenConnection(
				settings.pg_ip, settings.pg_port, settings.mainDbName, settings.pg_login, settings.pg_psw))
			{
				PG_Phones.AddPhone(userDbID, contact, conn);
			}
		}

		public void SpeedDialContactEdited(long recordID, SpeedDialContact contact)
		{
			using(NpgsqlConnection conn = PG_Query.OpenConnection(
				settings.pg_ip, settings.pg_port, settings.mainDbName, settings.pg_login, settings.pg_psw))
			{
				PG_Phones.EditPhone(userDbID, contact, recordID, conn);
			}
		}

		public void SpeedDialContactDeleted(SpeedDialContact contact)
		{
			using(NpgsqlConnection conn = PG_Query.OpenConnection(
				settings.pg_ip, settings.pg_port, settings.mainDbName, settings.pg_login, settings.pg_psw))
			{
				PG_Phones.RemovePhone(contact, conn);
			}
		}

		
		#region Contacts & Banks
		
		public ObservableCollection<BankInfo> AllBanks { get; set; }

		#endregion
		#endregion

		public bool completelyInitialized
		{ get; set; }

		public AreaCodes areaCode = new AreaCodes();

		public static KmeSystemData.PortType MyPortType { get; set; } //PROTOCOL

		public static KmeServices.KmeContainerInfo MyContainerInfo { get; set; } //PROTOCOL

		public static bool ShowNamesOnly { get; set; }
		public static bool ShowPhonesAndNames { get; set; }

		public ContactModel contactModel;
		public CompanyModel companyModel;
		public BankModel bankModel;
		public AccountModel accountModel;

		public Tuple<string, int[], Options[]> lcns;

		public XDocument fieldsMap;

		#region CONSTRUCTORS

		public Core()
		{
		}

		/// <summary>
		/// Same as calling CoreSetup after the empty constructor.
		/// </summary>
		public Core(Settings settings, String[] loginData)
		{
			SetupGDandProcessors(settings, loginData);
		}
		#endregion

		public void CoreSetup(Settings settings, String[] loginData)
		{
			SetupGDandProcessors(settings, loginData);
		}

		/// <summary>
		/// loginData is read by position: [0] server IP, [1] port, [2] login, [3] password, [4]
		/// auto-login flag. It must therefore hold at least five entries.
		/// </summary>
		public void SetupGDandProcessors(Settings settings, String[] loginData)
		{
			this.settings = settings;

			// Must run before clientType is derived below, because it overwrites
			// settings.appVersion.
			SetVersion();

			new CallColors();

			// Copied into static properties, so the last Core set up decides these values for all
			// readers.
			ShowNamesOnly = settings.ShowNamesOnly;
			ShowPhonesAndNames = settings.ShowNumbersAndNames;			
			PgUsePublicIp = settings.pg_use_public_ip;
			PgPublicIp = settings.pg_public_ip;

			gd = new GeneralData();
			gd.serverIP = loginData[0];

			gd.serverPort = loginData[1];
			
			gd.login = loginData[2];
			gd.psw = loginData[3];

			// Convert.ToBoolean accepts only "True"/"False" (any case) or null; any other text
			// throws here, outside the try block.
			gd.autoLogin = Convert.ToBoolean(loginData[4]);

			// Spaces become underscores, so "A B v.1" is sent as "A_B_v.1".
			gd.clientType = settings.appVersion.Replace(" ", "_");

			MyPortType = KmeSystemData.PortType.CTIPort;

			try
			{
				// Both room and CallStArray get max_rows slots; with max_rows 0 they are empty,
				// and a negative value throws into the catch below.
				room = new byte[settings.max_rows][];
				for (int i = 0; i < settings.max_rows; i++)
					room[i] = empty;

				CallStArray = new CallState[settings.max_rows];

				// Every processor gets this Core, so each can reach the shared fields and the
				// invokers above.
				settingsMessProcessor = new SettingsMessagesProcessor(this);						
				notificationProcessor = new NotificationProcessor(this);
				heartbeatProcessor = new HeartbeatProcessor(this);
				callMessProcessor = new CallMessagesProcessor(this);
				smsProcessor = new SMS_Processor(this);
				ackMessProcessor = new AckMessagesProcessor(this);
				chatProcessor = new ChatProcessor(this);
				logicMaintenanceProcessor = new LogicMaintenanceMessagesProcessor(this);
				cdrProcessor = new CDR_Processor(this);
			}
			catch (Exception ex)
			{
				// The failure is logged and not rethrown. Processors created after the failing one
				// stay null, and later calls that use them will throw.
				LogUtils.WriteErrLog(ex, "initialization problem.", true, "errorLog.txt");
			}
		}

		private void SetVersion() {
			// The file is read beside the application. If it is not there, this throws before
			// anything else is set up.
			FileVersionInfo executingAssemblyInfo =
				FileVersionInfo.GetVersionInfo(AppDomain.CurrentDomain.BaseDirectory + "Bralerio Agent Pro.exe");

			settings.appVersion = "Bralerio Agent Pro v." + executingAssemblyInfo.FileVersion;
		}

		/// <summary>
		/// Valid, PROTOCOL#PBX
		/// </summary>
		/// <param name="deviceLogicalState"></param>
		private void UpdatePbxDssParams(DeviceLogicalState deviceLogicalState)
		{
			// Group rows: [9] holds colon-separated entries, each a one-character prefix plus a
			// device number. For example, "i101:o102" becomes "i101:i102" when device 102 reports
			// "AgtLoggedOn", and any other state writes "o".
			foreach(var parms in pbx_dss_parms_list)
			{
				if(parms[2] == "group" && parms[1] == deviceLogicalState.group)
				{
					//Сохраняем существовавшие параметры
					string[] multiValues = parms[9].Split(':');

					// Empty entries are skipped but kept in the rebuilt string. Only the first
					// matching entry is changed before the loop breaks.
					for(int i = 0; i < multiValues.Length; i++)
					{
						if(!string.IsNullOrEmpty(multiValues[i]))
						{
							//Удаляем префикс (1-й символ)
							if(multiValues[i].Remove(0, 1) == deviceLogicalState.device)
							{
								//Обрабатываем значения в зависимости от state. Новые значения вставляем в ссохраненный список
								multiValues[i] =
									(deviceLogicalState.deviceLogicalState == "AgtLoggedOn" ? "i" : "o") +
									deviceLogicalState.device;

								//Вставляем значения в поле dss
								string dssParms = string.Empty;

								foreach(var item in multiValues)
									dssParms += item + ":";

								// Removes the separator added after the last item, along with any
								// trailing empty entries.
								dssParms = dssParms.TrimEnd(':');

								parms[9] = dssParms;
								break;//Выходим из цикла
							}
						}
					}
				}//Если команда для группы
			}

			// Mirror of the group pass: a station's [8] lists its groups in the same prefix form,
			// and the entry for the reported group gets the new i/o marker.
			foreach(var parms in pbx_dss_parms_list)
			{
				if(parms[2] == "station" && parms[1] == deviceLogicalState.device)
				{
					//Сохраняем существовавшие параметры
					string[] multiValues = parms[8].Split(':');

					for(int i = 0; i < multiValues.Length; i++)
					{
						if(!string.IsNullOrEmpty(multiValues[i]))
						{
							//Удаляем префикс (1-й символ)
							if(multiValues[i].Remove(0, 1) == deviceLogicalState.group)
							{
								//Обрабатываем значения в зависимости от state. Новые значения вставляем в ссохраненный список
								multiValues[i] =
									(deviceLogicalState.deviceLogicalState == "AgtLoggedOn" ? "i" : "o") +
									deviceLogicalState.group;

								//Вставляем значения в поле dss
								string dssParms = string.Empty;

								foreach(var item in multiValues)
									dssParms += item + ":";

								dssParms = dssParms.TrimEnd(':');

								parms[8] = dssParms;
								break;//Выходим из цикла
							}
						}
					}
				}//Есть команда для станции
			}

		}
		

		/// <summary>
		/// PROTOCOL#PBX
		/// </summary>
		/// <param name="deviceServiceState"></param>
		private void UpdatePbxDssParams(DeviceServiceState deviceServiceState)
		{
			// Only station rows carry a service state; [3] is overwritten with the reported value.
			foreach(var parms in pbx_dss_parms_list)
			{
				//parms[2] =  type

				if(parms[2] == "station" && parms[1] == deviceServiceState.device)
					parms[3] = deviceServiceState.deviceServiceState;
			}
		}

		#region EVENTS handlers

		/// <summary>
		/// Raised by the ConnectionController created in StartConnection.
		/// </summary>
		private void CController_ConnectionStateChangedEvent(ConnectionStates status)
		{
			switch(status)
			{
				// Removing before adding keeps exactly one login-result subscription when the
				// connection is accepted again.
				case ConnectionStates.connectionAccepted:
					cController.messageReceiver.LoginResultEvent -= new LoginResultHandler(LoginResultReceivedHandler);
					cController.messageReceiver.LoginResultEvent += new LoginResultHandler(LoginResultReceivedHandler);
					if(ConnectionAcceptedEvent != null) ConnectionAcceptedEvent();
					break;

				// Disconnected, closed-by-server and server-closed all reset the caption to the
				// offline state with call control on; specifiedError changes nothing.
				case ConnectionStates.disconnected:
					On_EvtUpdateAgentUiCaption("Lorravel Contact Center", "", "offline", "", true);
					break;
				case ConnectionStates.specifiedError:
					break;
				case ConnectionStates.closedByServer:
					On_EvtUpdateAgentUiCaption("Lorravel Contact Center", "", "offline", "", true);
					break;

				case ConnectionStates.serverClosed:
					On_EvtUpdateAgentUiCaption("Lorravel Contact Center", "", "offline", "", true);
					break;

			}
		}

		/// <summary>
		/// Detaches both handlers attached in StartConnection.
		/// </summary>
		private void CController_Evt_ConnectionControllerDisposed()
		{
			cController.ConnectionStateChangedEvent -=
				new ConnectionStateChangedHandler(CController_ConnectionStateChangedEvent);

			cController.ConnectionControllerDisposedEvent -= CController_Evt_ConnectionControllerDisposed;
		}

		/// <summary>
		/// gd.startJob means the login was accepted. Only then are the identity fields stored and
		/// settings requested, yet LoginHandlerEvent fires for both outcomes.
		/// </summary>
		private void LoginResultReceivedHandler(GeneralData gd)
		{			
			if(gd.startJob)
			{
				ArrangeLastLoginUsage(gd);

				socketID = gd.myConnectionName;
				localEndpoint = gd.localEndpoint;
				userDbID = gd.dbID.ToString();		

				// The handler is subscribed before NEED_SETTINGS is sent, so the reply cannot
				// arrive unhandled; the remove-then-add keeps it from firing twice after a second
				// login.
				settingsMessProcessor.EvtServerSentSettings -= SettingsMessProcessor_EvtServerSentSettings;
				settingsMessProcessor.EvtServerSentSettings += SettingsMessProcessor_EvtServerSentSettings;
				cController.requestTransmitter.SendRequest("SETUP", "NEED_SETTINGS", null, string.Empty);
			}

			if(LoginHandlerEvent != null) LoginHandlerEvent(gd);
		}
		
		/// <summary>
		/// Keeps most-recently-used lists: the current login, IP and port each move to index 0. For
		/// example, logins ["b","a"] with login "a" become ["a","b"], and no value is listed twice.
		/// </summary>
		private void ArrangeLastLoginUsage(GeneralData gd)
		{
			if(!settings.loginsList.Contains(gd.login))
			{
				settings.loginsList.Insert(0, gd.login);						
			}
			else
			{
				settings.loginsList.Remove(gd.login);
				settings.loginsList.Insert(0, gd.login);
			}

			if(!settings.validIPs.Contains(gd.serverIP))
				settings.validIPs.Insert(0, gd.serverIP);
			else
			{
				settings.validIPs.Remove(gd.serverIP);
				settings.validIPs.Insert(0, gd.serverIP);
			}

			settings.svrIP = gd.serverIP;
			settings.lastIp = gd.serverIP;
			settings.lastLogin = gd.login;
			if(gd.autoLogin)
			{
				// useLastLogin is only ever set to true here, never cleared.
				settings.useLastLogin = true;
			}

			// The password is stored in settings only after passing through EnrDcr.EnrResult.
			settings.lastPsw = EnrDcr.EnrResult(gd.psw);

			// The port string is parsed four times over the two branches; a non-numeric port
			// throws before anything is saved.
			if(!settings.validPorts.Contains(Convert.ToInt32(gd.serverPort)))
				settings.validPorts.Insert(0, Convert.ToInt32(gd.serverPort));
			else
			{
				settings.validPorts.Remove(Convert.ToInt32(gd.serverPort));
				settings.validPorts.Insert(0, Convert.ToInt32(gd.serverPort));
			}

			settings.svrPort = gd.serverPort;
			settings.lastPort = Convert.ToInt32(gd.serverPort);

			// Writes settings.xml beside the application on every successful login.
			SaveSettings();
		}

		public void SaveSettings()
		{
			new CfgManager(AppDomain.CurrentDomain.BaseDirectory + "settings.xml", settings).SerializeObjSettings(settings);
		}

		/// <summary>
		/// Запуск сервера без вывода формы входа с целью тестирования соединения с сервером
		/// </summary>
		/// <returns></returns>
		public bool StartConnection()
		{
      // The controller is kept once it connects; later calls return true without reconnecting.
      // A controller that failed to connect is dropped, so the next call connects anew.
      if (cController == null)
      {
        cController = new ConnectionController(this, gd);
        // The handlers are attached before Connect, so state changes raised during the connect
        // attempt are handled.
        cController.ConnectionStateChangedEvent += new ConnectionStateChangedHandler(CController_ConnectionStateChangedEvent);
        cController.ConnectionControllerDisposedEvent += new ConnectionControllerDisposed(CController_Evt_ConnectionControllerDisposed);
				if (cController.Connect()) return true;
				cController = null;
				return false;

			}
      else
        return true;
    }		

		#endregion EVENTS handlers

		#region EVENTS invokers

		/// <summary>
		/// These senders use cController directly; they throw if StartConnection has not yet
		/// succeeded.
		/// </summary>
		public void SendCommandToPBX(CommandState command)
		{
			cController.requestTransmitter.ProcessCommand(command);
		}
		public void SendChatControlCommand(XmlDocument doc)
		{
			// Chat and SMS commands travel the same way: the whole XML document is sent, with the
			// three header fields left null.
			cController.requestTransmitter.SendRequest(null, null, null, doc);
		}

		public void SendSMSControlCommand(XmlDocument doc)
		{
			cController.requestTransmitter.SendRequest(null, null, null, doc);
		}

		public event CoreLanguageChanged _LanguageChangedEvent;
		public void LanguageChanged(object sender, ExtendedEventArgs e)
		{
			if(_LanguageChangedEvent != null) _LanguageChangedEvent(sender, e);
		}

		#endregion EVENTS invokers

		public void ViewUI_Loaded()
		{
			completelyInitialized = true;
		}

		public void ClosingCallView()
		{
			if(ClosingCallViewEvent != null) ClosingCallViewEvent();
		}
		#region ExternalConsoleEventsInvokers

		/// <summary>
		/// Matches each incoming contact by phone number. A looked-up id of 0 counts as not yet
		/// stored: the contact is appended to localSpeedDial and inserted. Otherwise the found
		/// contact is updated in place and saved under its id.
		/// </summary>
		public void SaveSpeedDialRequestHandler(List<SpeedDialContact> speedDialContacts)
		{
			foreach(SpeedDialContact contact in speedDialContacts)
			{
				SpeedDialContact contactInList = ContactsUtilities.FindContactByPhone(contact.ContactPhone);

				if(contactInList.id == 0)
				{
					// The in-memory list is changed before the database insert, so a failing
					// insert leaves the contact listed but not stored.
					localSpeedDial.Add(contact);
					SpeedDialContactAdded(contact);
				}
				else
				{
					contactInList.ContactName = contact.ContactName;
					contactInList.ContactPhone = contact.ContactPhone;
					contactInList.IsMobile = contact.IsMobile;
					contactInList.IsPublic = contact.IsPublic;

					SpeedDialContactEdited(contactInList.id, contactInList);
				}
			}
		}

		public void CallRequestHandler(string phone)
		{
			EventCustomerCardCallRequest?.Invoke(phone);
		}


		#region CallView Stuff
		public void callViewForm_ChatOpenRequestEvent(ChatCommand chatCommand)
		{
			On_ChatCommandReceivedEvent(chatCommand);
		}

		#endregion
		#endregion ExternalConsoleEventsInvokers
				
		/// <summary>
		/// Works on the database named by calllsDbName, not mainDbName. Each column (Birthday,
		/// Comment, Idno) on Contacts is added only when it is missing, so repeated runs do nothing
		/// further.
		/// </summary>
		public void CheckDbUpdates()
		{
			Updater updater = new Updater(settings.pg_ip, settings.pg_port, settings.calllsDbName,
				settings.pg_login, settings.pg_psw);

			if(!updater.CheckColumnExists("Contacts", "Birthday"))
			{
				if(updater.AddColumn("Contacts", "Birthday", "date", "1920-01-01", true) == -1)
				{
				}
			}


			if(!updater.CheckColumnExists("Contacts", "Comment"))
			{
				if(updater.AddColumn("Contacts", "Comment", "text", "", false) == -1)
				{
				}
			}

			if(!updater.CheckColumnExists("Contacts", "Idno"))
			{
				if(updater.AddColumn("Contacts", "Idno", "text", "", false) == -1)
				{
				}
			}
		}

		//EntityFramework load
		/// <summary>
		/// Check postgresql database updates via updater thread and
		/// load entity models
		/// </summary>
		private void SetupEntityModels()
		{
			// Runs on a worker thread. contactModel, companyModel, bankModel, accountModel and
			// AllBanks stay null until it finishes, so code reacting to the settings event must
			// not assume they exist.
			var checkDbAndSetupEntities = new Thread(() =>
			{
				CheckDbUpdates();

				contactModel = new ContactModel(settings);
				companyModel = new CompanyModel(settings);
				bankModel = new BankModel(settings);
				accountModel = new AccountModel(settings);				

				AllBanks = new ObservableCollection<BankInfo>(bankModel.GetBanks());
			});

			// A background thread does not keep the process alive at exit.
			checkDbAndSetupEntities.IsBackground = true;
			checkDbAndSetupEntities.Start();
		}		

		private void SetupExternalAppAndSound()
		{
			// Needs cController and ackMessProcessor to exist. Commands from the external app go
			// straight to the request transmitter, and command acks and call states are fed back
			// to it.
			if(settings.ext_app)
			{
				extApp = new ExternalApp(settings);
				extApp.EvtCommandSending += new ExtAppCommandSendingHandler(cController.requestTransmitter.ProcessCommand);
				ackMessProcessor.EvtCommandAckReceived += new CmdAckReceivedHandler(extApp.AckReceived);
				EvtCallStateReceived += new CallStateReceivedHandler(extApp.CallStatusReceived);
			}
		}

		/// <summary>
		/// Subscribers are told first, so views can close while the connection is still up. After
		/// that the connection and contact model close, and the static tables are disposed.
		/// </summary>
		public void Close()
		{
			ClosingCallViewEvent?.Invoke();			

			if(cController != null)
			{
				// Unsubscribing before closing keeps a late settings reply from triggering setup
				// during shutdown.
				settingsMessProcessor.EvtServerSentSettings -= SettingsMessProcessor_EvtServerSentSettings;
				cController.Close();
			}

			if(contactModel != null)
			{
				contactModel.Close();
			}

			// These tables are static, so disposing them affects every Core instance.
			evaluations?.Dispose();
			rights?.Dispose();
			users?.Dispose();
			objectives?.Dispose();
		}

		/// <summary>
		/// Releases nothing itself, so the finalizer that calls it frees nothing either; teardown
		/// is in Close, which callers must call.
		/// </summary>
		public void Dispose()
		{

		}

		~Core()
		{
			Dispose();
		}
	}
}
