using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

// Message boxes are found through Application.OpenForms, which all threads share: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Teacher_On_Demand.Tests
{
    // Runs the program's code on one thread with a message loop, answers each message box
    // (under Mono a MessageBox is a Form in Application.OpenForms) and records what it said.
    // Mono's WindowsFormsSynchronizationContext serves only the first thread that makes one: all runs share that thread.
    static class MessageBoxes
    {
        /// <summary>
        /// Every run goes through this one queue, so runs never overlap and all share one STA
        /// thread.
        /// </summary>
        private static readonly BlockingCollection<Action> runs = startThread();

        public static List<string> answer(Action start, Func<List<string>, bool> done)
        {
            List<string> shown = new List<string>();
            Exception error = null;
            using (ManualResetEvent finished = new ManualResetEvent(false))
            {
                runs.Add(() =>
                {
                    try
                    {
                        // A Forms timer ticks through this thread's message loop, so it also fires
                        // inside a message box's own modal loop.
                        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                        timer.Tick += (sender, e) => close(shown);
                        timer.Start();
                        start();
                        // Pumping stops when done accepts the texts or after 30 seconds; a timeout
                        // is not an error.
                        DateTime end = DateTime.Now.AddSeconds(30);
                        pumpUntil(() => done(shown) || DateTime.Now > end);
                        DateTime late = DateTime.Now.AddSeconds(1);
                        pumpUntil(() => DateTime.Now > late); // a message box that comes late is recorded too
                        timer.Stop();
                    }
                    catch (Exception ex)
                    {
                        // Kept and rethrown on the caller, since an exception here would end the
                        // shared thread and finished would never be set.
                        error = ex;
                    }
                    finished.Set();
                });
                finished.WaitOne();
            }
            if (error != null)
            {
                throw error;
            }
            return shown;
        }

        private static BlockingCollection<Action> startThread()
        {
            BlockingCollection<Action> queue = new BlockingCollection<Action>();
            Thread thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (Action run in queue.GetConsumingEnumerable())
                {
                    run();
                }
            });
            // Background, so the endless queue loop does not keep the test process alive.
            thread.IsBackground = true;
            // Must be set before Start; Windows Forms expects an STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return queue;
        }

        private static void pumpUntil(Func<bool> stop)
        {
            while (!stop())
            {
                Application.DoEvents();
                // The sleep keeps the loop from spinning a core between checks.
                Thread.Sleep(10);
            }
        }

        private static void close(List<string> shown)
        {
            // a message box that comes while another is open stays until its own loop ends: it is recorded once, and closed again each time
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form.GetType().Name == "MessageBoxForm").ToList())
            {
                if (form.Tag == null)
                {
                    form.Tag = shown;
                    shown.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                }
                form.Close();
            }
        }
    }
}
