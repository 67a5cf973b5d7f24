using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Bravevia.IMotion.Tests.Drive
{
    /// <summary>Driving forms from a test: private handlers, bounded waits that pump messages, and message boxes closed and recorded.</summary>
    internal static class Ui
    {
        internal static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(target, args);

        internal static void Click(object form, string handler) => Call(form, handler, form, EventArgs.Empty);

        internal static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

        /// <summary>Sets property <paramref name="property"/> of the control in field <paramref name="field"/>.</summary>
        internal static void Set(object form, string field, string property, object value)
        {
            var c = Field<object>(form, field);
            c.GetType().GetProperty(property).SetValue(c, value);
        }

        /// <summary>Pumps messages until <paramref name="done"/> or the time is up; returns <paramref name="done"/>().</summary>
        internal static bool WaitUntil(Func<bool> done, int ms = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (!done() && DateTime.UtcNow < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        /// <summary>Closes every message box (and value review window) that opens on this thread while alive, answering <paramref name="answer"/>; records their texts.</summary>
        internal sealed class MessageBoxes : IDisposable
        {
            private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            public readonly List<string> Seen = new List<string>();
            public DialogResult Answer;

            public MessageBoxes(DialogResult answer = DialogResult.OK)
            {
                Answer = answer;
                timer.Tick += (s, e) =>
                {
                    foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox") || f.GetType().Name == "ParameterCatalogValueReviewForm").ToList())
                    {
                        var text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f) as string;
                        Seen.Add(f.Text + ": " + text);
                        f.DialogResult = Answer;
                        f.Close();
                    }
                };
                timer.Start();
            }

            public void Dispose() { timer.Stop(); timer.Dispose(); }
        }
    }
}
