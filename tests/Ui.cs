using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZendeTra.Tests
{
    /// <summary>
    /// Runs test bodies that open forms on one message-loop thread, and answers the dialogs they
    /// open, in the order the steps were given. A message box that no step expects is closed and
    /// its text kept in Messages.
    /// </summary>
    internal static class Ui
    {
        private static Form host;
        private static List<KeyValuePair<Predicate<Form>, Action<Form>>> steps = new List<KeyValuePair<Predicate<Form>, Action<Form>>>();
        public static List<string> Messages = new List<string>();
        private static Exception stepError;
        // The forms that a posted step is still acting on; no later step takes them meanwhile.
        private static List<Form> acting = new List<Form>();

        private static void start()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(delegate()
            {
                host = new Form();
                IntPtr handle = host.Handle;
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 50;
                timer.Tick += tick;
                timer.Start();
                ready.Set();
                // A program's Main run here ends its own loop and this one with it.
                while (true)
                    Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
        }

        [DllImport("__Internal")]
        private static extern int mono_runtime_set_main_args(int argc, string[] argv);

        /// <summary>
        /// The programs find their files beside their exe (Application.StartupPath, the folder of
        /// the command line's first word), and the test host's is elsewhere: this names the exe in
        /// the test folder, where those files are copied, as the running program.
        /// </summary>
        public static void RunAs(string exeName)
        {
            mono_runtime_set_main_args(1, new string[] { Path.Combine(Path.GetDirectoryName(typeof(Ui).Assembly.Location), exeName) });
        }

        public static void Run(Action body)
        {
            Exception error = null;
            if (host == null)
                start();
            Messages.Clear();
            IAsyncResult done = host.BeginInvoke((MethodInvoker)delegate
            {
                try { body(); }
                catch (Exception e) { error = e; }
            });
            bool finished = done.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(120));
            int left = steps.Count;
            steps.Clear();
            if (!finished)
                throw new TimeoutException("The test's forms did not finish; messages: " + string.Join(" | ", Messages.ToArray()));
            if (error == null)
                error = stepError;
            stepError = null;
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            Assert.True(left == 0, left + " dialog steps were never reached");
        }

        /// <summary>
        /// Once a shown form of type T is open, acts on it.
        /// </summary>
        public static void When<T>(Action<T> act) where T : Form
        {
            When(delegate(Form form) { return form is T; }, delegate(Form form) { act((T)form); });
        }

        public static void When(Predicate<Form> match, Action<Form> act)
        {
            steps.Add(new KeyValuePair<Predicate<Form>, Action<Form>>(match, act));
        }

        /// <summary>
        /// Once a message box with this text is open, presses its button at the index.
        /// </summary>
        public static void Answer(string text, int button)
        {
            When(delegate(Form form) { return text.Equals(MessageText(form)); },
                delegate(Form form) { ((Button[])Field(form, "buttons"))[button].PerformClick(); });
        }

        public static string MessageText(Form form)
        {
            return form.GetType().Name == "MessageBoxForm" ? (string)Field(form, "msgbox_text") : null;
        }

        private static FieldInfo field(object target, string name)
        {
            for (Type type = target.GetType(); ; type = type.BaseType)
            {
                FieldInfo found = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (found != null)
                    return found;
            }
        }

        public static object Field(object target, string name)
        {
            return field(target, name).GetValue(target);
        }

        public static void SetField(object target, string name, object value)
        {
            field(target, name).SetValue(target, value);
        }

        /// <summary>
        /// Handles the UI's messages until the condition holds.
        /// </summary>
        public static void WaitFor(string what, Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Waited in vain for " + what);
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Raises a control's event through its On method, as the mouse or keyboard does.
        /// </summary>
        public static void Raise(Control control, string method, EventArgs args)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
        }

        public static void Click(Control control)
        {
            Raise(control, "OnClick", EventArgs.Empty);
        }

        private static void tick(object sender, EventArgs e)
        {
            foreach (Form form in new ArrayList(Application.OpenForms))
            {
                if (!form.Visible || acting.Contains(form))
                    continue;
                if (steps.Count > 0 && steps[0].Key(form))
                {
                    // Posted, not called: a step may open a dialog, and the timer does not tick
                    // again until this handler returns.
                    Action<Form> act = steps[0].Value;
                    steps.RemoveAt(0);
                    acting.Add(form);
                    host.BeginInvoke((MethodInvoker)delegate
                    {
                        try { act(form); }
                        catch (Exception error)
                        {
                            // The test has failed: close its forms so that it ends.
                            stepError = error;
                            foreach (Form open in new ArrayList(Application.OpenForms))
                                if (open != host)
                                    open.Close();
                        }
                        finally { acting.Remove(form); }
                    });
                    return;
                }
                if (MessageText(form) != null)
                {
                    Messages.Add(MessageText(form));
                    form.Close();
                    return;
                }
            }
        }
    }
}
