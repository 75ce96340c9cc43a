/*
 * Maps call descriptions to WPF brushes and picks a brush for a call result code. The constructor
 * rebuilds the static CallColorsDictionary and Mode, so every new instance resets the table that
 * callers read through the static properties. GetColorByCallResult is static and stands alone: it
 * reads neither the dictionary nor Mode, so it works without an instance.
 */
using LaNet.Settings;
using System.Windows.Media;

namespace Core
{
    public class CallColors
    {
        public const bool BACKGROUND = false;
        public const bool FOREGROUND = true;
        /// <summary>
        /// Static, so one table is shared through the class; each constructor run replaces it with
        /// a new one rather than adding to the old one.
        /// </summary>
        public static DictionaryX<CallColorDescriptions, SolidColorBrush> CallColorsDictionary
        {
            get;
            set;
        }
        public static ColorModes Mode
        {
            get;
            set;
        }

        /// <summary>
        /// Fills 33 entries: none, then 16 not-answered and 16 answered descriptions that combine
        /// local or public, simple or group, and plain, transferred, or overflowed in or out of
        /// domain. Several keys share a brush.
        /// </summary>
        public CallColors()
        {
            Mode = ColorModes.FOREGROUND;
            CallColorsDictionary = new DictionaryX<CallColorDescriptions, SolidColorBrush>();
            // Mode is set to FOREGROUND just above, so here none maps to Black.
            if (Mode == ColorModes.FOREGROUND)
            {
                CallColorsDictionary.Add(CallColorDescriptions.none, Brushes.Black);
            }
            else
            {
                CallColorsDictionary.Add(CallColorDescriptions.none, Brushes.Transparent);
            }

            // Not-answered entries use warm colors (red, orange red, orange, yellow), with
            // YellowGreen for some overflowed-out-of-domain cases.
            CallColorsDictionary.Add(CallColorDescriptions.localSimpleNA, Brushes.Orange);
            CallColorsDictionary.Add(CallColorDescriptions.localSimpleTransferedNA, Brushes.Yellow);
            CallColorsDictionary.Add(CallColorDescriptions.localSimpleOverflowedInDomainNA, Brushes.Yellow);
            CallColorsDictionary.Add(CallColorDescriptions.localSimpleOverflowedOutDomainNA, Brushes.OrangeRed);
            CallColorsDictionary.Add(CallColorDescriptions.localGroupNA, Brushes.Red);
            CallColorsDictionary.Add(CallColorDescriptions.localGroupTransferedNA, Brushes.Yellow);
            CallColorsDictionary.Add(CallColorDescriptions.localGroupOverflowedInDomainNA, Brushes.Yellow);
            CallColorsDictionary.Add(CallColorDescriptions.localGroupOverflowedOutDomainNA, Brushes.YellowGreen);
            CallColorsDictionary.Add(CallColorDescriptions.publicSimpleNA, Brushes.Red);
            CallColorsDictionary.Add(CallColorDescriptions.publicSimpleTransferedNA, Brushes.OrangeRed);
            CallColorsDictionary.Add(CallColorDescriptions.publicSimpleOverflowedInDomainNA, Brushes.Yellow);
            CallColorsDictionary.Add(CallColorDescriptions.publicSimpleOverflowedOutDomainNA, Brushes.YellowGreen);
            CallColorsDictionary.Add(CallColorDescriptions.publicGroupNA, Brushes.Red);
            CallColorsDictionary.Add(CallColorDescriptions.publicGroupTransferedNA, Brushes.OrangeRed);
            CallColorsDictionary.Add(CallColorDescriptions.publicGroupOverflowedInDomainNA, Brushes.Yellow);
            CallColorsDictionary.Add(CallColorDescriptions.publicGroupOverflowedOutDomainNA, Brushes.YellowGreen);

            // Answered entries mostly use greens and blues; all four local group answered
            // descriptions map to Transparent.
            CallColorsDictionary.Add(CallColorDescriptions.localSimpleAnswered, Brushes.Green);
            CallColorsDictionary.Add(CallColorDescriptions.localSimpleTransferedAnswered, Brushes.Green);
            CallColorsDictionary.Add(CallColorDescriptions.localSimpleOverflowedInDomainAnswered, Brushes.GreenYellow);
            CallColorsDictionary.Add(CallColorDescriptions.localSimpleOverflowedOutDomainAnswered, Brushes.LightBlue);
            CallColorsDictionary.Add(CallColorDescriptions.localGroupAnswered, Brushes.Transparent);
            CallColorsDictionary.Add(CallColorDescriptions.localGroupTransferedAnswered, Brushes.Transparent);
            CallColorsDictionary.Add(CallColorDescriptions.localGroupOverflowedInDomainAnswered, Brushes.Transparent);
            CallColorsDictionary.Add(CallColorDescriptions.localGroupOverflowedOutDomainAnswered, Brushes.Transparent);
            CallColorsDictionary.Add(CallColorDescriptions.publicSimpleAnswered, Brushes.White);
            CallColorsDictionary.Add(CallColorDescriptions.publicSimpleTransferedAnswered, Brushes.Wheat);
            CallColorsDictionary.Add(CallColorDescriptions.publicSimpleOverflowedInDomainAnswered, Brushes.SeaGreen);
            CallColorsDictionary.Add(CallColorDescriptions.publicSimpleOverflowedOutDomainAnswered, Brushes.AliceBlue);
            CallColorsDictionary.Add(CallColorDescriptions.publicGroupAnswered, Brushes.Green);
            CallColorsDictionary.Add(CallColorDescriptions.publicGroupTransferedAnswered, Brushes.Green);
            CallColorsDictionary.Add(CallColorDescriptions.publicGroupOverflowedInDomainAnswered, Brushes.Green);
            CallColorsDictionary.Add(CallColorDescriptions.publicGroupOverflowedOutDomainAnswered, Brushes.CadetBlue);
        }

        /// <summary>
        /// Other reports go by callResult ranges. Below 300 is Blue whatever answered says. Codes
        /// 500–599 and 600–699 are Red when the code is exactly 500 or 600 or the call was not
        /// answered, and Brown otherwise. Anything else, such as 300–499 or 700 and up, is Black.
        /// Examples: 503 answered gives Brown, 503 unanswered gives Red, 600 answered gives Red,
        /// 404 gives Black. In the brace-less nesting, each else binds to the nearest if, which
        /// keeps the range tests chained.
        /// </summary>
        public static SolidColorBrush GetColorByCallResult( int callResult, bool answered = true, string reportName = "incomingCalls")
        {
            // The report name must match exactly and is case-sensitive; any other string,
            // including the default, takes the callResult path.
            if (reportName == "outgoingCalls")
            {
                // Outgoing reports ignore callResult and depend only on answered: Blue if
                // answered, Red if not.
                if (answered)
                    return Brushes.Blue;
                else return Brushes.Red;
            }
            else if (callResult < 300)
                return Brushes.Blue;
            else if (callResult >= 500 && callResult < 600)
                if (callResult == 500 || !answered)
                    return Brushes.Red;
                else return Brushes.Brown;
            else if (callResult >= 600 && callResult < 700)
                if (callResult == 600 || !answered)
                    return Brushes.Red;
                else return Brushes.Brown;
            else return Brushes.Black;
        }

    }
}
