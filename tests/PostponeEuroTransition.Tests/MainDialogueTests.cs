using System;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Telbetec.PostponeEuroTransition
{
    public class MainDialogueTests
    {
        [Fact]
        public void StartShowsTheTextsAndThePorts()
        {
            // The ports are read before the dialogue opens; the list must hold exactly these, in
            // this order, with the first selected (-1 when there are none), and the button is
            // enabled only when at least one port exists.
            String[] ports = SerialPort.GetPortNames();
            using (MainDialogue dialogue = new MainDialogue()) {
                dialogue.Show();
                ComboBox list = (ComboBox)dialogue.Controls["communicationPortComboBox"];
                Assert.Equal("Postpone Euro Transition", dialogue.Text);
                Assert.Equal("OK", dialogue.Controls["portLabel"].Text);
                Assert.Equal("Button", dialogue.Controls["postponeButton"].Text);
                Assert.NotNull(Properties.Resources.smallIcon);
                Assert.Equal(ports, list.Items.Cast<String>());
                Assert.Equal(ports.Length == 0 ? -1 : 0, list.SelectedIndex);
                Assert.Equal(ports.Length != 0, dialogue.Controls["postponeButton"].Enabled);
            }
        }

        [Fact]
        public void EarlyDateIsMovedToJanuaryFiveYearsOn()
        {
            using (StandIn ecr = new StandIn("--date", "251231")) {
                Assert.Equal(Properties.Resources.message, StandIn.ClickPostpone());
                DateTime target = new DateTime(Math.Max(2030, DateTime.Today.Year + 5), 1, 1);
                Assert.Equal(new[] { target.ToString("yyMMdd", CultureInfo.InvariantCulture) }, ecr.Record());
            }
        }

        [Fact]
        public void LaterDateIsLeftAsItIs()
        {
            using (StandIn ecr = new StandIn("--date", "991231")) {
                Assert.Equal(Properties.Resources.message, StandIn.ClickPostpone());
                Assert.DoesNotContain("SETREC", ecr.Commands);
                Assert.Equal(new[] { "991231" }, ecr.Record());
            }
        }

        [Theory]
        [InlineData("--country", "DE")]
        [InlineData("--type", "E100")]
        [InlineData("--protocol", "1.0")]
        [InlineData("--protocol", "1.2")]
        [InlineData("--header", "TIME")]
        public void RefusedDeviceGetsNothingWritten(String option, String value)
        {
            using (StandIn ecr = new StandIn("--date", "251231", option, value)) {
                Assert.Equal(Properties.Resources.error, StandIn.ClickPostpone());
                String[] commands = ecr.Commands;
                Assert.DoesNotContain("SETHEAD", commands);
                Assert.DoesNotContain("SETREC", commands);
                Assert.Equal(new[] { "251231" }, ecr.Record());
            }
        }

        [Fact]
        public void DeviceFaultOnWriteShowsTheError()
        {
            using (StandIn ecr = new StandIn("--date", "251231", "--fail", "SETREC=0x810100C9")) {
                Assert.Equal(Properties.Resources.error, StandIn.ClickPostpone());
                Assert.Equal(new[] { "251231" }, ecr.Record());
            }
        }

        [Fact]
        public void UnansweredCommandIsATimeOut()
        {
            // GETDEVINFO gets no reply, so CashRegister must give up on its own and report the
            // timeOut text.
            using (new StandIn("--silent", "GETDEVINFO"))
            using (CashRegister ecr = new CashRegister(StandIn.Port)) {
                Assert.Equal(Properties.Resources.timeOut, Assert.Throws<CommunicationException>(() => ecr.GetDeviceInfo()).Message);
            }
        }

        [Fact]
        public void ConnectIsSentOnceMoreOnItsRetryCode()
        {
            // Every CONNECT gets this code; the test expects exactly one resend, then DISCONNECT
            // and the error caption.
            using (StandIn ecr = new StandIn("--fail", "CONNECT=0x8007000A")) {
                Assert.Equal(Properties.Resources.error, StandIn.ClickPostpone());
                Assert.Equal(new[] { "CONNECT", "CONNECT", "DISCONNECT" }, ecr.Commands);
            }
        }

        [Fact]
        public void PortListFollowsTheDevice()
        {
            using (MainDialogue dialogue = new MainDialogue()) {
                dialogue.Show();
                ComboBox list = (ComboBox)dialogue.Controls["communicationPortComboBox"];
                using (new StandIn()) {
                    Assert.True(WithinTwoSeconds(() => list.Items.Contains(StandIn.Port)));
                }
                Assert.True(WithinTwoSeconds(() => !list.Items.Contains(StandIn.Port)));
            }
        }

        /// <summary>
        /// Polls every 20 ms for up to 2000 ms, pumping messages with DoEvents so the dialogue's
        /// events keep running on this thread; the final check counts a condition met right at the
        /// deadline.
        /// </summary>
        private static Boolean WithinTwoSeconds(Func<Boolean> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 2000) {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }
    }
}
