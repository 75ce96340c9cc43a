/*
 * Declares DelegateMessage, a callback type that takes one reply string and returns nothing.
 */
using System.Net.Sockets;
using System.Windows.Controls.Primitives;
using LaNet;
using LaNet.Utilits;
using LaChat.Commands;
using LaNet.PROTOCOL;
using LaNet.XmlUtils;

namespace Core.Interaction
{
    public delegate void DelegateMessage(string Reply);
}
