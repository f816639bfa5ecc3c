using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Teacher_On_Demand.Tests
{
    // Runs the program's code on a thread of its own with a message loop, answers each message box
    // (under Mono a MessageBox is a Form in Application.OpenForms) and records what it said.
    static class MessageBoxes
    {
        public static List<string> answer(Action start, Func<List<string>, bool> done)
        {
            List<string> shown = new List<string>();
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                    timer.Tick += (sender, e) => close(shown);
                    timer.Start();
                    start();
                    DateTime end = DateTime.Now.AddSeconds(30);
                    while (!done(shown) && DateTime.Now < end)
                    {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                    timer.Stop();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                throw error;
            }
            return shown;
        }

        private static void close(List<string> shown)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form.GetType().Name == "MessageBoxForm").ToList())
            {
                shown.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                form.Close();
            }
        }
    }
}
