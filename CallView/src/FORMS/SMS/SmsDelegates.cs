using System.Windows.Controls;
using CallView.FORMS.CustomerCard;

namespace CallView.FORMS.SMS
{
    /// <summary>
    /// Defines the <see cref="Server_SMS_Replies" />
    /// </summary>
    public delegate void Server_SMS_Replies(string status, CommonTypes.Sms sms, long dbID);

    /// <summary>
    /// Defines the <see cref="Send_SMS_Commands" />
    /// </summary>
    public delegate void Send_SMS_Commands(System.Xml.XmlDocument doc);
}
