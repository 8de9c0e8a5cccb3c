/*
 * Entry point: sets up visual styles and runs MainDialogue as the application's main form,
 * disposing it after the message loop ends.
 */
using System;
using System.Windows.Forms;

namespace Telbetec.PostponeEuroTransition
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            using (MainDialogue dlg = new MainDialogue()) {
                Application.Run(dlg);
            }
        }
    }
}
