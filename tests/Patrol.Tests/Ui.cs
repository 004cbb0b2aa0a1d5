using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Patrol.Tests
{
    /// <summary>
    /// Drives the program's forms as a user would: the steps run one after another from a timer on
    /// the UI thread, inside whatever modal dialog is open, each retried until it returns true.
    /// Message boxes are answered and their texts kept in Boxes.
    /// </summary>
    static class Ui
    {
        public static readonly List<string> Boxes = new List<string>();
        private static Exception failure;

        /// <summary>
        /// A new database from schema.sql, made the program's own.
        /// </summary>
        public static string NewDatabase(params string[] inserts)
        {
            string file = Path.Combine(Path.GetTempPath(), "patrol-" + Guid.NewGuid().ToString("N") + ".mdb");
            Sql(file, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
            foreach (string s in inserts) Sql(file, s);
            LuangeMode.mMdbPath = file;
            return file;
        }

        public static object Sql(string file, string sql)
        {
            using (var cn = new SqliteConnection("Data Source=" + file + ";Version=3"))
            {
                cn.Open();
                return new SqliteCommand(sql, cn).ExecuteScalar();
            }
        }

        public static List<string> Rows(string sql)
        {
            var rows = new List<string>();
            using (var cn = new SqliteConnection("Data Source=" + LuangeMode.mMdbPath + ";Version=3"))
            {
                cn.Open();
                var r = new SqliteCommand(sql, cn).ExecuteReader();
                while (r.Read())
                    rows.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => Convert.ToString(r.GetValue(i)))));
            }
            return rows;
        }

        /// <summary>
        /// Runs start on a fresh UI thread and works through the steps while it runs; fails when a
        /// step is still waiting after the time-out, closing every open window.
        /// </summary>
        public static void Run(Action start, params Func<bool>[] steps)
        {
            failure = null;
            Boxes.Clear();
            var thread = new Thread(() =>
            {
                int next = 0;
                bool busy = false;
                var watch = Stopwatch.StartNew();
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    if (busy) return;
                    busy = true;
                    try
                    {
                        if (failure == null && next < steps.Length && steps[next]())
                        {
                            next++;
                            watch.Restart();
                        }
                    }
                    catch (Exception ex)
                    {
                        failure = failure ?? ex;
                    }
                    if (failure == null && next < steps.Length && watch.ElapsedMilliseconds > 20000)
                        failure = new TimeoutException("step " + next + " still waiting; boxes: " + string.Join(" / ", Boxes));
                    if (failure != null)
                    {
                        next = steps.Length;
                        CloseAll();
                    }
                    busy = false;
                };
                timer.Start();
                try
                {
                    start();
                    while (next < steps.Length)
                    {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                }
                catch (Exception ex)
                {
                    failure = failure ?? ex;
                }
                timer.Stop();
                CloseAll();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
                throw new Exception("UI run failed: " + failure.Message, failure);
        }

        private static void CloseAll()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                f.BeginInvoke(new Action(() => { f.DialogResult = DialogResult.Abort; f.Close(); }));
        }

        /// <summary>
        /// Opens the main window, clicks the item that opens basicset, works through the steps and
        /// leaves through 返回 and the main window's close.
        /// </summary>
        public static void Screen(string item, params Func<bool>[] steps)
        {
            var all = new List<Func<bool>> { On<mainform>(f => Click(f, item)) };
            all.AddRange(steps);
            all.Add(On<basicset>(b => Click(b, "返回")));
            all.Add(Closed<basicset>());
            all.Add(On<mainform>(f => f.Close()));
            all.Add(Closed<mainform>());
            Run(() => Application.Run(new mainform()), all.ToArray());
        }

        public static T Open<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
        }

        /// <summary>
        /// The open message box's text, or null.
        /// </summary>
        public static Form Box(out string text)
        {
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
            text = box == null ? null : (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
            return box;
        }

        /// <summary>
        /// A step: answers the next message box, whatever it says, with the given button.
        /// </summary>
        public static Func<bool> Answer(DialogResult result = DialogResult.OK)
        {
            return () =>
            {
                string text;
                Form box = Box(out text);
                if (box == null) return false;
                Boxes.Add(text);
                box.BeginInvoke(new Action(() => box.DialogResult = result));
                return true;
            };
        }

        /// <summary>
        /// A step: when a form of type T is open, does the action on it, from the message loop, so
        /// that a dialog it opens does not hold up the steps.
        /// </summary>
        public static Func<bool> On<T>(Action<T> action) where T : Form
        {
            return () =>
            {
                T form = Open<T>();
                if (form == null) return false;
                form.BeginInvoke(new Action(() =>
                {
                    try { action(form); }
                    catch (Exception ex) { failure = failure ?? ex; }
                }));
                return true;
            };
        }

        /// <summary>
        /// A step: answers the open or save file dialog with this file.
        /// </summary>
        public static Func<bool> ChooseFile(string file)
        {
            return () =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm" && f.Visible);
                if (dialog == null) return false;
                dialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList).Text = file;
                Button ok = dialog.Controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open");
                dialog.BeginInvoke(new Action(ok.PerformClick));
                return true;
            };
        }

        /// <summary>
        /// A step: waits until no message box is open.
        /// </summary>
        public static Func<bool> NoBox()
        {
            string text;
            return () => Box(out text) == null;
        }

        /// <summary>
        /// A step: waits until no form of type T is open.
        /// </summary>
        public static Func<bool> Closed<T>() where T : Form
        {
            return () => Open<T>() == null;
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>
        /// Clicks the toolbar button or menu item with this text.
        /// </summary>
        public static void Click(Control form, string text)
        {
            foreach (ToolStrip strip in form.Controls.OfType<ToolStrip>())
                foreach (ToolStripItem item in strip.Items)
                    if (item.Text == text)
                    {
                        item.PerformClick();
                        return;
                    }
            throw new InvalidOperationException("no item " + text);
        }
    }
}
