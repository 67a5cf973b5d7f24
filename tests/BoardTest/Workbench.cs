using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.Tests.Drive;

namespace Bravevia.IMotion.Tests.BoardTest
{
    /// <summary>
    /// MainForm connected to a <see cref="SimulatedDrive"/> (its host and drive tab set as a connect sets them), for
    /// starting the hidden jobs through their handlers; pumps the UI thread, answers message boxes and dialogs.
    /// </summary>
    internal sealed class Workbench : IDisposable
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public readonly SimulatedDrive Sim;
        public readonly MainForm Main;
        /// <summary>Texts of the message boxes seen (and answered) so far.</summary>
        public readonly List<string> Messages = new List<string>();
        /// <summary>Answer to Yes/No message boxes.</summary>
        public DialogResult Answer = DialogResult.Yes;
        /// <summary>Called for each other modal form shown (a dialog); return true when it was handled.</summary>
        public Func<Form, bool> OnDialog;
        readonly System.Windows.Forms.Timer modalTimer;

        public Workbench(string simulatorArgs = "")
        {
            Sim = new SimulatedDrive(simulatorArgs);
            IcanLocalization.Initialize();
            Main = new MainForm();
            Main.Show();
            Application.DoEvents();
            Set(Main, "HostComputer", Sim.Host);
            Call(Main, "EnsureDriveTab", 0, Sim.Node);
            Call(Main, "SetToolbarAfterAnalyzerOpenedSuccessfully");
            modalTimer = new System.Windows.Forms.Timer { Interval = 100 };
            modalTimer.Tick += (s, e) => AnswerModals();
            modalTimer.Start();
        }

        /// <summary>Runs a test body with awaits' continuations posted back to this thread (see <see cref="UiContext"/>).</summary>
        public static void OnUiThread(Action body)
        {
            using (var marshal = new Control())
            {
                marshal.CreateControl();
                context = new UiContext(marshal);
                try { body(); }
                finally { context = null; }
            }
        }

        /// <summary>A catalog text, up to its first format argument.</summary>
        public static string Txt(string key) => Ican.T(key).Split('{')[0];

        public static object Get(object o, string name) => FieldOrProp(o.GetType(), name, out var f, out var p) ? (f != null ? f.GetValue(o) : p.GetValue(o)) : throw new MissingMemberException(o.GetType().Name, name);

        public static T Get<T>(object o, string name) => (T)Get(o, name);

        public static void Set(object o, string name, object value)
        {
            if (!FieldOrProp(o.GetType(), name, out var f, out var p)) throw new MissingMemberException(o.GetType().Name, name);
            if (f != null) f.SetValue(o, value); else p.SetValue(o, value);
        }

        static bool FieldOrProp(Type t, string name, out FieldInfo f, out PropertyInfo p)
        {
            f = null; p = null;
            for (; t != null; t = t.BaseType)
            {
                f = t.GetField(name, Any | BindingFlags.DeclaredOnly);
                if (f != null) return true;
                p = t.GetProperty(name, Any | BindingFlags.DeclaredOnly);
                if (p != null) return true;
            }
            return false;
        }

        public static object Call(object o, string name, params object[] args)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethods(Any | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
                if (m != null) return m.Invoke(m.IsStatic ? null : o, args);
            }
            throw new MissingMethodException(o.GetType().Name, name);
        }

        [ThreadStatic] static UiContext context;

        /// <summary>
        /// Posts awaits' continuations to this test's UI thread (Mono's WindowsFormsSynchronizationContext posts to
        /// the thread that first made one, which may be another test's, ended thread).
        /// </summary>
        sealed class UiContext : SynchronizationContext
        {
            readonly Control marshal;
            public UiContext(Control marshal) { this.marshal = marshal; }
            public override void Post(SendOrPostCallback d, object state) => marshal.BeginInvoke(d, state);
            public override void Send(SendOrPostCallback d, object state) { if (marshal.InvokeRequired) marshal.Invoke(d, state); else d(state); }
            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>A click handler of <paramref name="o"/> (sender null, empty event args).</summary>
        public static void Click(object o, string handler)
        {
            if (context != null) SynchronizationContext.SetSynchronizationContext(context);
            Call(o, handler, null, EventArgs.Empty);
        }

        /// <summary>Pumps the UI thread until <paramref name="done"/> or the time is up; true when done.</summary>
        public static bool Pump(Func<bool> done, double seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.UtcNow > end) return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Application.DoEvents();
            return true;
        }

        public static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>The form of type T hosted in the main window's workspace (or open on its own).</summary>
        public T Hosted<T>() where T : Form =>
            All(Main).OfType<T>().FirstOrDefault() ?? Application.OpenForms.OfType<T>().FirstOrDefault();

        void AnswerModals()
        {
            foreach (var f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!f.Visible || !f.Modal) continue;
                if (f.GetType().FullName.Contains("MessageBox"))
                {
                    var texts = f.GetType().GetFields(Any).Where(x => x.FieldType == typeof(string)).Select(x => x.GetValue(f) as string).Where(x => !string.IsNullOrEmpty(x));
                    lock (Messages) Messages.Add(string.Join(" | ", texts));
                    var buttons = All(f).OfType<Button>().ToList();
                    f.DialogResult = buttons.Count > 1 ? Answer : DialogResult.OK;
                    f.Close();
                }
                else if (OnDialog == null || !OnDialog(f))
                {
                    f.DialogResult = DialogResult.Cancel;
                    f.Close();
                }
            }
        }

        /// <summary>Answers an open/save file dialog (Mono's own dialog form) with <paramref name="path"/>; false for other forms.</summary>
        public static bool AnswerFileDialog(Form f, string path)
        {
            if (!f.GetType().FullName.Contains("CommonDialog")) return false;
            // Mono's dialog falls back to the desktop folder, which a bare machine lacks: it then refuses any name.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.DoNotVerify));
            All(f).Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1).Text = path;     // file type box, then file name box
            All(f).OfType<Button>().First(b => b.Text != "Cancel" && b.Text != "Help").PerformClick();
            return true;
        }

        public int MessageCount { get { lock (Messages) return Messages.Count; } }

        public void Dispose()
        {
            modalTimer.Stop();
            modalTimer.Dispose();
            try { Main.Close(); Main.Dispose(); } catch { }
            Sim.Dispose();
        }
    }
}
