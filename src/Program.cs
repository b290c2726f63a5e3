/*
 * Runs the main window's message loop on an STA thread until closed.
 */
using System;
using System.Windows.Forms;

namespace KrizovkyDesktop
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
