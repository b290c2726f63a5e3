/*
 * Drives the main window the way a user would and checks what each action shows: choosing
 * language, level and puzzle, typing and moving between cells, checking, zooming, signing in and
 * out, and the profile, leaderboard, messages, support, GDPR and widget dialogs. Each test builds
 * a fresh App inside a using block, so Dispose closes the form and rethrows the first error raised
 * inside a dialog handler. Dialogs are reached only through Ui.Modal, which hands each dialog to
 * the next handler in order and returns their message texts or titles for the asserts. A dialog
 * that appears with no handler left, or a handler left without a dialog, fails the test.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace KrizovkyDesktop.Tests
{
    /// <summary>One test for each job of the program, through the main window as a user drives it.</summary>
    public class JobTests
    {
        // The Czech easy puzzle's rows; '#' is a black cell.
        internal static readonly string[] Czech = { "PRAHA#", "O#A#E#", "ROBOT#", "U#U#O#", "MORE##" };

        /// <summary>
        /// Checks the defaults a new window opens with, before any input.
        /// </summary>
        [Fact]
        public void Start_OpensOnTheCzechEasyPuzzleWithAllOfItVisible()
        {
            using (var app = new App())
            {
                Assert.Equal("Křížovky — (kr.lanmeren.cz)", app.Form.Text);
                Assert.Equal("Snadná", app.Level.Text);
                Assert.Equal("Snadná #1", app.Puzzle.Text);
                // Assert.Equal compares the sequences item by item, so both the order and the
                // answer length in parentheses must match.
                Assert.Equal(new[] { "1. Hlavní město (5)", "2. Čapkův stroj (5)", "3. Slaná voda (4)" }, app.Across.Items.Cast<string>());
                // The App helper treats the first ListBox in the clue panel as the down list and
                // the last as the across list.
                Assert.Equal(new[] { "1. Strom (3)" }, app.Down.Items.Cast<string>());
                // The expected count comes from the Czech rows: 5 + 3 + 5 + 3 + 4 = 20 letter
                // cells, one TextBox each.
                Assert.Equal(Czech.Sum(row => row.Count(ch => ch != '#')), app.Cells.Count());
                // Find matches by substring, so the label is found without spelling out the
                // accented end of its text.
                Assert.Equal("VODOROVNĚ:", Ui.Find<Label>(app.Clues, "VODOROVN").Text);
                // Nothing lies under the top panel.
                foreach (Control c in new Control[] { app.Across, Ui.Find<Label>(app.Clues, "VODOROVN"), app.Cell(0, 0) })
                {
                    // Maps each control's top-left corner into form coordinates and requires it to
                    // sit at or below the top panel's bottom edge. Passing c.Text as the message
                    // names the overlapped control when this fails.
                    Assert.True(app.Form.PointToClient(c.PointToScreen(Point.Empty)).Y >= app.TopPanel.Bottom, c.Text);
                }
            }
        }

        [Fact]
        public void Language_RelabelsAndLoadsThatLanguagesPuzzle()
        {
            using (var app = new App())
            {
                // The asserts that follow rely on the new language being applied as soon as
                // SelectedItem is set.
                app.Lang.SelectedItem = "EN";
                Assert.Equal("Crosswords — (kr.lanmeren.cz)", app.Form.Text);
                Assert.Equal(new[] { "Children", "Easy", "Medium", "Hard" }, app.Level.Items.Cast<string>());
                Assert.Equal("Easy #1", app.Puzzle.Text);
                Assert.Equal("1. Capital of France (5)", app.Across.Items[0]);
                Assert.Equal("Sign In", app.Button("Sign").Text);
                Assert.Equal("Check Errors", app.Button("Check").Text);

                // A code without its own puzzles: native title, English strings, Czech puzzle.
                app.Lang.SelectedItem = "HU";
                Assert.Equal("Keresztrejtvény — (kr.lanmeren.cz)", app.Form.Text);
                // The level name stays English for a code without its own strings.
                Assert.Equal("Easy", app.Level.Text);
                Assert.Equal("1. Hlavní město (5)", app.Across.Items[0]);
            }
        }

        [Fact]
        public void Level_ChildrenHasPicturesAndGuestIsRefusedHard()
        {
            using (var app = new App())
            {
                // Index 0 is the children's level.
                app.Level.SelectedIndex = 0;
                Assert.Equal("Dětská #1", app.Puzzle.Text);
                Assert.Equal(12, app.Cells.Count());
                // Tag holds Point(row, column), so X == 0 picks row 0. Its letter cells sit at
                // columns 1 to 3, which leaves column 0 for the picture.
                Assert.Equal(new[] { 1, 2, 3 }, app.Cells.Where(t => ((Point)t.Tag).X == 0).Select(t => ((Point)t.Tag).Y));
                // The pictures are the Label controls placed directly in the grid panel.
                var pictures = app.Grid.Controls.OfType<Label>().ToList();
                Assert.Equal(new[] { "🐶", "🐱", "🌲", "🏠" }, pictures.Select(l => l.Text));
                // Each picture ends 3 pixels left of the column-1 cell. For example, with that
                // cell at Left 50 and a label 30 wide, the label's Left is 17.
                Assert.All(pictures, l => Assert.Equal(app.Cell(0, 1).Left - l.Width - 3, l.Left));

                // A guest choosing the hard level meets two dialogs, the trial notice and then the
                // sign-in dialog. Both are closed by Ui.Ok, so seen holds the notice text and then
                // the sign-in dialog's title.
                var seen = Ui.Modal(() => app.Level.SelectedIndex = 3, Ui.Ok, Ui.Ok);
                Assert.Equal(LocalizationManager.Get("CS").TrialNotice, seen[0]);
                Assert.StartsWith("Přihlášení", seen[1]);
                // Closing the sign-in dialog without signing in puts the level and puzzle back to
                // the first easy puzzle.
                Assert.Equal("Snadná", app.Level.Text);
                Assert.Equal("Snadná #1", app.Puzzle.Text);
            }
        }

        [Fact]
        public void Puzzle_GuestIsRefusedTheSecond()
        {
            using (var app = new App())
            {
                Assert.Equal(new[] { "Snadná #1", "Snadná #2", "Snadná #3" }, app.Puzzle.Items.Cast<string>());
                // Choosing the second puzzle as a guest meets the same two dialogs, and the
                // selection returns to index 0.
                var seen = Ui.Modal(() => app.Puzzle.SelectedIndex = 1, Ui.Ok, Ui.Ok);
                Assert.Equal(LocalizationManager.Get("CS").TrialNotice, seen[0]);
                Assert.StartsWith("Přihlášení", seen[1]);
                Assert.Equal(0, app.Puzzle.SelectedIndex);
            }
        }

        [Fact]
        public void Fill_StoresUppercaseAndMovesFocus()
        {
            using (var app = new App())
            {
                // Type focuses the cell before setting the lower-case text. The cell then shows
                // the letter upper-cased, and focus has moved one cell across.
                app.Type(0, 0, "p");
                Assert.Equal("P", app.Cell(0, 0).Text);
                Assert.Same(app.Cell(0, 1), app.Focused);

                // Backspace in the empty cell (0,1) steps back to (0,0). RuleTests shows that a
                // filled cell keeps the focus instead.
                app.Key(0, 1, Keys.Back);
                Assert.Same(app.Cell(0, 0), app.Focused);
                // Down from (0,0) reaches (1,0) because Czech[1][0] is a letter and not '#'.
                app.Key(0, 0, Keys.Down);
                Assert.Same(app.Cell(1, 0), app.Focused);
                // Up from (1,0) goes back to (0,0) without an assert, so the Right step starts
                // from a known cell.
                app.Key(1, 0, Keys.Up);
                app.Key(0, 0, Keys.Right);
                Assert.Same(app.Cell(0, 1), app.Focused);
                app.Key(0, 1, Keys.Left);
                Assert.Same(app.Cell(0, 0), app.Focused);
            }
        }

        [Fact]
        public void Direction_ToggleChangesTextColourAndWhereFocusGoes()
        {
            using (var app = new App())
            {
                // The reference is kept because the text changes after the click. A second lookup
                // by "Vodorovně" would not find the button in the down state.
                var button = app.Button("Vodorovně");
                var across = button.BackColor;
                button.PerformClick();
                Assert.Equal("⬇ Svisle", button.Text);
                Assert.NotEqual(across, button.BackColor);
                // In down mode, a letter typed at (0,0) moves focus to the cell below rather than
                // to the right.
                app.Type(0, 0, "P");
                Assert.Same(app.Cell(1, 0), app.Focused);

                button.PerformClick();
                Assert.Equal("➡ Vodorovně", button.Text);
                Assert.Equal(across, button.BackColor);
                // Back in across mode, typing in row 2 moves one cell to the right.
                app.Type(2, 0, "R");
                Assert.Same(app.Cell(2, 1), app.Focused);
            }
        }

        [Fact]
        public void CheckErrors_ColoursRightGreenWrongRedAndTogglesBack()
        {
            using (var app = new App())
            {
                // Cell (0,2) stays empty, so its colour is the plain baseline for comparison.
                var plain = app.Cell(0, 2).BackColor;
                app.Type(0, 0, "P");
                app.Type(0, 1, "X");
                var check = app.Button("Zkontrolovat chyby");
                check.PerformClick();
                Assert.Equal("Skrýt chyby", check.Text);
                // P matches Czech[0][0] and gets the green colour. X in place of Czech[0][1] gets
                // the red colour. The empty cell keeps the plain colour.
                Assert.Equal(Color.FromArgb(20, 83, 45), app.Cell(0, 0).BackColor);
                Assert.Equal(Color.FromArgb(127, 29, 29), app.Cell(0, 1).BackColor);
                Assert.Equal(plain, app.Cell(0, 2).BackColor);

                // A second click turns the colouring off, and both typed cells go back to the
                // plain colour.
                check.PerformClick();
                Assert.Equal("Zkontrolovat chyby", check.Text);
                Assert.Equal(plain, app.Cell(0, 0).BackColor);
                Assert.Equal(plain, app.Cell(0, 1).BackColor);
            }
        }

        [Fact]
        public void Unlock_TurnsErrorColouringOnWithItsMessage()
        {
            using (var app = new App())
            {
                app.Type(0, 1, "X");
                // Unlock shows exactly one message box and switches on error colouring without the
                // check button. That is why the wrong X is already red.
                var seen = Ui.Modal(() => app.Button("Odemknout").PerformClick(), Ui.Ok);
                Assert.Equal(new[] { "Křížovka byla odemknuta k úpravám!" }, seen);
                Assert.Equal(Color.FromArgb(127, 29, 29), app.Cell(0, 1).BackColor);
            }
        }

        [Fact]
        public void Zoom_ResizesTheGridAndKeepsLetters()
        {
            using (var app = new App())
            {
                app.Type(0, 0, "P");
                app.Button("+").PerformClick();
                // The base cell width is 44, and one "+" gives (int)(44 × 1.15) = (int)50.6 = 50.
                Assert.Equal((int)(44 * 1.15f), app.Cell(0, 0).Width);
                // Zooming rebuilds the cell sizes but keeps each cell's letter.
                Assert.Equal("P", app.Cell(0, 0).Text);
                app.Button("-").PerformClick();
                app.Button("-").PerformClick();
                // After one "+" and two "-", the width is (int)(44 × 0.85) = (int)37.4 = 37.
                Assert.Equal((int)(44 * 0.85f), app.Cell(0, 0).Width);
                Assert.Equal("P", app.Cell(0, 0).Text);
            }
        }

        [Fact]
        public void Solve_MessageOnlyWhenEveryLetterIsRight()
        {
            using (var app = new App())
            {
                // Takes a snapshot of the cells so the loop and the last cell use the same order.
                var letters = app.Cells.ToList();
                // Typed in lower case, as a user types.
                Ui.Modal(() => {
                    foreach (var tb in letters.Take(letters.Count - 1))
                    {
                        var at = (Point)tb.Tag;
                        // Because Tag is Point(row, column), Czech[row][column] gives the expected
                        // letter for that cell.
                        app.Type(at.X, at.Y, char.ToLower(Czech[at.X][at.Y]).ToString());
                    }
                });
                var last = (Point)letters.Last().Tag;
                // Only the last correct letter brings up the single solved message.
                var seen = Ui.Modal(() => app.Type(last.X, last.Y, char.ToLower(Czech[last.X][last.Y]).ToString()), Ui.Ok);
                Assert.Equal(new[] { "Výborně! Křížovka je správně vyřešena!" }, seen);
            }
        }

        [Fact]
        public void ResumeUnfinished_ReturnsToEasyFirstPuzzle()
        {
            using (var app = new App())
            {
                // Starting from the children's level shows that the button also switches the level
                // back.
                app.Level.SelectedIndex = 0;
                app.Button("Nedokončená").PerformClick();
                Assert.Equal("Snadná", app.Level.Text);
                Assert.Equal("Snadná #1", app.Puzzle.Text);
                // The 20 cells are the Czech easy grid's count, 5 + 3 + 5 + 3 + 4.
                Assert.Equal(20, app.Cells.Count());
            }
        }

        [Fact]
        public void SignInAndOut_UnlocksEverythingThenRestoresTheGuest()
        {
            using (var app = new App())
            {
                // SignIn opens the sign-in dialog through the top-panel button and fills in the
                // user name.
                app.SignIn("Jana");
                Assert.Equal("👤 Jana", app.Button("👤").Text);
                // "hlásit" is part of both the sign-in and the sign-out labels, so one lookup
                // follows the button through both states.
                Assert.Equal("Odhlásit", app.Button("hlásit").Text);
                // Once signed in, the medium level and its third puzzle open without any notice.
                app.Level.SelectedIndex = 2;
                app.Puzzle.SelectedIndex = 2;
                Assert.Equal("Střední #3", app.Puzzle.Text);

                // Signing out on the medium level puts the guest limits back on it.
                Ui.Modal(() => app.Button("Odhlásit").PerformClick(), Ui.Ok, Ui.Ok);
                // Signing out shows two dialogs, each closed by Ui.Ok. Afterwards the button
                // labels return to the guest state and the puzzle resets to the first easy one.
                Assert.Equal("👤 Profil", app.Button("👤").Text);
                Assert.Equal("Přihlásit", app.Button("hlásit").Text);
                Assert.Equal("Snadná #1", app.Puzzle.Text);
            }
        }

        [Fact]
        public void Profile_ShowsTheUserSavesAPasswordAndDeletesTheAccount()
        {
            using (var app = new App())
            {
                // As a guest, the profile button opens the sign-in dialog, which Ui.Ok closes
                // unused.
                var seen = Ui.Modal(() => app.Button("👤").PerformClick(), Ui.Ok);
                Assert.StartsWith("Přihlášení", seen[0]);

                // The two combo choices made before signing in are what the profile label later
                // reports as network and age category.
                Ui.Modal(() => app.Button("Přihlásit").PerformClick(), login => {
                    Ui.Find<ComboBox>(login, "Sudoku").SelectedIndex = 1;
                    Ui.All(login).OfType<ComboBox>().Last().SelectedIndex = 2;
                    Ui.SignIn(login, "Jana");
                }, Ui.Ok);
                // The handlers meet five dialogs in order: the profile window, the saved message,
                // the redirect message, a confirmation answered Yes, and the deletion message.
                // Their texts land in seen[0] to seen[4].
                seen = Ui.Modal(() => app.Button("👤").PerformClick(), profile => {
                    Assert.Equal("Hráč: Jana\nSíť: SeniorNet (sn.lanmeren.cz)\nVěková kategorie: Senior (65+ let)", Ui.Find<Label>(profile, "Hráč:").Text);
                    var boxes = Ui.All(profile).OfType<TextBox>().ToList();
                    boxes[0].Text = "abcd";
                    boxes[1].Text = "abcd";
                    Ui.Find<Button>(profile, "Uložit").PerformClick();
                    // A successful save clears the password box. RuleTests shows that a refused
                    // save leaves it filled.
                    Assert.Equal("", boxes[0].Text);
                    Ui.Find<Button>(profile, "Přejít").PerformClick();
                    Ui.Find<Button>(profile, "Smazat účet").PerformClick();
                }, Ui.Ok, Ui.Ok, Ui.Yes, Ui.Ok);
                Assert.Equal("Heslo bylo úspěšně uloženo!", seen[1]);
                Assert.Equal("Budete přesměrováni do vašeho přihlašovacího portálu.", seen[2]);
                Assert.Equal("Účet byl úspěšně smazán.", seen[4]);
                // After the account is deleted, the window is back in the guest state.
                Assert.Equal("👤 Profil", app.Button("👤").Text);
                Assert.Equal("Přihlásit", app.Button("hlásit").Text);
            }
        }

        [Fact]
        public void Leaderboard_ListsFiveEntriesWithMedals()
        {
            using (var app = new App())
            {
                string[] rows = null;
                Ui.Modal(() => app.Button("Nástěnka").PerformClick(), dlg => {
                    // Each row joins the first column (rank, with a medal for the top three) and
                    // the second column (name). The handler closes the dialog itself because it is
                    // not a message box.
                    rows = Ui.Find<ListView>(dlg).Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text).ToArray();
                    dlg.Close();
                });
                Assert.Equal(new[] { "🥇 1. Tomáš R.", "🥈 2. Eva Horáková", "🥉 3. Alena Benešová", "4. Jiří Kučera", "5. Zuzana Veselá" }, rows);
            }
        }

        [Fact]
        public void Messages_SendToTheChosenRecipientAndAddAContact()
        {
            using (var app = new App())
            {
                Ui.Modal(() => app.Button("Zprávy").PerformClick(), dlg => {
                    var tabs = Ui.Find<TabControl>(dlg);
                    var recipient = Ui.Find<ComboBox>(dlg);
                    // The chat list is the only ListBox on the first tab.
                    var chat = Ui.All(tabs.TabPages[0]).OfType<ListBox>().Single();
                    recipient.SelectedIndex = 1;
                    Ui.All(tabs.TabPages[0]).OfType<TextBox>().Single().Text = "Ahoj";
                    Ui.Find<Button>(dlg, "Odeslat").PerformClick();
                    // The sent line is at index 1 because the chat already holds one item.
                    // EndsWith skips the bracketed prefix that comes before "]".
                    Assert.EndsWith("] Já (Host) -> Eva Horáková (eva@bs.lanmeren.cz): Ahoj", (string)chat.Items[1]);

                    tabs.SelectedIndex = 1;
                    var boxes = Ui.All(tabs.TabPages[1]).OfType<TextBox>().ToList();
                    boxes[0].Text = "Petr";
                    boxes[1].Text = "petr@example.cz";
                    Ui.Find<Button>(dlg, "Přidat").PerformClick();
                    var friends = Ui.All(tabs.TabPages[1]).OfType<ListBox>().First();
                    // The new contact is added after the four existing ones. Because the third box
                    // was left untouched, the entry ends with the text that box held.
                    Assert.Equal("🟢 Online | Petr (petr@example.cz) | Zalvolia", friends.Items[4]);
                    // Adding a contact also adds it to the recipient combo.
                    Assert.Contains("Petr (petr@example.cz)", recipient.Items.Cast<string>());

                    friends.SelectedIndex = 4;
                    // Chatting with the selected contact switches to the chat tab and makes that
                    // contact the recipient.
                    Ui.Find<Button>(dlg, "Chatovat").PerformClick();
                    Assert.Equal(0, tabs.SelectedIndex);
                    Assert.Equal("Petr (petr@example.cz)", recipient.Text);
                    Ui.All(tabs.TabPages[0]).OfType<TextBox>().Single().Text = "Čau";
                    Ui.Find<Button>(dlg, "Odeslat").PerformClick();
                    Assert.EndsWith("] Já (Host) -> Petr (petr@example.cz): Čau", (string)chat.Items[2]);
                    dlg.Close();
                });
            }
        }

        [Fact]
        public void Support_NewTicketIsListedFirstWithItsReplyMethod()
        {
            using (var app = new App())
            {
                Ui.Modal(() => app.Button("Podpora").PerformClick(), dlg => {
                    var tabs = Ui.Find<TabControl>(dlg);
                    tabs.SelectedIndex = 1;
                    var boxes = Ui.All(tabs.TabPages[1]).OfType<TextBox>().ToList();
                    // The subject stands inside the older closed ticket's "Dotaz na obrázkové ikony".
                    boxes[0].Text = "Dotaz";
                    boxes[1].Text = "Jak na to?";
                    // Reply method index 2 is the one the details later show as e-mail.
                    Ui.All(tabs.TabPages[1]).OfType<ComboBox>().Single().SelectedIndex = 2;
                    Ui.Find<Button>(dlg, "Odeslat").PerformClick();

                    // Sending switches back to the list tab and puts the new entry first.
                    Assert.Equal(0, tabs.SelectedIndex);
                    var list = Ui.All(tabs.TabPages[0]).OfType<ListBox>().Single();
                    var details = Ui.All(tabs.TabPages[0]).OfType<TextBox>().Single();
                    Assert.Equal("[Aktivní] Dotaz", list.Items[0]);
                    list.SelectedIndex = 0;
                    Assert.Contains("Způsob odpovědi: Na e-mail", details.Text);
                    // Filter index 1 lists closed entries. Because the new subject is part of the
                    // older one's, this check tells the two apart.
                    Ui.All(tabs.TabPages[0]).OfType<ComboBox>().Single().SelectedIndex = 1;
                    list.SelectedIndex = 0;
                    Assert.Contains("Předmět: Dotaz na obrázkové ikony", details.Text);
                    dlg.Close();
                }, Ui.Ok);
                // Reads the form's private list by reflection. The new entry's id at index 0 shows
                // it was inserted first in the stored list too, not just shown first.
                var tickets = (System.Collections.Generic.List<DesktopSupportTicket>)typeof(MainForm)
                    .GetField("supportTickets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(app.Form);
                Assert.Equal("tk_3", tickets[0].Id);
            }
        }

        [Fact]
        public void Gdpr_ContactOpensSupportOnANewGdprTicket()
        {
            using (var app = new App())
            {
                string subject = null;
                // The first handler's contact button opens the support dialog from inside the GDPR
                // dialog, and the second handler receives it. seen[1] is therefore the support
                // dialog's title.
                var seen = Ui.Modal(() => app.Button("GDPR").PerformClick(), gdpr => {
                    Assert.StartsWith("Zpracováváme pouze nezbytné technické údaje", Ui.Find<TextBox>(gdpr).Text);
                    Ui.Find<Button>(gdpr, "Kontakt pro GDPR").PerformClick();
                }, support => {
                    var tabs = Ui.Find<TabControl>(support);
                    Assert.Equal("Nový ticket", tabs.SelectedTab.Text);
                    // The first text box on the selected tab is the subject, already filled in.
                    subject = Ui.All(tabs.SelectedTab).OfType<TextBox>().First().Text;
                    support.Close();
                });
                Assert.Equal("Podpora & Tikety (kr.lanmeren.cz)", seen[1]);
                Assert.Equal("GDPR Dotaz", subject);
            }
        }

        [Fact]
        public void Widget_BuildsTheSnippetAndCopiesIt()
        {
            using (var app = new App())
            {
                string snippet = null;
                Ui.Modal(() => app.Button("Widget").PerformClick(), dlg => {
                    var combos = Ui.All(dlg).OfType<ComboBox>().ToList();
                    combos[0].SelectedItem = "DE";
                    // The snippet's language follows the combo in lower case, but the difficulty
                    // stays the Czech level name.
                    combos[1].SelectedIndex = 3;
                    snippet = Ui.Find<TextBox>(dlg).Text;
                    // Copying shows one message, which Ui.Ok closes, and puts the snippet on the
                    // clipboard.
                    Ui.Find<Button>(dlg, "Zkopírovat").PerformClick();
                    dlg.Close();
                }, Ui.Ok);
                Assert.Contains("src=\"https://kr.lanmeren.cz/embed?lang=de&diff=těžká\"", snippet);
                Assert.Equal(snippet, Clipboard.GetText());
            }
        }

        [Fact]
        public void LocalizationGet_LooksUpCodesAnyCase()
        {
            // Lookup ignores case, and several codes map to one language. Assert.Same shows that
            // Get returns the same object for each such code rather than a new one.
            Assert.Equal("Kreuzworträtsel", LocalizationManager.Get("de").AppTitle);
            Assert.Equal("Кросворди", LocalizationManager.Get("UA").AppTitle);
            Assert.Same(LocalizationManager.Get("CS"), LocalizationManager.Get("cz"));
            Assert.Same(LocalizationManager.Get("CS"), LocalizationManager.Get("EU"));
        }
    }
}
