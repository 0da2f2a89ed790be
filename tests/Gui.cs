[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MBus_Utility.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using System.Threading;
    using System.Windows.Forms;
    using GatewayModule;

    // Runs the program's forms on one STA thread, as Program does, against the module stand-in,
    // and answers the message boxes and file dialogs they show from a timer.
    internal static class Gui
    {
        /// <summary>
        /// Runs body on a new STA background thread and waits up to 60 seconds. It then rethrows
        /// the first error from body or from the UI thread-exception event, keeping its stack
        /// trace.
        /// </summary>
        public static void Run(Action body)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                // Keeps only the first error, since later ones are usually consequences of it.
                ThreadExceptionEventHandler thrown = (sender, e) => error = error ?? e.Exception;
                Application.ThreadException += thrown;
                try
                {
                    body();
                }
                catch (Exception e)
                {
                    error = error ?? e;
                }
                // Copied to a list because disposing a form changes OpenForms. Every form is
                // disposed so none carries over into the next test.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    form.Dispose();
                }
                Application.ThreadException -= thrown;
            });
            // Background, so a thread still hung after the timeout does not keep the test process
            // alive.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!thread.Join(TimeSpan.FromSeconds(60)))
            {
                throw new TimeoutException("The forms did not finish.");
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        // The stand-in with the shipped meters whose protocol (EN or CJT) is in `bus`.
        public static Gateway Module(int moduleId, params string[] bus)
        {
            // An empty bus keeps every line. Otherwise only lines starting with "#" and lines
            // whose first word is listed in bus are kept.
            Gateway module = new Gateway(moduleId, "1.20", File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "meters.txt"))
                .Where(line => !bus.Any() || line.StartsWith("#") || bus.Contains(line.Split(' ')[0])));
            module.Start(0);
            return module;
        }

        // Connects a new Startup window to the stand-in over Ethernet; returns the Main it opens.
        public static Main Start(Gateway module, List<string> texts = null)
        {
            Startup startup = new Startup();
            startup.Show();
            Field<RadioButton>(startup, "rdo_Ethernet").Checked = true;
            Field<TextBox>(startup, "txt_IP").Text = "127.0.0.1";
            Field<TextBox>(startup, "txt_TCPPort").Text = module.Port.ToString();
            List<string> shown = Answer(() => Field<Button>(startup, "btn_Connect").PerformClick());
            if (texts != null)
            {
                texts.AddRange(shown);
            }
            // Null when connecting failed, because Main is disposed then.
            return Application.OpenForms.OfType<Main>().LastOrDefault();
        }

        // Runs `action`, answering each message box with the next of `buttons` (then "OK") and
        // each file dialog with `file`; returns the message boxes' texts.
        public static List<string> Answer(Action action, params string[] buttons)
        {
            return Answer(null, action, buttons);
        }

        /// <summary>
        /// Polls every 50 ms with a Windows Forms timer on the calling thread. It fires while a
        /// modal box or dialog inside action pumps messages, so that box can be answered.
        /// </summary>
        public static List<string> Answer(string file, Action action, params string[] buttons)
        {
            List<string> texts = new List<string>();
            // A form is answered only once, even if it stays visible for another tick while
            // closing.
            HashSet<Form> answered = new HashSet<Form>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !answered.Contains(f)).ToList())
                {
                    // This Windows Forms implementation draws message boxes and file dialogs as
                    // internal forms, so they are found by type name and read through private
                    // fields.
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        answered.Add(form);
                        texts.Add(Field<string>(form, "msgbox_text"));
                        // texts.Count already includes this box, so it is the one-based position
                        // into buttons.
                        string button = (texts.Count <= buttons.Length) ? buttons[texts.Count - 1] : "OK";
                        // "&" is removed because mnemonic markers are part of button text.
                        form.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
                    }
                    else if (form.GetType().Name == "DialogForm")
                    {
                        answered.Add(form);
                        object dialog = Field<object>(form, "owner");
                        Field<ComboBox>(dialog, "fileNameComboBox").Text = file;
                        Field<Button>(dialog, "openSaveButton").PerformClick();
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Stopped in finally so ticks never reach the next action, even when this one
                // throws.
                timer.Dispose();
            }
            return texts;
        }

        public static T Field<T>(object target, string name)
        {
            // Walks the base types because a private field declared on a base class is not
            // returned by GetField on the derived type.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    return (T) field.GetValue(target);
                }
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }
    }
}
