/*
 * Runs the single dialog of the tool. It lists the serial ports and polls every second so the list
 * stays current, and on a button click opens a CashRegister session on the chosen port. It then
 * checks the device's country, type and protocol version, and moves the date in the EUROTRANSDATE
 * table forward when it is earlier than the target date. Every step of the session runs on the UI
 * thread, and any exception ends up in an error box.
 */
using System;
using System.IO.Ports;
using System.Globalization;
using System.Windows.Forms;
using Telbetec.Utils;

namespace Telbetec.PostponeEuroTransition
{
    internal partial class MainDialogue : Form
    {
        /// <summary>
        /// Port names are compared case-sensitively on Unix and macOS, where device paths differ by
        /// case, and case-insensitively elsewhere.
        /// </summary>
        private static readonly StringComparison portComparison = IsUnix() ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        /// <summary>
        /// The inclusive range of protocol versions accepted by NotSupportedChange; both bounds are
        /// parsed without letter suffixes.
        /// </summary>
        private static readonly VersionInfo minimalProtocol = new VersionInfo("1.1");
        private static readonly VersionInfo maximalProtocol = new VersionInfo("1.1.4");
        /// <summary>
        /// The earliest date MoveDate will ever write, even when today's year plus five is earlier.
        /// </summary>
        private static readonly DateTime minimalFixedDate = new DateTime(2030, 1, 1);

        private const string euroTableName = "EUROTRANSDATE";
        /// <summary>
        /// The device stores the date as six digits; MoveDate adds "20" to read it with the
        /// eight-digit format and writes it back in the six-digit form.
        /// </summary>
        private const string shortDateFormat = "yyMMdd";
        private const string fullDateFormat = "yyyyMMdd";

        private readonly Timer timer;
        /// <summary>
        /// The port list last shown in the combo box; it is null until UpdatePorts first runs,
        /// which PortsChanged treats as empty.
        /// </summary>
        private String[] currentPortList;

        public MainDialogue()
        {
            InitializeComponent();
            
            Icon = Properties.Resources.smallIcon;

            // A Windows Forms timer raises Tick on the UI thread, so Timer_Tick can touch the
            // combo box directly. It stays disabled until the form has loaded and the list has
            // been filled once.
            timer = new Timer();
            timer.Tick += Timer_Tick;
            timer.Enabled = false;
            timer.Interval = 1000;

            Text = Properties.Resources.caption;
            postponeButton.Text = Properties.Resources.button;
            portLabel.Text = Properties.Resources.label;
        }

        private void MainDialogue_Load(Object sender, EventArgs e)
        {
            UpdatePorts(SerialPort.GetPortNames());
            timer.Enabled = true;
        }

        private void Timer_Tick(Object sender, EventArgs e)
        {
            String[] portList = SerialPort.GetPortNames();
            if (PortsChanged(portList)) {
                UpdatePorts(portList);
            }
        }

        /// <summary>
        /// The comparison depends on order: the same names in a different order count as a change
        /// and rebuild the combo box.
        /// </summary>
        private Boolean PortsChanged(String[] portList)
        {
            if (IsEmpty(currentPortList)) {
                return !IsEmpty(portList);
            }

            if (IsEmpty(portList) || portList.Length != currentPortList.Length) {
                return true;
            }
            for (int i = 0; i < portList.Length; ++i) {
                if (!String.Equals(portList[i], currentPortList[i], portComparison)) {
                    return true;
                }
            }
            return false;
        }

        private static Boolean IsEmpty<T>(T[] array)
        {
            if (array == null) {
                return true;
            }
            return array.Length == 0;
        }

        private static Boolean IsUnix()
        {
            PlatformID pid = Environment.OSVersion.Platform;
            return pid == PlatformID.Unix || pid == PlatformID.MacOSX;
        }

