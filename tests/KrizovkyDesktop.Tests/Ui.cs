using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace KrizovkyDesktop.Tests
{
    /// <summary>
    /// The main window as Program creates it, shown, with look-ups of its controls.
    /// </summary>
    internal sealed class App : IDisposable
    {
        public readonly MainForm Form = new MainForm();
        private readonly Timer watch = Ui.Watch();

        public App()
        {
            Form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            watch.Dispose();
            Form.Dispose();
            Ui.Check();
        }

        public Panel TopPanel => Form.Controls.OfType<Panel>().Single();
        public ComboBox Lang => TopPanel.Controls.OfType<ComboBox>().ElementAt(0);
        public ComboBox Level => TopPanel.Controls.OfType<ComboBox>().ElementAt(1);
        public ComboBox Puzzle => TopPanel.Controls.OfType<ComboBox>().ElementAt(2);
        public Panel Grid => (Panel)Form.Controls.OfType<SplitContainer>().Single().Panel1.Controls[0];
        public Control Clues => Form.Controls.OfType<SplitContainer>().Single().Panel2.Controls[0];
        public ListBox Across => Clues.Controls.OfType<ListBox>().Last();
        public ListBox Down => Clues.Controls.OfType<ListBox>().First();
        public IEnumerable<TextBox> Cells => Grid.Controls.OfType<TextBox>();
        public TextBox Focused => Cells.SingleOrDefault(t => t.Focused);

        /// <summary>The top-panel button whose text contains the given words.</summary>
        public Button Button(string text) => TopPanel.Controls.OfType<Button>().Single(b => b.Text.Contains(text));

        public TextBox Cell(int r, int c) => Cells.SingleOrDefault(t => (Point)t.Tag == new Point(r, c));

        /// <summary>Types a letter into a cell, as a key press into the empty box does.</summary>
        public void Type(int r, int c, string letter)
        {
            Cell(r, c).Focus();
            Cell(r, c).Text = letter;
        }

        /// <summary>Presses a key in a cell; KeyDown is raised as the keyboard would raise it.</summary>
        public void Key(int r, int c, Keys key)
        {
            Cell(r, c).Focus();
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Cell(r, c), new object[] { new KeyEventArgs(key) });
        }

        /// <summary>Signs in through the sign-in dialog that the login button opens.</summary>
        public void SignIn(string user = "Jana")
        {
            Ui.Modal(() => Button("Přihlásit").PerformClick(), d => Ui.SignIn(d, user), Ui.Ok);
        }
    }

    internal static class Ui
    {
        public static IEnumerable<Control> All(Control root) =>
            root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        public static T Find<T>(Control root, string text = "") where T : Control =>
            All(root).OfType<T>().First(c => c.Text.Contains(text));

        /// <summary>The text of a MessageBox: Mono draws it itself and keeps it in this field.</summary>
        public static string Message(Form box) =>
            (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box);

        public static void Ok(Form box) => box.Close();

        public static void Yes(Form box) => Find<Button>(box, "Yes").PerformClick();

        /// <summary>Fills the sign-in dialog with a user name and signs in.</summary>
        public static void SignIn(Form login, string user)
        {
            Find<TextBox>(login, "Hráč").Text = user;
            Find<Button>(login, "Přihlásit se").PerformClick();
        }

        private static Action<Form>[] handlers = new Action<Form>[0];
        private static List<Form> handled = new List<Form>();
        private static List<string> seen = new List<string>();
        private static Exception error;

        /// <summary>
        /// Started with each App: hands each modal dialog that appears to the next handler given
        /// to Modal, which acts in it and closes it. A dialog that no handler expects is closed
        /// and fails the test, so a broken job fails instead of hanging.
        /// </summary>
        public static Timer Watch()
        {
            var timer = new Timer { Interval = 40 };
            timer.Tick += (s, e) => {
                var dlg = Application.OpenForms.Cast<Form>().ToList().LastOrDefault(f => f.Modal && f.Visible && !handled.Contains(f));
                if (dlg == null) return;
                handled.Add(dlg);
                seen.Add(Message(dlg) ?? dlg.Text);
                int i = handled.Count - 1;
                // Acting from the message queue leaves the timer free for dialogs that this one opens.
                dlg.BeginInvoke((Action)(() => {
                    try
                    {
                        if (i >= handlers.Length) throw new InvalidOperationException("Unexpected dialog: " + seen[i]);
                        handlers[i](dlg);
                    }
                    catch (Exception ex)
                    {
                        error = error ?? ex;
                        dlg.Close();
                    }
                }));
            };
            timer.Start();
            return timer;
        }

        /// <summary>Fails with the first error met in a dialog since the last check.</summary>
        public static void Check()
        {
            var ex = error;
            error = null;
            if (ex != null) throw new Exception("In a dialog: " + ex.Message, ex);
        }

        /// <summary>
        /// Runs open, giving the dialogs it shows to these handlers in turn; fails when one is
        /// left without its dialog. Returns the dialogs' messages or titles.
        /// </summary>
        public static List<string> Modal(Action open, params Action<Form>[] expected)
        {
            handlers = expected;
            handled = new List<Form>();
            seen = new List<string>();
            try
            {
                open();
            }
            finally
            {
                handlers = new Action<Form>[0];
                handled = new List<Form>();
            }
            Check();
            Assert.Equal(expected.Length, seen.Count);
            return seen;
        }
    }
}
