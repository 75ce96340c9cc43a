// Stands in for the maker's LaChat library: the chat between the users of the telephony server. A typed
// message leaves as an XmlDocument through SendChatCommandEvent:
//   <CHAT><COMMAND>CHAT_MESSAGE</COMMAND><CHAT_MESSAGE><VALUE>Base64 BinaryFormatter ChatCommand</VALUE></CHAT_MESSAGE></CHAT>
// (the shape Core's ChatProcessor reads back); the server hands it to the client whose login is Route.to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Threading;
using System.Xml;
using LaChat.Commands;

namespace LaChat
{
    public delegate void SendChatCommand(XmlDocument doc);
    public delegate void ExtraMessagetReceived(ChatCommand command);

    public class ChatLogicController
    {
        public event SendChatCommand SendChatCommandEvent;
        public event ExtraMessagetReceived ExtraMessagetReceivedEvent;

        private readonly string login;
        private readonly string clientNick;
        private readonly int width;
        private readonly int height;
        private readonly Dispatcher dispatcher;
        private readonly Dictionary<string, string> contacts = new Dictionary<string, string>();
        private ChatWindow window;

        /// <summary>
        /// The server knows the sender by its connection; login and nick go into each route. Made on the UI
        /// thread, whose dispatcher then runs every received command.
        /// </summary>
        public ChatLogicController(long userDbId, string localEndpoint, string socketID, string myExt,
            string clientNick, string login, int width, int height)
        {
            this.login = login;
            this.clientNick = clientNick;
            this.width = width;
            this.height = height;
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        public void RequestContactsAtStart()
        {
            Send(new ChatCommand(ChatControlCommands.CONTACTS_REQUEST, CommandOrigin.CHAT));
        }

        public void ProcessRecievedCommand(ChatCommand command)
        {
            dispatcher.BeginInvoke(new Action(() => Process(command)));
        }

        private void Process(ChatCommand command)
        {
            switch (command.Command)
            {
                case ChatControlCommands.CHAT_FORM:
                    ShowWindow(true);
                    break;
                case ChatControlCommands.CONTACTS:
                    if (command.Contacts != null)
                        foreach (var contact in command.Contacts)
                            if (contact.Key != login) contacts[contact.Key] = contact.Value;
                    if (window != null) window.SetContacts(contacts);
                    break;
                case ChatControlCommands.CHAT_MESSAGE:
                    if (!string.IsNullOrEmpty(command.Route.from) && !contacts.ContainsKey(command.Route.from))
                    {
                        contacts[command.Route.from] = command.Route.fromNick;
                        if (window != null) window.SetContacts(contacts);
                    }
                    ShowWindow(false);
                    window.AddLine(command.Route.fromNick + "[" + command.Route.from + "]: " + command.ExtraMessage);
                    if (ExtraMessagetReceivedEvent != null) ExtraMessagetReceivedEvent(command);
                    break;
            }
        }

        internal void SendMessage(string to, string text)
        {
            ChatCommand command = new ChatCommand(ChatControlCommands.CHAT_MESSAGE, CommandOrigin.CHAT) { ExtraMessage = text };
            command.Route.to = to;
            Send(command);
            window.AddLine(clientNick + "[" + login + "] > " + to + ": " + text);
        }

        private void Send(ChatCommand command)
        {
            command.Route.from = login;
            command.Route.fromNick = clientNick;
            if (SendChatCommandEvent != null) SendChatCommandEvent(ToDocument(command));
        }

        private static XmlDocument ToDocument(ChatCommand command)
        {
            string value;
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, command);
                value = Convert.ToBase64String(ms.ToArray());
            }
            string name = command.Command.ToString();
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("CHAT");
            doc.AppendChild(root);
            root.AppendChild(doc.CreateElement("COMMAND")).InnerText = name;
            root.AppendChild(doc.CreateElement(name)).AppendChild(doc.CreateElement("VALUE")).InnerText = value;
            return doc;
        }

        private void ShowWindow(bool activate)
        {
            if (window == null)
            {
                window = new ChatWindow(this, width, height);
                window.SetContacts(contacts);
            }
            window.ShowActivated = activate;
            window.Show();
            if (activate) window.Activate();
        }

        /// <summary>
        /// The texts of the window come from the application's language dictionary.
        /// </summary>
        public void LanguageChanged(object sender, EventArgs e)
        {
            dispatcher.BeginInvoke(new Action(() => { if (window != null) window.SetTexts(); }));
        }

        public void SupervisorClosed()
        {
            Close();
        }

        public void Close()
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.Invoke(new Action(Close));
                return;
            }
            if (window != null)
            {
                window.CloseForGood();
                window = null;
            }
        }
    }
}
