using System;
using System.Linq;
using System.Xml;
using CallView.FORMS.SMS;
using LaNet.Settings;
using LaNet.XmlUtils;
using Xunit;

namespace CallView.Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// The reply as Core hands it to LicenseDataReceivedEvent: LICENSE/COMMAND, then
        /// ACTIVATION_STATE_ACK with VALUE (unless left out) and the data children.
        /// </summary>
        static XmlDocument Reply(bool withValue, params string[] data)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<message><category>LICENSE</category><LICENSE><COMMAND>ACTIVATION_STATE_ACK</COMMAND></LICENSE><ACTIVATION_STATE_ACK>"
                + (withValue ? "<VALUE>6.2</VALUE>" : "") + string.Concat(data) + "</ACTIVATION_STATE_ACK></message>");
            return doc;
        }

        /// <summary>Four info numbers, then sixteen options with option 8 given.</summary>
        static string[] Data(string option8)
        {
            return Enumerable.Range(0, 4).Select(i => "<I>" + (i + 1) + "</I>")
                .Concat(Enumerable.Range(0, 16).Select(i => i == 8 ? option8 : "<O>0</O>")).ToArray();
        }

        /// <summary>Checker.core_LicenseDataReceivedEvent parses the reply only when this lookup finds it.</summary>
        static bool PassesGate(XmlDocument doc)
        {
            return xmlParser.FindNode(doc, "ACTIVATION_STATE_ACK", null, null, "VALUE", null, null) != null;
        }

        [Fact]
        public void LicensedReplyEnablesSmsThroughOption8()
        {
            XmlDocument doc = Reply(true, Data("<O t=\"1\">1</O>"));
            Assert.True(PassesGate(doc));

            new LicenseParser(doc, out Tuple<string, int[], Options[]> lcns);

            Assert.Equal("6.2", lcns.Item1);
            Assert.Equal(new[] { 1, 2, 3, 4 }, lcns.Item2);
            Assert.Equal(16, lcns.Item3.Length);
            Assert.Equal(1, lcns.Item3[8].value);
            Assert.True(lcns.Item3[8].trial);
            Assert.Equal(0, lcns.Item3[7].value);
        }

        [Theory]
        [InlineData("<O>0</O>", 0, false)]
        [InlineData("<O t=\"2\">1</O>", 1, false)]
        public void Option8TakesItsTextAndOnlyAttributeOneMarksTrial(string option8, int value, bool trial)
        {
            new LicenseParser(Reply(true, Data(option8)), out Tuple<string, int[], Options[]> lcns);

            Assert.Equal(value, lcns.Item3[8].value);
            Assert.Equal(trial, lcns.Item3[8].trial);
        }

        [Fact]
        public void ReplyWithoutValueDoesNotPassTheGate()
        {
            // The data alone would parse and enable SMS; the missing VALUE keeps it from being read.
            XmlDocument doc = Reply(false, Data("<O>1</O>"));
            Assert.False(PassesGate(doc));
        }

        [Fact]
        public void ShortOrNonNumericRepliesThrow()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new LicenseParser(Reply(true, Data("<O>1</O>").Take(19).ToArray()), out _));
            Assert.Throws<FormatException>(() => new LicenseParser(Reply(true, Data("<O>yes</O>")), out _));
        }
    }
}
