/*
 * Covers the edge cases behind the user jobs: guest limits when signing in from the trial notice,
 * when a grid counts as solved, zoom bounds, where focus may go, what a language switch keeps,
 * support filter moves, message and contact validation, password rules, and language fallback.
 * Like the job tests, each builds its own App and meets dialogs only through Ui.Modal, so an extra
 * or missing dialog fails the test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace KrizovkyDesktop.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void GuestLimits_SigningInFromTheTrialKeepsTheChoice()
        {
            using (var app = new App())
            {
                // Three dialogs in turn: the trial notice, the sign-in dialog where the user signs
                // in, then one more message. After that, the third puzzle chosen before the notice
                // is kept instead of reset.
                Ui.Modal(() => app.Puzzle.SelectedIndex = 2, Ui.Ok, login => Ui.SignIn(login, "Jana"), Ui.Ok);
                Assert.Equal("Snadná #3", app.Puzzle.Text);
                // The first top-panel label writes the title with a space after '#' and the level
                // in capitals, unlike the combo text.
                Assert.Equal("Snadná # 3 (SNADNÁ)", app.TopPanel.Controls.OfType<Label>().First().Text);
            }
            using (var app = new App())
            {
                Ui.Modal(() => app.Level.SelectedIndex = 3, Ui.Ok, login => Ui.SignIn(login, "Jana"), Ui.Ok);
                Assert.Equal("Těžká", app.Level.Text);
                Assert.Equal("Těžká #1", app.Puzzle.Text);
                // The hard puzzle's grid is built, holding 10 Panel children.
                Assert.Equal(10, app.Grid.Controls.OfType<Panel>().Count());
                // Signed in, the other puzzles open without a notice.
                app.Puzzle.SelectedIndex = 2;
                Assert.Equal("Těžká #3", app.Puzzle.Text);
            }
        }

        [Fact]
        public void Completion_OneWrongLetterIsNotSolvedAndPicturesAndPaddingAreSkipped()
        {
            using (var app = new App())
            {
                // All filled, the last one wrong: no message (an unexpected one fails the test).
                var letters = app.Cells.Select(t => (Point)t.Tag).ToList();
                // No Modal here, so any dialog meets the App's empty handler list. A solved
                // message would then fail the test at Dispose through Ui.Check.
                foreach (var at in letters)
                {
                    app.Type(at.X, at.Y, at == letters.Last() ? "X" : JobTests.Czech[at.X][at.Y].ToString());
                }

                // Types each children's row's letters after its picture.
                Func<string[], List<string>> solve = words => Ui.Modal(() => {
                    // Children rows 0 to 3 have their letters start at column 1, past the picture.
                    // For "PES", columns 1, 2 and 3 get P, E and S.
                    for (int r = 0; r < 4; r++)
                    {
                        for (int c = 1; c <= words[r].Length; c++) app.Type(r, c, words[r][c - 1].ToString());
                    }
                }, Ui.Ok);
                app.Level.SelectedIndex = 0;
                // Exactly one dialog, the solved message, follows the last letter.
                Assert.Equal(new[] { "Výborně! Křížovka je správně vyřešena!" }, solve(new[] { "PES", "KOT", "LES", "DUM" }));

                // "FA" leaves a third cell of space padding, which needs no letter.
                app.Lang.SelectedItem = "HU";
                // Only cells 1 and 2 of row 2 are typed, yet the grid counts as solved. The text
                // is not checked, since the fallback test shows HU shares the English solved
                // message.
                Assert.Single(solve(new[] { "KUT", "MAC", "FA", "HAZ" }));
            }
        }

        [Fact]
        public void Zoom_StaysWithinItsBounds()
        {
            using (var app = new App())
            {
                // Six presses go past the upper bound, so the extra presses must leave the width
                // at 70.
                for (int i = 0; i < 6; i++) app.Button("+").PerformClick();
                Assert.Equal(70, app.Cell(0, 0).Width);
                // Eight presses go past the lower bound, where the width stays at 30.
                for (int i = 0; i < 8; i++) app.Button("-").PerformClick();
                Assert.Equal(30, app.Cell(0, 0).Width);
            }
        }

        [Fact]
        public void Focus_StaysOffBlackCellsPicturesAndTheEdge()
        {
            using (var app = new App())
            {
                // Czech[1][1] is '#', so Down from (0,1) leaves focus where it is.
                app.Key(0, 1, Keys.Down);
                Assert.Same(app.Cell(0, 1), app.Focused);
                // Row 0 is the top edge, so Up keeps focus there.
                app.Key(0, 0, Keys.Up);
                Assert.Same(app.Cell(0, 0), app.Focused);
                // Czech[0][5] is '#', so typing the last letter of the first row does not move
                // focus.
                app.Type(0, 4, "A");
                Assert.Same(app.Cell(0, 4), app.Focused);

                app.Level.SelectedIndex = 0;
                // Column 0 of the children grid is a picture, so Left from (0,1) stays put.
                app.Key(0, 1, Keys.Left);
                Assert.Same(app.Cell(0, 1), app.Focused);
                // Backspace in an empty cell with a picture to its left has nowhere to step back
                // to.
                app.Key(0, 1, Keys.Back);
                Assert.Same(app.Cell(0, 1), app.Focused);
                app.Button("Vodorovně").PerformClick();
                // Row 3 is the children grid's last row, so in down mode the focus stays.
                app.Type(3, 1, "D");
                Assert.Same(app.Cell(3, 1), app.Focused);
                // Backspace in a filled cell deletes its letter and does not step back.
                app.Key(3, 1, Keys.Back);
                Assert.Same(app.Cell(3, 1), app.Focused);
            }
        }

        [Fact]
        public void Language_KeepsLevelAndDirectionAndUsesEachLanguagesChildrenWords()
        {
            using (var app = new App())
            {
                // Sets a non-default level and direction to see whether the language switch keeps
                // them.
                app.Level.SelectedIndex = 0;
                app.Button("Vodorovně").PerformClick();
                app.Lang.SelectedItem = "DE";
                Assert.Equal("Kinder", app.Level.Text);
                // The button is found by its arrow because its text is now German.
                Assert.Equal("⬇ Senkrecht", app.Button("⬇").Text);
                Assert.Equal("1. 🐶 HUND (4)", app.Across.Items[0]);
                // The children puzzle has no down clues.
                Assert.Empty(app.Down.Items);
            }
        }

        [Fact]
        public void Tickets_FiltersFollowCloseArchiveRestoreAndDelete()
        {
            using (var app = new App())
            {
                Ui.Modal(() => app.Button("Podpora").PerformClick(), dlg => {
                    var tabs = Ui.Find<TabControl>(dlg);
                    var filter = Ui.All(tabs.TabPages[0]).OfType<ComboBox>().Single();
                    var list = Ui.All(tabs.TabPages[0]).OfType<ListBox>().Single();
                    var details = Ui.All(tabs.TabPages[0]).OfType<TextBox>().Single();
                    // show picks a filter and returns the listed lines, and act selects the first
                    // line and presses a button by substring. The filter indexes are 0 active, 1
                    // closed, 2 archive and 3 all.
                    System.Func<int, string[]> show = i => { filter.SelectedIndex = i; return list.Items.Cast<string>().ToArray(); };
                    System.Action<string> act = text => { list.SelectedIndex = 0; Ui.Find<Button>(dlg, text).PerformClick(); };

                    Assert.Equal(new[] { "[Aktivní] Kontrola délky slova u #3" }, show(0));
                    list.SelectedIndex = 0;
                    Assert.Contains("Odpověď administrátora:", details.Text);
                    Assert.Equal(new[] { "[Ukončen] Dotaz na obrázkové ikony" }, show(1));
                    Assert.Empty(show(2));

                    show(0);
                    // Closing the only active entry empties that view and moves it to the closed
                    // view, which then holds two.
                    act("Ukončit");
                    Assert.Empty(list.Items);
                    Assert.Equal(2, show(1).Length);
                    // Index 0 of the closed view is the entry just closed, so it is the one
                    // archived.
                    act("archivu");
                    Assert.Equal(new[] { "[V archivu] Kontrola délky slova u #3" }, show(2));
                    Assert.Equal(new[] { "[Ukončen] Dotaz na obrázkové ikony" }, show(1));
                    show(2);
                    // In the archive view, the close button moves the entry back to closed.
                    act("Ukončit");
                    Assert.Empty(list.Items);
                    Assert.Equal(2, show(1).Length);
                    // Restoring the first closed entry makes it active again.
                    act("Obnovit");
                    Assert.Equal(new[] { "[Aktivní] Kontrola délky slova u #3" }, show(0));
                    show(3);
                    // In the all view, deleting the first entry leaves only the older closed one.
                    act("Smazat");
                    Assert.Equal(new[] { "[Ukončen] Dotaz na obrázkové ikony" }, show(3));

                    // A new ticket needs both a subject and a message.
                    tabs.SelectedIndex = 1;
                    var boxes = Ui.All(tabs.TabPages[1]).OfType<TextBox>().ToList();
                    boxes[0].Text = "Bez zprávy";
                    Ui.Find<Button>(dlg, "Odeslat").PerformClick();
                    boxes[0].Text = "";
                    boxes[1].Text = "Bez předmětu";
                    Ui.Find<Button>(dlg, "Odeslat").PerformClick();
                    tabs.SelectedIndex = 0;
                    // The two refused sends added nothing.
                    Assert.Single(show(3));
                    dlg.Close();
                });
            }
        }

        [Fact]
        public void Messages_EmptyTextDeleteClearAndContactDefaults()
        {
            using (var app = new App())
            {
                Ui.Modal(() => app.Button("Zprávy").PerformClick(), dlg => {
                    var tabs = Ui.Find<TabControl>(dlg);
                    var chat = Ui.All(tabs.TabPages[0]).OfType<ListBox>().Single();
                    var input = Ui.All(tabs.TabPages[0]).OfType<TextBox>().Single();
                    var send = Ui.Find<Button>(dlg, "Odeslat");
                    // An empty send adds nothing, so the chat keeps its one initial line.
                    send.PerformClick();
                    Assert.Single(chat.Items);
                    input.Text = "první";
                    send.PerformClick();
                    input.Text = "druhá";
                    send.PerformClick();
                    chat.SelectedIndex = 1;
                    // Deleting the selected line at index 1 leaves the later message last.
                    Ui.Find<Button>(dlg, "Smazat zprávu").PerformClick();
                    Assert.Equal(2, chat.Items.Count);
                    Assert.EndsWith(": druhá", (string)chat.Items[1]);

                    tabs.SelectedIndex = 1;
                    var boxes = Ui.All(tabs.TabPages[1]).OfType<TextBox>().ToList();
                    var friends = Ui.All(tabs.TabPages[1]).OfType<ListBox>().First();
                    var recipient = Ui.Find<ComboBox>(dlg);
                    var add = Ui.Find<Button>(dlg, "Přidat");
                    boxes[0].Text = "Bez e-mailu";
                    // A name without an e-mail is refused, so the list keeps four contacts.
                    add.PerformClick();
                    Assert.Equal(4, friends.Items.Count);
                    boxes[0].Text = "";
                    boxes[1].Text = "nikdo@example.cz";
                    boxes[2].Text = "";
                    // With the name empty, the e-mail is used as the name. With the third box
                    // cleared, the entry ends in "Vlastní".
                    add.PerformClick();
                    Assert.Equal("🟢 Online | nikdo@example.cz (nikdo@example.cz) | Vlastní", friends.Items[4]);
                    Assert.Equal("nikdo@example.cz (nikdo@example.cz)", recipient.Items[4]);

                    friends.SelectedIndex = 0;
                    // Removing the first contact takes it out of both lists. The recipient combo
                    // keeps a trailing entry that is not in the contact list.
                    Ui.Find<Button>(dlg, "Odebrat").PerformClick();
                    Assert.Equal(4, friends.Items.Count);
                    Assert.Equal(new[] { "Eva Horáková (eva@bs.lanmeren.cz)", "Alena Benešová (alena@sn.lanmeren.cz)", "Karel (Správce) (karel@lanmeren.cz)", "nikdo@example.cz (nikdo@example.cz)", "Podpora (info@lanmeren.cz)" }, recipient.Items.Cast<string>());
                    // Nothing selected: no switch to the chat tab.
                    Ui.Find<Button>(dlg, "Chatovat").PerformClick();
                    Assert.Equal(1, tabs.SelectedIndex);

                    tabs.SelectedIndex = 0;
                    // The first clear-history confirmation is answered by Ui.Ok and keeps the
                    // history. The second is answered by Ui.Yes and empties it.
                    Ui.Find<Button>(dlg, "Smazat historii").PerformClick();
                    Assert.Equal(2, chat.Items.Count);
                    Ui.Find<Button>(dlg, "Smazat historii").PerformClick();
                    Assert.Empty(chat.Items);
                    dlg.Close();
                }, Ui.Ok, Ui.Yes);
            }
        }

        [Fact]
        public void Password_ShortOrUnconfirmedIsRefused()
        {
            using (var app = new App())
            {
                app.SignIn();
                var seen = Ui.Modal(() => app.Button("👤").PerformClick(), profile => {
                    var boxes = Ui.All(profile).OfType<TextBox>().ToList();
                    // Three characters are below the four-character minimum.
                    boxes[0].Text = "abc";
                    boxes[1].Text = "abc";
                    Ui.Find<Button>(profile, "Uložit").PerformClick();
                    boxes[0].Text = "abcde";
                    boxes[1].Text = "abcdf";
                    // Mismatched passwords are refused, and the boxes keep their text.
                    Ui.Find<Button>(profile, "Uložit").PerformClick();
                    Assert.Equal("abcde", boxes[0].Text);
                    // Deleting the account needs a Yes.
                    Ui.Find<Button>(profile, "Smazat účet").PerformClick();
                    profile.Close();
                }, Ui.Ok, Ui.Ok, Ui.Ok);
                Assert.Equal("Hesla se neshodují nebo jsou kratší než 4 znaky.", seen[1]);
                Assert.Equal("Hesla se neshodují nebo jsou kratší než 4 znaky.", seen[2]);
                Assert.Equal("👤 Jana", app.Button("👤").Text);
            }
        }

        [Fact]
        public void LocalizationGet_FallsBackToEnglish()
        {
            var en = LocalizationManager.Get("EN");
            // Unknown codes, the empty string and "UK" all return the English instance.
            Assert.Same(en, LocalizationManager.Get("XX"));
            Assert.Same(en, LocalizationManager.Get(""));
            Assert.Same(en, LocalizationManager.Get("UK"));
            var hu = LocalizationManager.Get("hu");
            Assert.Equal("Keresztrejtvény", hu.AppTitle);
            // HU has its own title but takes the English solved message.
            Assert.Equal(en.SolvedMessage, hu.SolvedMessage);
        }
    }
}
