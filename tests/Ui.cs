using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs test bodies on one STA thread, since the forms and the cached views belong to the thread
/// that made them, and answers the message boxes that they open.
/// </summary>
static class Ui {
    static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

    static Ui() {
        var t = new Thread(() => { foreach (var a in work.GetConsumingEnumerable()) a(); }) { IsBackground = true };
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
    }

    public static void Run(Action body) {
        Exception error = null;
        var done = new ManualResetEventSlim();
        work.Add(() => {
            try {
                // A dialog that the test doesn't answer is closed after a while and fails it.
                var unexpected = Answer(2000, body, DialogResult.Cancel);
                if (unexpected.Count > 0) throw new Exception("Unexpected dialogs: " + string.Join(", ", unexpected));
            } catch (Exception e) { error = e; } finally { done.Set(); }
        });
        done.Wait();
        if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
    }

    /// <summary>
    /// Runs the action, answering the dialogs it opens with the answers in turn (the last one for
    /// the rest, OK without any); returns their captions and texts, "caption|text".
    /// </summary>
    public static List<string> Answer(Action action, params DialogResult[] answers) {
        return Answer(50, action, answers);
    }

    static List<string> Answer(int interval, Action action, params DialogResult[] answers) {
        var captions = new List<string>();
        var timer = new System.Windows.Forms.Timer { Interval = interval };
        timer.Tick += (s, e) => {
            // The dialog opened last, on top of the others, first.
            foreach (Form f in Application.OpenForms.Cast<Form>().Reverse()) {
                if (f.Modal && f.Visible && f.DialogResult == DialogResult.None) {
                    var text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    captions.Add(f.Text + "|" + (text == null ? "" : text.GetValue(f)));
                    var answer = answers.Length == 0 ? DialogResult.OK : answers[Math.Min(captions.Count, answers.Length) - 1];
                    // A file dialog takes its OK through its own button.
                    if (text == null && answer == DialogResult.OK) ((Button)f.AcceptButton).PerformClick();
                    else f.DialogResult = answer;
                    break;
                }
            }
        };
        timer.Start();
        try { action(); } finally { timer.Stop(); }
        return captions;
    }

    static ElvoZo.Sys.Main main;

    /// <summary>
    /// Chooses the menu item in the main window, shown once for all tests; returns the view that
    /// fills it.
    /// </summary>
    public static T Open<T>(string item) where T : Control {
        if (main == null) {
            main = new ElvoZo.Sys.Main();
            main.Show();
        }
        Field<ToolStripMenuItem>(main, item).PerformClick();
        Application.DoEvents();
        return (T)Field<Panel>(main, "pview").Controls[0];
    }

    /// <summary>Text typed into a grid's cell, which is then left, as a user does.</summary>
    public static void Type(DataGridView dgv, int column, int row, string text) {
        dgv.CurrentCell = dgv[column, row];
        dgv.BeginEdit(true);
        dgv.EditingControl.Text = text;
        dgv.EndEdit();
    }

    public static T Field<T>(object o, string name) {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    public static void Call(object o, string name, params object[] args) {
        o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
    }
}
