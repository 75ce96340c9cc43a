// Stands in for the maker's LaChat library: the chat command that travels between the clients through the
// server (Base64 BinaryFormatter in the VALUE of the chat document) and inside the client.
using System;
using System.Collections.Generic;

namespace LaChat.Commands
{
    public enum ChatControlCommands
    {
        /// <summary>Show the chat window (local).</summary>
        CHAT_FORM,
        /// <summary>A typed message: Route.from/fromNick to Route.to, text in ExtraMessage.</summary>
        CHAT_MESSAGE,
        /// <summary>Asks the server for the chat users.</summary>
        CONTACTS_REQUEST,
        /// <summary>The server's answer: Contacts, login to nick.</summary>
        CONTACTS
    }

    public enum CommandOrigin
    {
        CALLVIEW,
        CHAT,
        SERVER
    }

    [Serializable]
    public class CommandRoute
    {
        /// <summary>Login of the sender.</summary>
        public string from;
        public string fromNick;
        /// <summary>Login of the addressee; null for the server.</summary>
        public string to;
    }

    [Serializable]
    public class ChatCommand
    {
        public ChatControlCommands Command;
        public CommandRoute Route = new CommandRoute();
        public string ExtraMessage;
        public Dictionary<string, string> Contacts;

        public ChatCommand(ChatControlCommands command, CommandOrigin origin)
        {
            Command = command;
        }
    }
}
