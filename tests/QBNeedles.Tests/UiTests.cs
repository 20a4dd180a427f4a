using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using DevExpress.XtraGrid;
using Xunit;

namespace QBNeedles.Tests
{
    /// <summary>
    /// Base of the tests that drive the program's forms on the test's thread: a WinForms synchronisation context (so
    /// the workers report back to this thread, as in the program), the main window, and a timer that answers each
    /// modal dialog with the answer the test queued. A dialog nobody expected, or one left open, is closed and fails
    /// the test, so no test can hang on a dialog; Pump gives up after a time limit.
    /// </summary>
    public abstract class UiTests : StandIns
    {
        private readonly SynchronizationContext oldContext = SynchronizationContext.Current;
        private readonly System.Windows.Forms.Timer dialogTimer = new System.Windows.Forms.Timer { Interval = 50 };
        private readonly List<KeyValuePair<string, Action<Form>>> answers = new List<KeyValuePair<string, Action<Form>>>();
        private readonly Dictionary<Form, DateTime> answered = new Dictionary<Form, DateTime>();
        private readonly List<string> faults = new List<string>();

        /// <summary> The text of each message box the program showed, in order. </summary>
        protected readonly List<string> Messages = new List<string>();

        protected frmPendingTransaction Main;

        protected UiTests()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            dialogTimer.Tick += AnswerDialog;
            dialogTimer.Start();
        }

        public override void Dispose()
        {
            dialogTimer.Stop();
            if (Main != null)
            {
                Field<System.Windows.Forms.Timer>(Main, "timer").Stop();
                Main.Dispose();
            }
            SynchronizationContext.SetSynchronizationContext(oldContext);
            base.Dispose();
            Assert.True(faults.Count == 0 && answers.Count == 0, string.Join("; ", faults) + (answers.Count == 0 ? "" : "; never shown: " + string.Join(", ", answers.Select(a => a.Key))));
        }

        /// <summary> Queues the answer to the next dialog of type T. </summary>
        protected void Answer<T>(Action<T> answer) where T : Form
        {
            answers.Add(new KeyValuePair<string, Action<Form>>(typeof(T).Name, f => answer((T)f)));
        }

        /// <summary> Queues the button pressed on the next message box. </summary>
        protected void AnswerMessage(DialogResult button)
        {
            answers.Add(new KeyValuePair<string, Action<Form>>("MessageBoxForm", f => f.DialogResult = button));
        }

        private void AnswerDialog(object sender, EventArgs e)
        {
            Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (dialog == null)
                return;
            string name = dialog.GetType().Name;
            string text = name == "MessageBoxForm" ? Field<string>(dialog, "msgbox_text") : dialog.Text;
            if (answered.ContainsKey(dialog))
            {
                if (DateTime.Now - answered[dialog] > TimeSpan.FromSeconds(15))
                {
                    faults.Add("left open: " + name + " " + text);
                    answered[dialog] = DateTime.Now;
                    dialog.DialogResult = DialogResult.Cancel;
                }
                return;
            }
            answered[dialog] = DateTime.Now;
            if (name == "MessageBoxForm")
                Messages.Add(text);
            int next = answers.FindIndex(a => a.Key == name);
            if (next < 0)
            {
                faults.Add("unexpected: " + name + " " + text);
                dialog.DialogResult = DialogResult.Cancel;
                return;
            }
            // Answered from the message loop, so that a dialog the answer opens is answered too.
            Action<Form> answer = answers[next].Value;
            answers.RemoveAt(next);
            dialog.BeginInvoke((Action)(() =>
            {
                try
                {
                    answer(dialog);
                }
                catch (Exception ex)
                {
                    faults.Add("answering " + name + ": " + ex.Message);
                    dialog.DialogResult = DialogResult.Cancel;
                }
            }));
        }

        /// <summary> Runs the window messages until done, for at most half a minute and no longer than a dialog went wrong. </summary>
        protected void Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                if (DateTime.Now > end || faults.Count > 0)
                    throw new TimeoutException("The program did not finish: " + string.Join("; ", faults));
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary> Runs start, which starts a worker of the main window, until the worker's RunWorkerCompleted ran. </summary>
        protected void RunWorker(string worker, Action start)
        {
            bool done = false;
            BackgroundWorker w = Field<BackgroundWorker>(Main, worker);
            RunWorkerCompletedEventHandler completed = (s, e) => done = true;
            w.RunWorkerCompleted += completed;
            try
            {
                start();
                Pump(() => done);
            }
            finally
            {
                w.RunWorkerCompleted -= completed;
            }
        }

        /// <summary> Shows the main window as the sign-in window does, and waits for its first load. </summary>
        protected void OpenMain()
        {
            Main = new frmPendingTransaction();
            RunWorker("bgWorker", Main.Show);
        }

        /// <summary> Presses a toolbar button or menu item of the main window (its handler, as the click runs it). </summary>
        protected void Press(string handler)
        {
            Call(Main, handler, Main, EventArgs.Empty);
        }

        /// <summary> Posts the rows ticked on the current tab: Post, the confirmation answered by confirm, then the worker. </summary>
        protected void Post(Action<frmQBPostConfirm> confirm = null)
        {
            Answer<frmQBPostConfirm>(f =>
            {
                if (confirm != null)
                    confirm(f);
                Click(f, "btnPost");
            });
            RunWorker("bgWorkerQBPost", () => Press("tsBtnPost_Click"));
        }

        /// <summary> Clicks a button of a form as a user does. </summary>
        protected static void Click(Form form, string button)
        {
            Field<Button>(form, button).PerformClick();
        }

        protected List<T> Rows<T>(string list)
        {
            return Field<List<T>>(Main, list);
        }

        protected string Label(string name)
        {
            return Field<Label>(Main, name).Text;
        }

        /// <summary> Clicks a grid cell as a user does: the row's cell in the column bound to column (or so captioned). </summary>
        protected void ClickCell(string grid, int row, string column)
        {
            DataGridView view = Field<DataGridView>(Field<GridControl>(Main, grid).MainView, "Grid");
            DataGridViewColumn col = view.Columns.Cast<DataGridViewColumn>().First(c => c.DataPropertyName == column || c.HeaderText == column);
            typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, new object[] { new DataGridViewCellEventArgs(col.Index, row) });
        }

        protected Newtonsoft.Json.Linq.JObject SavedSettings()
        {
            return Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(AppSettings<MdlSettings>.FilePath));
        }

        /// <summary> The values at the paths of a company record, joined by "|". </summary>
        protected static string Of(XElement record, params string[] paths)
        {
            return string.Join("|", paths.Select(p => (string)record.XPathSelectElement(p)));
        }

        /// <summary> The values of fields of a web-service record, joined by "|". </summary>
        protected static string Of(Newtonsoft.Json.Linq.JObject record, params string[] names)
        {
            return string.Join("|", names.Select(n => (string)record[n]));
        }
    }
}
