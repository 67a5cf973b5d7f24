using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Bravevia.IMotion.Tests.Drive
{
    /// <summary>Message boxes closed and recorded while a test drives a form (handlers and waits: <see cref="BoardTest.Workbench"/>).</summary>
    internal static class Ui
    {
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
