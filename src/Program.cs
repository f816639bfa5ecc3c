/*
 * Entry point: sets visual styles and text rendering, then, only if a new Validation reports
 * Activated, creates a ServerComm and runs an empty main window; otherwise Main returns.
 */
using System;
using System.Windows.Forms;

namespace Teacher_On_Demand
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (new Validation().Activated)
            {
                Form main = new Form { Text = "Teacher On Demand" };
                new ServerComm();
                Application.Run(main);
            }
        }
    }
}
