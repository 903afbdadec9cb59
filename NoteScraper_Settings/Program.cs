/*
 * Entry point of the settings program: it sets up Windows Forms rendering and runs frmSettings
 * until that window closes.
 */
using System;
using System.Windows.Forms;

namespace NoteScraper_Settings
{
    static class Program
    {
        /// <summary>
        /// Starts the settings window.
        /// </summary>
        internal static void Main()
        {
            Application.EnableVisualStyles();
            // Must be called before any window is created, or it throws InvalidOperationException.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmSettings());
        }
    }
}