        private void UpdatePorts(String[] newPortList)
        {
            // The old selection is read before Clear, so the same port can be selected again after
            // the list is rebuilt.
            string previousSelectedPort = communicationPortComboBox.SelectedItem as String;
            communicationPortComboBox.Items.Clear();
            currentPortList = newPortList;
            // With no ports there is nothing to open, so the button is disabled. currentPortList
            // is still updated so the next tick compares against the empty list.
            if (IsEmpty(newPortList)) {
                postponeButton.Enabled = false;
                return;
            }

            // Falls back to the first port when the previous one is gone. For example, with "COM3"
            // selected and a new list [COM1, COM3], the selection stays at index 1.
            Int32 indexForPrevious = 0;
            for (int i = 0; i < newPortList.Length; ++i) {
                communicationPortComboBox.Items.Add(newPortList[i]);
                if (String.Equals(previousSelectedPort, newPortList[i], portComparison)) {
                    indexForPrevious = i;
                }
            }

            postponeButton.Enabled = true;
            communicationPortComboBox.SelectedIndex = indexForPrevious;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "false positive")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Can not fall to system!")]
        private void PostponeButton_Click(Object sender, EventArgs e)
        {
            try {
                // Both controls are disabled during the serial session, and the finally block
                // turns them back on whatever the outcome.
                postponeButton.Enabled = false;
                communicationPortComboBox.Enabled = false;
                // The using block calls Dispose, which sends DISCONNECT only if the session is
                // still connected; after an explicit Close it does nothing. The success path,
                // where MoveDate wrote a new record, ends the session this way.
                using (CashRegister ecr = new CashRegister(communicationPortComboBox.Text)) {
                    DeviceInfo devInfo = ecr.GetDeviceInfo();

                    // Only for Hungarian devices:
                    if (!String.Equals(devInfo.CountryCode, "HU")) {
                        ecr.Close();
                        ShowError(Properties.Resources.incorrectCountry);
                        return;
                    }

                    // Don't give M5I to partners:
                    String devType = devInfo.DeviceType;
                    if (devType != "E50TE" && devType != "E150TE") {
                        ecr.Close();
                        ShowError(Properties.Resources.incorrectType);
                        return;
                    }

                    // Thanks to short-circuit evaluation, MoveDate touches the table only when the
                    // protocol version is in range. A false from MoveDate (unexpected table
                    // header) is reported with the same version error.
                    if (NotSupportedChange(devInfo.ProtocolVersion) || !MoveDate(ecr)) {
                        ecr.Close();
                        ShowError(Properties.Resources.incorrectVersion);
                        return;
                    }
                }
            } catch (Exception ex) {
                // Any exception here lands in this message box, including device result codes and
                // time-outs from CashRegister, so none of them reaches the message loop.
                ShowError(ex.Message);
            } finally {
                postponeButton.Enabled = true;
                communicationPortComboBox.Enabled = true;
            }
        }

        private static Boolean NotSupportedChange(String protocolVersion)
        {
            // The device's version may carry letter suffixes, so it is parsed with letter support.
            // Example: "1.1.2" lies between "1.1" and "1.1.4" and is accepted, while "1.2" is
            // rejected because its second part, 2, is greater than 1.
            VersionInfo devProtocol = new VersionInfo(protocolVersion, true);
            return devProtocol < minimalProtocol || devProtocol > maximalProtocol;
        }

        private static Boolean MoveDate(CashRegister ecr)
        {
            // Check row structure:
            String[] tableHeader = ecr.GetHeader(euroTableName);
            // The table must have exactly one column, named "DATE"; any other layout makes
            // MoveDate return false without writing anything.
            if (tableHeader.Length != 1 || tableHeader[0] != "DATE") {
                return false;
            }

            // Set row structure:
            ecr.SetHeader(euroTableName, tableHeader[0], new String[0]);
            String[] record = ecr.GetRecord(euroTableName, 1);

            // Parse date, set later date: 
            if (!DateTime.TryParseExact("20" + record[0], fullDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime currentDate)) {
                throw new CommunicationException(Properties.Resources.incorrectResponse);
            }

            // The target is January 1 five years after today's year, but never earlier than
            // minimalFixedDate.
            DateTime minimalFiveYear = new DateTime(DateTime.Today.Year + 5, 1, 1);
            if (minimalFiveYear < minimalFixedDate) {
                minimalFiveYear = minimalFixedDate;
            }

            // If the stored date already reaches the target, nothing is written; the session is
            // closed here and the current date is shown.
            if (currentDate >= minimalFiveYear) {
                ecr.Close();
                ShowMessage(String.Format(CultureInfo.CurrentCulture, Properties.Resources.displayCurrentDate, currentDate.ToShortDateString()));
                return true;
            }

            // Write new date:
            record[0] = minimalFiveYear.ToString(shortDateFormat, CultureInfo.InvariantCulture);
            ecr.SetRecord(euroTableName, 1, record);
            ShowMessage(String.Format(CultureInfo.CurrentCulture, Properties.Resources.displayNewDate, minimalFiveYear.ToShortDateString()));
            return true;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
        private static void ShowMessage(String message)
        {
            MessageBox.Show(message, Properties.Resources.message, MessageBoxButtons.OK);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
        private static void ShowError(String message)
        {
            MessageBox.Show(message, Properties.Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }
}
