using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The dialogue tests share one display, one port name and one device: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telbetec.PostponeEuroTransition
{
    /// <summary>
    /// Runs the cash register stand-in (stubs/EcrStandIn.cs) on its port and keeps what it prints.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        internal const String Port = "/dev/ttyUSB-ECR";

        private readonly Process process;
        private readonly List<String> output = new List<String>();
        private readonly ManualResetEventSlim ready = new ManualResetEventSlim();

        public StandIn(params String[] options)
        {
            String program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EcrStandIn.exe");
            process = new Process();
            process.StartInfo = new ProcessStartInfo("mono", program + " " + String.Join(" ", options)) {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            process.OutputDataReceived += (sender, e) => {
                lock (output) {
                    output.Add(e.Data);
                }
                ready.Set();
            };
            process.Start();
            process.BeginOutputReadLine();
            Assert.True(ready.Wait(10000) && File.Exists(Port), "The stand-in did not start.");
        }

        /// <summary>
        /// Gets the names of the commands that reached the device, in order.
        /// </summary>
        public String[] Commands
        {
            get
            {
                Thread.Sleep(300);
                lock (output) {
                    return output.Where(line => line != null && line.StartsWith("> ", StringComparison.Ordinal))
                        .Select(line => line.Substring(2).Split('\t')[0]).ToArray();
                }
            }
        }

        /// <summary>
        /// Reads record 1 of EUROTRANSDATE in a session of its own.
        /// </summary>
        public String[] Record()
        {
            using (CashRegister ecr = new CashRegister(Port)) {
                String[] record = ecr.GetRecord("EUROTRANSDATE", 1);
                ecr.Close();
                return record;
            }
        }

        /// <summary>
        /// Shows MainDialogue as Program.Main creates it, chooses the port and clicks the button.
        /// </summary>
        /// <returns>The caption of the message box that the click showed, which is then closed.</returns>
        public static String ClickPostpone()
        {
            using (MainDialogue dialogue = new MainDialogue())
            using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer()) {
                dialogue.Show();
                ((ComboBox)dialogue.Controls["communicationPortComboBox"]).SelectedItem = Port;
                String caption = null;
                closer.Interval = 100;
                closer.Tick += (sender, e) => {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => form != dialogue).ToArray()) {
                        caption = box.Text;
                        box.Close();
                    }
                };
                closer.Start();
                ((Button)dialogue.Controls["postponeButton"]).PerformClick();
                return caption;
            }
        }

        /// <summary>
        /// Ends the stand-in as Enter does; it then removes its port.
        /// </summary>
        public void Dispose()
        {
            process.StandardInput.Close();
            process.WaitForExit(10000);
            process.Dispose();
        }
    }
}
