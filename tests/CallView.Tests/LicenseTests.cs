/*
 * Feeds LicenseParser with LICENSE replies built by hand. It checks what comes back through the
 * out tuple: the VALUE text, the four info numbers and the sixteen options with their value and
 * trial flag. It also checks that short or non-numeric replies throw.
 */
using System;
using System.Linq;
using System.Xml;
using CallView.FORMS.SMS;
using LaNet.Settings;
using Xunit;

namespace CallView.Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// The reply as Core hands it to LicenseDataReceivedEvent: LICENSE/COMMAND, then
        /// ACTIVATION_STATE_ACK with VALUE and the data children.
        /// </summary>
        static XmlDocument Reply(params string[] data)
        {
            XmlDocument doc = new XmlDocument();
            // Item1 is taken from the VALUE text "6.2". The data children follow it inside
            // ACTIVATION_STATE_ACK.
            doc.LoadXml("<message><category>LICENSE</category><LICENSE><COMMAND>ACTIVATION_STATE_ACK</COMMAND></LICENSE><ACTIVATION_STATE_ACK>"
                + "<VALUE>6.2</VALUE>" + string.Concat(data) + "</ACTIVATION_STATE_ACK></message>");
            return doc;
        }

        /// <summary>Four info numbers, then sixteen options with option 8 given.</summary>
        static string[] Data(string option8)
        {
            // The info numbers are 1 to 4, which gives Item2 {1,2,3,4}. Option index 8 is
            // replaced, and every other option is "<O>0</O>".
            return Enumerable.Range(0, 4).Select(i => "<I>" + (i + 1) + "</I>")
                .Concat(Enumerable.Range(0, 16).Select(i => i == 8 ? option8 : "<O>0</O>")).ToArray();
        }

        [Fact]
        public void LicensedReplyEnablesSmsThroughOption8()
        {
            // With t="1", option 8 has value 1 and trial true. Option 7 has no attribute and reads
            // value 0, trial false.
            new LicenseParser(Reply(Data("<O t=\"1\">1</O>")), out Tuple<string, int[], Options[]> lcns);

            Assert.Equal("6.2", lcns.Item1);
            Assert.Equal(new[] { 1, 2, 3, 4 }, lcns.Item2);
            Assert.Equal(16, lcns.Item3.Length);
            Assert.Equal(1, lcns.Item3[8].value);
            Assert.True(lcns.Item3[8].trial);
            Assert.Equal(0, lcns.Item3[7].value);
            Assert.False(lcns.Item3[7].trial);
        }

        /// <summary>
        /// With t="2", the value 1 is still read but trial stays false, so only attribute value 1
        /// marks a trial.
        /// </summary>
        [Theory]
        [InlineData("<O t=\"2\">1</O>", 1, false)]
        public void Option8TakesItsTextAndOnlyAttributeOneMarksTrial(string option8, int value, bool trial)
        {
            new LicenseParser(Reply(Data(option8)), out Tuple<string, int[], Options[]> lcns);

            Assert.Equal(value, lcns.Item3[8].value);
            Assert.Equal(trial, lcns.Item3[8].trial);
        }

        [Fact]
        public void ShortOrNonNumericRepliesThrow()
        {
            // Take(19) drops the last option and leaves 15, which throws
            // ArgumentOutOfRangeException. The text "yes" is not a number, which throws
            // FormatException.
            Assert.Throws<ArgumentOutOfRangeException>(() => new LicenseParser(Reply(Data("<O>1</O>").Take(19).ToArray()), out _));
            Assert.Throws<FormatException>(() => new LicenseParser(Reply(Data("<O>yes</O>")), out _));
        }
    }
}
