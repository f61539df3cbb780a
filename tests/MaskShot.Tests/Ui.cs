using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The tests share the DAT and CAP folders beside the executable, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MaskShot.Tests
{
    /// <summary>
    /// Drives the program's forms in-process, as a user would: an action opens modal dialogs,
    /// and a timer that ticks inside their message loops answers each dialog in turn.
    /// </summary>
    public static class Ui
    {
        public static readonly string Dat = Path.Combine(Application.StartupPath, "DAT");
        public static readonly string Cap = Path.Combine(Application.StartupPath, "CAP");

        public class Step
        {
            public Func<Form, bool> Matches;
            public Action<Form> Act;
        }

        public static void Reset()
        {
            foreach (var dir in new[] { Dat, Cap })
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        public static void WriteDat(string name, string json)
        {
            Directory.CreateDirectory(Dat);
            File.WriteAllText(Path.Combine(Dat, name), json);
        }

        /// <summary>
        /// Runs the action while the steps answer, in order, the newest visible form. A step still
        /// waiting after 30 seconds cancels the open dialogs and fails the test.
        /// </summary>
        public static void Run(Action action, params Step[] steps)
        {
            var pending = new Queue<Step>(steps);
            var deadline = DateTime.Now.AddSeconds(30);
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (top == null || pending.Count == 0) return;
                if (pending.Peek().Matches(top))
                {
                    var step = pending.Dequeue();
                    top.BeginInvoke(new Action(() => step.Act(top)));
                }
                else if (DateTime.Now > deadline && top.Modal)
                {
                    top.DialogResult = DialogResult.Cancel;
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            Assert.Empty(pending);
        }

        public static Step On<T>(Action<T> act) where T : Form
        {
            return new Step { Matches = f => f is T, Act = f => act((T)f) };
        }

        /// <summary>Answers the message box that shows this text.</summary>
        public static Step Reply(string text, DialogResult result = DialogResult.OK)
        {
            return new Step
            {
                Matches = f => f.GetType().Name == "MessageBoxForm" && Get<string>(f, "msgbox_text") == text,
                Act = f => f.DialogResult = result
            };
        }

        /// <summary>Types the text into an input box and presses OK, or presses Cancel for null.</summary>
        public static Step Input(string text)
        {
            return new Step
            {
                Matches = f => f.GetType() == typeof(Form) && f.Controls.OfType<TextBox>().Any(),
                Act = f =>
                {
                    f.Controls.OfType<TextBox>().Single().Text = text ?? "";
                    f.DialogResult = text == null ? DialogResult.Cancel : DialogResult.OK;
                }
            };
        }

        public static ToolBar StartToolBar()
        {
            var toolBar = new ToolBar();
            toolBar.Show();
            return toolBar;
        }

        public static void Click(Form form, string button)
        {
            Get<Button>(form, button).PerformClick();
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>Keeps the message loop running for the given time.</summary>
        public static void Pump(int milliseconds)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        public static void Xdotool(string args)
        {
            Process.Start("xdotool", args).WaitForExit();
        }
    }
}
