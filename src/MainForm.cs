/*
 * Runs the main window of a desktop crossword game: a toolbar, a scrollable letter grid, two clue
 * lists, and modal dialogs for sign-in, leaderboard, profile, privacy notice, widget snippet,
 * support tickets and messages. Any change of language, difficulty or puzzle goes through
 * LoadPuzzle, which refills the puzzle list. That list's change handler calls
 * SelectPuzzleFromCombo to build a fixed puzzle and draw it with RenderGrid. Typed letters are
 * stored on the puzzle's cells, so zoom redraws keep them, while a new selection discards them.
 * Guests may open only puzzle #1 of the two lowest difficulties. Tickets, friends, chat and
 * leaderboard rows are in-memory lists shared by all dialogs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Text;
using System.Collections.Generic;

namespace KrizovkyDesktop
{
    /// <summary>
    /// Holds all UI state in fields: the controls created once in BuildUI, the current puzzle and
    /// its text boxes, the login state, and the seeded lists that the dialogs read and edit.
    /// Several handlers re-enter each other through combo SelectedIndexChanged events, so the order
    /// of index assignments in the methods below matters.
    /// </summary>
    public class MainForm : Form
    {
        private Panel topPanel;
        private Panel gridContainer;
        private Panel cluesPanel;
        private ComboBox langCombo;
        private ComboBox diffCombo;
        private ComboBox puzzleCombo;
        private Button btnDirection;
        private Button btnCheckErrors;
        private Button btnUnlock;
        private Button btnZoomIn;
        private Button btnZoomOut;
        private Button btnMessages;
        private Button btnSupport;
        private Button btnLeaderboard;
        private Button btnProfile;
        private Button btnGdpr;
        private Button btnResumeLast;
        private Button btnLogin;
        private Button btnEmbed;
        private Label lblTitle;
        private Label lblStatus;
        private Label lblLang;
        private Label lblDiff;
        private Label lblAcross;
        private Label lblDown;
        private ListBox listAcross;
        private ListBox listDown;
        /// <summary>
        /// Text boxes indexed [row, col] like currentPuzzle.Grid. Black and picture cells leave
        /// null here, which is how MoveFocus and RefreshGridColors skip them. RenderGrid replaces
        /// the whole array on every call.
        /// </summary>
        private TextBox[,] cellBoxes;

        /// <summary>
        /// The puzzle on screen. Only SelectPuzzleFromCombo sets it, and it stays null until the
        /// first selection, which RenderGrid checks for.
        /// </summary>
        private PuzzleData currentPuzzle;

        // --- SUPPORT, MESSAGES & LEADERBOARD STATE ---
        private List<DesktopSupportTicket> supportTickets = new List<DesktopSupportTicket>
        {
            new DesktopSupportTicket
            {
                // Ids are tk_ plus a number; the support dialog numbers new tickets from the list
                // size.
                Id = "tk_1",
                Subject = "Kontrola délky slova u #3",
                Message = "V křížovce Střední #3 prosím o prověření nápovědy.",
                ReplyMethod = "Do zprávy na stránce",
                IsClosed = false,
                IsArchived = false,
                AdminReply = "Opraveno a zkontrolováno."
            },
            new DesktopSupportTicket
            {
                Id = "tk_2",
                Subject = "Dotaz na obrázkové ikony",
                Message = "V dětské křížovce začíná každý sloupec obrázkem?",
                ReplyMethod = "Na e-mail",
                IsClosed = true,
                IsArchived = false,
                AdminReply = "Ano, každé slovo začíná obrázkem."
            }
        };
        /// <summary>
        /// Contacts shown in the messages dialog. Their order is also the order of the first rows
        /// of the chat recipient combo, and the chat-with-friend button relies on that.
        /// </summary>
        private List<DesktopContactFriend> friendsList = new List<DesktopContactFriend>
        {
            new DesktopContactFriend { Email = "tomas@zalvolia.cz", Name = "Tomáš R.", Network = "Zalvolia", IsOnline = true },
            new DesktopContactFriend { Email = "eva@bs.lanmeren.cz", Name = "Eva Horáková", Network = "BS", IsOnline = true },
            new DesktopContactFriend { Email = "alena@sn.lanmeren.cz", Name = "Alena Benešová", Network = "SeniorNet", IsOnline = false },
            new DesktopContactFriend { Email = "karel@lanmeren.cz", Name = "Karel (Správce)", Network = "LANMEREN", IsOnline = true }
        };
        /// <summary>
        /// Chat history in send order. The chat list box shows one row per message in the same
        /// order, so a selected row index deletes the matching message. The seed message is stamped
        /// two hours before the form was created.
        /// </summary>
        private List<DesktopChatMessage> chatMessages = new List<DesktopChatMessage>
        {
            new DesktopChatMessage
            {
                Sender = "Podpora Křížovky (Admin)",
                Recipient = "Všichni",
                Text = "Vítejte v podpoře a zprávách portálu Křížovky!",
                Time = DateTime.Now.AddHours(-2)
            }
        };
        /// <summary>
        /// Shown top to bottom as stored, with no sorting. Rank is read only for display, and ranks
        /// 1 to 3 get a medal prefix in the leaderboard dialog.
        /// </summary>
        private List<DesktopLeaderboardEntry> leaderboardEntries = new List<DesktopLeaderboardEntry>
        {
            new DesktopLeaderboardEntry { Rank = 1, Name = "Tomáš R.", Network = "Zalvolia", SolvedCount = 42, Score = 1250 },
            new DesktopLeaderboardEntry { Rank = 2, Name = "Eva Horáková", Network = "BS", SolvedCount = 38, Score = 1100 },
            new DesktopLeaderboardEntry { Rank = 3, Name = "Alena Benešová", Network = "SeniorNet", SolvedCount = 31, Score = 950 },
            new DesktopLeaderboardEntry { Rank = 4, Name = "Jiří Kučera", Network = "Sudoku", SolvedCount = 27, Score = 810 },
            new DesktopLeaderboardEntry { Rank = 5, Name = "Zuzana Veselá", Network = "Dětská síť", SolvedCount = 22, Score = 670 }
        };

        // Authentication State
        private bool isLoggedIn = false;
        /// <summary>
        /// Shown on the profile button and used as the chat sender once signed in. Logout and
        /// account deletion reset it to this guest value.
        /// </summary>
        private string currentUsername = "Host";
        /// <summary>
        /// Replaced on sign-in by the full text of the chosen network entry; only the profile
        /// dialog shows it.
        /// </summary>
        private string currentDomain = "kr.lanmeren.cz";
        /// <summary>
        /// Replaced on sign-in by the chosen age category text; only the profile dialog reads it.
        /// </summary>
        private string currentAgeGroup = "Dospělý";

        /// <summary>
        /// Decides where focus goes after a letter is typed, and where Backspace on an empty cell
        /// goes. Arrow keys ignore it.
        /// </summary>
        private Direction currentDirection = Direction.Across;
        /// <summary>
        /// Scales the grid's cell size and fonts. The zoom buttons keep it between 0.7 and 1.6, in
        /// steps of 0.15.
        /// </summary>
        private float zoomFactor = 1.0f;
        /// <summary>
        /// When true, RefreshGridColors paints filled cells green or red. The check button toggles
        /// it and the unlock button forces it on.
        /// </summary>
        private bool showErrors = false;

        // State
        private string currentLang = "CS";
        /// <summary>
        /// Language codes in the order the language combos list them; the main combo and the widget
        /// dialog both fill from here. Codes without their own word set in GenerateDesktopPuzzle
        /// get its default set.
        /// </summary>
        private readonly string[] Languages = {
            "CS", "EN", "UA", "DE", "FR", "ES", "IT", "PL", "SK", "NL",
            "HU", "RO", "BG", "HR", "DA", "FI", "EL", "PT", "SV", "ET",
            "LV", "LT", "SL", "MT", "GA"
        };

        /// <summary>
        /// Window size, colors and font are set before BuildUI, so child controls that set none of
        /// their own take the dark theme and base font.
        /// </summary>
        public MainForm()
        {
            this.Size = new Size(1220, 840);
            this.MinimumSize = new Size(1000, 680);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.FromArgb(15, 23, 42);
            this.ForeColor = Color.White;
            this.Font = new Font("Segoe UI", 9.5f, FontStyle.Regular);

            // The order matters: BuildUI creates every control ApplyLanguage writes to, and
            // ApplyLanguage fills the difficulty combo that LoadPuzzle reads. ApplyLanguage
            // already reloads once through the difficulty handler; the LoadPuzzle call after it
            // selects puzzle #1 again.
            BuildUI();
            ApplyLanguage();
            LoadPuzzle();
        }

        /// <summary>
        /// Creates all controls once and wires their handlers. Nothing here loads a puzzle or sets
        /// localized text; ApplyLanguage does that next. Positions are absolute pixels advanced by
        /// xPos and ribbonX, so widening a control means shifting the running offset after it.
        /// </summary>
        private void BuildUI()
        {
            // Top Panel
            topPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 88,
                BackColor = Color.FromArgb(30, 41, 59),
                Padding = new Padding(12)
            };

            lblTitle = new Label
            {
                Font = new Font("Segoe UI", 12f, FontStyle.Bold),
                ForeColor = Color.FromArgb(56, 189, 248),
                Location = new Point(12, 8),
                AutoSize = true
            };
            topPanel.Controls.Add(lblTitle);

            lblStatus = new Label
            {
                Font = new Font("Segoe UI", 8.5f, FontStyle.Regular),
                ForeColor = Color.FromArgb(148, 163, 184),
                Location = new Point(14, 34),
                AutoSize = true
            };
            topPanel.Controls.Add(lblStatus);

            // Running x offset for the first toolbar row. Each block adds its control width plus a
            // small gap, e.g. 300 + 126 puts the difficulty label at 426.
            int xPos = 300;
            lblLang = new Label { Location = new Point(xPos, 12), AutoSize = true, ForeColor = Color.LightGray };
            topPanel.Controls.Add(lblLang);
            
            langCombo = new ComboBox { Location = new Point(xPos + 48, 8), Width = 70, DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (var lang in Languages) langCombo.Items.Add(lang);
            // Selected before the handler below is attached, so building the form does not yet
            // trigger a language switch.
            langCombo.SelectedItem = currentLang;
            // A language switch relabels everything, which also reloads through the difficulty
            // handler, and then resets the puzzle list to #1. Letters entered in the current
            // puzzle are lost, because a new puzzle is generated.
            langCombo.SelectedIndexChanged += (s, e) => {
                currentLang = langCombo.SelectedItem.ToString();
                ApplyLanguage();
                LoadPuzzle();
            };
            topPanel.Controls.Add(langCombo);
            xPos += 126;

            lblDiff = new Label { Location = new Point(xPos, 12), AutoSize = true, ForeColor = Color.LightGray };
            topPanel.Controls.Add(lblDiff);
            diffCombo = new ComboBox { Location = new Point(xPos + 68, 8), Width = 100, DropDownStyle = ComboBoxStyle.DropDownList };
            // Guests may pick the first two difficulties, index 0 (children) and index 1 (easy). A
            // higher index shows the trial notice and opens the sign-in dialog.
            diffCombo.SelectedIndexChanged += (s, e) => {
                if (!isLoggedIn && diffCombo.SelectedIndex > 1)
                {
                    var strings = LocalizationManager.Get(currentLang);
                    MessageBox.Show(strings.TrialNotice, strings.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    ShowLoginDialog();
                    // A successful sign-in has already reloaded the puzzles through ApplyLanguage,
                    // which keeps this difficulty index. The LoadPuzzle below then builds it once
                    // more.
                    if (!isLoggedIn)
                    {
                        // Falling back to easy raises this handler again. As a guest at index 1 it
                        // passes the check and loads easy puzzles, so returning right after avoids
                        // a second load.
                        diffCombo.SelectedIndex = 1;
                        return;
                    }
                }
                LoadPuzzle();
            };
            topPanel.Controls.Add(diffCombo);
            xPos += 176;

            puzzleCombo = new ComboBox { Location = new Point(xPos, 8), Width = 150, DropDownStyle = ComboBoxStyle.DropDownList };
            puzzleCombo.SelectedIndexChanged += (s, e) => {
                // Guests get only puzzle #1 of each difficulty. The chosen index is saved before
                // the dialogs, because signing in clears and refills this list.
                if (!isLoggedIn && puzzleCombo.SelectedIndex > 0)
                {
                    var strings = LocalizationManager.Get(currentLang);
                    int chosen = puzzleCombo.SelectedIndex;
                    MessageBox.Show(strings.TrialNotice, strings.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    ShowLoginDialog();
                    if (!isLoggedIn)
                    {
                        // Resetting to #1 re-enters this handler, which now passes the check and
                        // shows the first puzzle.
                        puzzleCombo.SelectedIndex = 0;
                        return;
                    }
                    // Signing in reloads the puzzle list at #1, so the chosen puzzle is selected
                    // again and that nested call shows it.
                    puzzleCombo.SelectedIndex = chosen;
                    return;
                }
                SelectPuzzleFromCombo();
            };
            topPanel.Controls.Add(puzzleCombo);
            xPos += 158;

            btnDirection = new Button
            {
                Location = new Point(xPos, 6),
                Size = new Size(110, 30),
                BackColor = Color.FromArgb(2, 132, 199),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnDirection.Click += (s, e) => ToggleDirection();
            topPanel.Controls.Add(btnDirection);
            xPos += 116;

            btnCheckErrors = new Button
            {
                Location = new Point(xPos, 6),
                Size = new Size(130, 30),
                BackColor = Color.FromArgb(51, 65, 85),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            // Toggles between showing and hiding the correctness colors. The button caption names
            // the action the next click will perform.
            btnCheckErrors.Click += (s, e) => {
                showErrors = !showErrors;
                var strings = LocalizationManager.Get(currentLang);
                btnCheckErrors.Text = showErrors ? strings.HideErrors : strings.CheckErrors;
                RefreshGridColors();
            };
            topPanel.Controls.Add(btnCheckErrors);
            xPos += 136;

            btnUnlock = new Button
            {
                Location = new Point(xPos, 6),
                Size = new Size(88, 30),
                BackColor = Color.FromArgb(51, 65, 85),
                ForeColor = Color.Orange,
                FlatStyle = FlatStyle.Flat
            };
            // Turns the error colors on whatever their current state, recolors the grid, then
            // shows a notice.
            btnUnlock.Click += (s, e) => {
                showErrors = true;
                // The check button follows the state, so its next click hides the errors it shows.
                btnCheckErrors.Text = LocalizationManager.Get(currentLang).HideErrors;
                RefreshGridColors();
                MessageBox.Show("Křížovka byla odemknuta k úpravám!", "Oprava křížovky", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };
            topPanel.Controls.Add(btnUnlock);

            btnZoomIn = new Button
            {
                Text = "+",
                Location = new Point(xPos + 94, 6),
                Size = new Size(30, 30),
                BackColor = Color.FromArgb(51, 65, 85),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnZoomIn.Click += (s, e) => {
                // From 1.0, four clicks give about 1.15, 1.3, 1.45 and 1.6, where Math.Min holds
                // it. RenderGrid redraws at the new size and keeps entered letters.
                zoomFactor = Math.Min(1.6f, zoomFactor + 0.15f);
                RenderGrid();
            };
            topPanel.Controls.Add(btnZoomIn);

            btnZoomOut = new Button
            {
                Text = "-",
                Location = new Point(xPos + 128, 6),
                Size = new Size(30, 30),
                BackColor = Color.FromArgb(51, 65, 85),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnZoomOut.Click += (s, e) => {
                // Two clicks from 1.0 reach about 0.85 and then 0.7, the floor kept by Math.Max.
                // At 0.7 a cell is 30 pixels wide.
                zoomFactor = Math.Max(0.7f, zoomFactor - 0.15f);
                RenderGrid();
            };
            topPanel.Controls.Add(btnZoomOut);

            // --- ROW 2: NAVIGATION RIBBON ---
            int ribbonX = 14;
            // Second toolbar row at y 52, laid out left to right by ribbonX in the same way as the
            // first row.
            btnResumeLast = new Button { Location = new Point(ribbonX, 52), Size = new Size(135, 28), BackColor = Color.FromArgb(16, 185, 129), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 8.5f, FontStyle.Bold) };
            // Jumps to easy puzzle #1; see ResumeLastUnfinishedPuzzle for how the reload is
            // forced.
            btnResumeLast.Click += (s, e) => ResumeLastUnfinishedPuzzle();
            topPanel.Controls.Add(btnResumeLast);
            ribbonX += 142;

            btnLeaderboard = new Button { Location = new Point(ribbonX, 52), Size = new Size(140, 28), BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 8.5f) };
            btnLeaderboard.Click += (s, e) => ShowLeaderboardDialog();
            topPanel.Controls.Add(btnLeaderboard);
            ribbonX += 146;

            btnMessages = new Button { Location = new Point(ribbonX, 52), Size = new Size(145, 28), BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 8.5f) };
            btnMessages.Click += (s, e) => ShowMessagesDialog();
            topPanel.Controls.Add(btnMessages);
            ribbonX += 151;

            btnSupport = new Button { Location = new Point(ribbonX, 52), Size = new Size(145, 28), BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 8.5f) };
            btnSupport.Click += (s, e) => ShowSupportDialog();
            topPanel.Controls.Add(btnSupport);
            ribbonX += 151;

            btnGdpr = new Button { Location = new Point(ribbonX, 52), Size = new Size(130, 28), BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 8.5f) };
            btnGdpr.Click += (s, e) => ShowGdprDialog();
            topPanel.Controls.Add(btnGdpr);
            ribbonX += 136;

            btnEmbed = new Button { Location = new Point(ribbonX, 52), Size = new Size(110, 28), BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 8.5f) };
            btnEmbed.Click += (s, e) => ShowEmbedDialog();
            topPanel.Controls.Add(btnEmbed);
            ribbonX += 116;

            btnProfile = new Button { Location = new Point(ribbonX, 52), Size = new Size(120, 28), BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 8.5f) };
            // For guests, the profile button opens sign-in instead, since the profile dialog shows
            // signed-in data.
            btnProfile.Click += (s, e) => {
                if (isLoggedIn) ShowProfileDialog();
                else ShowLoginDialog();
            };
            topPanel.Controls.Add(btnProfile);
            ribbonX += 126;

            btnLogin = new Button { Location = new Point(ribbonX, 52), Size = new Size(100, 28), BackColor = Color.FromArgb(2, 132, 199), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 8.5f, FontStyle.Bold) };
            btnLogin.Click += (s, e) => {
                // Logging out resets to the guest state and relabels. ApplyLanguage keeps the
                // current difficulty index, so the difficulty handler then runs as it does for a
                // guest choice. Above easy, it shows the trial notice and sign-in, and falls back
                // to easy if that is declined.
                if (isLoggedIn)
                {
                    isLoggedIn = false;
                    currentUsername = "Host";
                    ApplyLanguage();
                    LoadPuzzle();
                }
                else
                {
                    ShowLoginDialog();
                }
            };
            topPanel.Controls.Add(btnLogin);

            // The left pane holds the grid and the right pane holds the clues. SplitterDistance
            // sets the initial grid pane width to 700 pixels.
            SplitContainer splitContainer = new SplitContainer
            {
                Dock = DockStyle.Fill,
                Orientation = Orientation.Vertical,
                SplitterDistance = 700,
                BackColor = Color.FromArgb(15, 23, 42)
            };

            // Grid area
            gridContainer = new Panel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                BackColor = Color.FromArgb(2, 6, 23),
                Padding = new Padding(20)
            };
            // AutoScroll on the grid panel lets a zoomed grid that is larger than the pane scroll
            // instead of being clipped.
            splitContainer.Panel1.Controls.Add(gridContainer);

            // Clues Panel
            cluesPanel = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(15, 23, 42),
                Padding = new Padding(12)
            };

            lblAcross = new Label
            {
                Font = new Font("Segoe UI", 10f, FontStyle.Bold),
                ForeColor = Color.FromArgb(56, 189, 248),
                Dock = DockStyle.Top,
                Height = 24
            };
            listAcross = new ListBox
            {
                Dock = DockStyle.Top,
                Height = 230,
                BackColor = Color.FromArgb(30, 41, 59),
                ForeColor = Color.White,
                BorderStyle = BorderStyle.None,
                Font = new Font("Segoe UI", 9.5f)
            };

            lblDown = new Label
            {
                Font = new Font("Segoe UI", 10f, FontStyle.Bold),
                ForeColor = Color.FromArgb(129, 140, 248),
                Dock = DockStyle.Top,
                Height = 24
            };
            listDown = new ListBox
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(30, 41, 59),
                ForeColor = Color.White,
                BorderStyle = BorderStyle.None,
                Font = new Font("Segoe UI", 9.5f)
            };
            // Docked controls are laid out from the last one added to the first. Adding in reverse
            // therefore stacks the across heading, across list and down heading from the top, and
            // the down list fills what is left.
            cluesPanel.Controls.Add(listDown);
            cluesPanel.Controls.Add(lblDown);
            cluesPanel.Controls.Add(listAcross);
            cluesPanel.Controls.Add(lblAcross);

            splitContainer.Panel2.Controls.Add(cluesPanel);
            this.Controls.Add(splitContainer);
            // Added after the fill container, so the top panel is laid out first and the split
            // container gets only the space below it.
            this.Controls.Add(topPanel);
        }

        /// <summary>
        /// Writes localized text to every control from the strings for currentLang, including
        /// captions that depend on login, direction and error state. Rebuilding the difficulty
        /// combo re-selects an index, which runs the difficulty handler and so reloads the puzzle
        /// list. Callers that call LoadPuzzle afterwards load it a second time.
        /// </summary>
        private void ApplyLanguage()
        {
            var strings = LocalizationManager.Get(currentLang);
            this.Text = $"{strings.AppTitle} — (kr.lanmeren.cz)";
            lblTitle.Text = strings.AppTitle;
            lblLang.Text = strings.LanguageLabel + ":";
            lblDiff.Text = strings.DifficultyLabel + ":";
            // The caption reflects currentDirection; ToggleDirection writes the same two forms.
            btnDirection.Text = currentDirection == Direction.Across ? $"➡ {strings.DirectionAcross}" : $"⬇ {strings.DirectionDown}";
            btnCheckErrors.Text = showErrors ? strings.HideErrors : strings.CheckErrors;
            btnUnlock.Text = strings.Unlock;
            btnMessages.Text = $"💬 {strings.MessagesAndFriends}";
            btnSupport.Text = $"🛡️ {strings.SupportAndTickets}";
            btnLeaderboard.Text = $"🏆 {strings.Leaderboard}";
            btnProfile.Text = isLoggedIn ? $"👤 {currentUsername}" : $"👤 {strings.Profile}";
            btnGdpr.Text = $"⚖️ {strings.Gdpr}";
            btnResumeLast.Text = $"▶ {strings.ResumeLast}";
            btnEmbed.Text = $"⚡ {strings.EmbedWidget}";
            btnLogin.Text = isLoggedIn ? strings.Logout : strings.Login;
            lblAcross.Text = strings.Across.ToUpper() + ":";
            lblDown.Text = strings.Down.ToUpper() + ":";

            // Remembers the difficulty by index, not by text, because the item texts change with
            // the language. On the first call the combo is still empty, so the -1 read here
            // becomes 1 (easy).
            int currentIdx = diffCombo.SelectedIndex;
            diffCombo.Items.Clear();
            diffCombo.Items.Add(strings.DiffChildren);
            diffCombo.Items.Add(strings.DiffEasy);
            diffCombo.Items.Add(strings.DiffMedium);
            diffCombo.Items.Add(strings.DiffHard);
            // This assignment raises the difficulty handler and its reload before the status line
            // below is written. For guests, the trial notice therefore replaces whatever status
            // that reload just set.
            diffCombo.SelectedIndex = currentIdx >= 0 ? currentIdx : 1;
            // Signed-in users keep the puzzle status written during the reload.
            if (!isLoggedIn)
            {
                lblStatus.Text = strings.TrialNotice;
            }
        }

        /// <summary>
        /// Switches the typing direction and restyles the button. It neither redraws the grid nor
        /// updates the status line, which shows the direction only as of the last puzzle selection.
        /// </summary>
        private void ToggleDirection()
        {
            var strings = LocalizationManager.Get(currentLang);
            if (currentDirection == Direction.Across)
            {
                currentDirection = Direction.Down;
                btnDirection.Text = $"⬇ {strings.DirectionDown}";
                btnDirection.BackColor = Color.FromArgb(99, 102, 241); // Indigo as secondary tone
            }
            else
            {
                currentDirection = Direction.Across;
                btnDirection.Text = $"➡ {strings.DirectionAcross}";
                btnDirection.BackColor = Color.FromArgb(2, 132, 199);
            }
        }

        /// <summary>
        /// Selects easy puzzle #1. Each index assignment reloads only if the index actually
        /// changes, so the final explicit call makes sure the puzzle is rebuilt even when easy #1
        /// was already showing. Rebuilding clears entered letters.
        /// </summary>
        private void ResumeLastUnfinishedPuzzle()
        {
            diffCombo.SelectedIndex = 1;
            puzzleCombo.SelectedIndex = 0;
            SelectPuzzleFromCombo();
        }

        /// <summary>
        /// Refills the puzzle combo with three entries named after the selected difficulty text, #1
        /// to #3. Selecting index 0 then raises the puzzle handler, which builds and draws puzzle
        /// #1.
        /// </summary>
        private void LoadPuzzle()
        {
            // Falls back to a fixed difficulty name when nothing is selected, as before
            // ApplyLanguage first fills the combo.
            string diff = diffCombo.SelectedItem != null ? diffCombo.SelectedItem.ToString() : "Snadná";
            puzzleCombo.Items.Clear();
            puzzleCombo.Items.Add($"{diff} #1");
            puzzleCombo.Items.Add($"{diff} #2");
            puzzleCombo.Items.Add($"{diff} #3");
            puzzleCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds the puzzle for the selected language, difficulty text and puzzle index, then
        /// shows its title and status, fills both clue lists and draws the grid. This is the only
        /// place currentPuzzle is replaced, so every puzzle change discards the letters typed into
        /// the previous one.
        /// </summary>
        private void SelectPuzzleFromCombo()
        {
            string diff = diffCombo.SelectedItem != null ? diffCombo.SelectedItem.ToString() : "Snadná";
            // A cleared combo reports -1, which is treated as puzzle #1.
            int idx = puzzleCombo.SelectedIndex >= 0 ? puzzleCombo.SelectedIndex : 0;

            currentPuzzle = GenerateDesktopPuzzle(currentLang, diff, idx);

            lblTitle.Text = $"{currentPuzzle.Title} ({diff.ToUpper()})";
            // The status shows the theme, the size as rows x cols (e.g. 5x6) and the direction
            // enum name, which is not localized.
            lblStatus.Text = $"{currentPuzzle.Theme} • {currentPuzzle.Rows}x{currentPuzzle.Cols} • {currentDirection}";

            listAcross.Items.Clear();
            // Clue rows are the number, a dot and the text. The lists only display clues and are
            // not linked to grid cells.
            foreach (var clue in currentPuzzle.CluesAcross)
            {
                listAcross.Items.Add($"{clue.Number}. {clue.Text}");
            }

            listDown.Items.Clear();
            foreach (var clue in currentPuzzle.CluesDown)
            {
                listDown.Items.Add($"{clue.Number}. {clue.Text}");
            }

            RenderGrid();
        }

        /// <summary>
        /// Returns a fixed puzzle: a 4x4 picture grid for children, otherwise a 5x6 letter grid,
        /// with words chosen by language code. The idx argument only numbers the title of the 5x6
        /// grid, so #1, #2 and #3 share the same grid and clues.
        /// </summary>
        private PuzzleData GenerateDesktopPuzzle(string lang, string diff, int idx)
        {
            PuzzleData p = new PuzzleData();
            p.Difficulty = diff;
            var strings = LocalizationManager.Get(lang);

            // A difficulty counts as children's when it equals the localized children's label
            // (ignoring case) or contains either of two fixed fragments.
            bool isChild = diff.Equals(strings.DiffChildren, StringComparison.OrdinalIgnoreCase) || diff.Contains("Dět") || diff.Contains("Child");

            if (isChild)
            {
                // Children's layout: column 0 holds a picture and columns 1 to 3 hold the letters
                // of one word per row. That gives four across clues and no down clues.
                p.Rows = 4;
                p.Cols = 4;
                p.Title = $"{strings.DiffChildren} {strings.AppTitle}";
                p.Theme = "Obrázky a zvířátka";
                p.Grid = new CellData[p.Rows, p.Cols];

                string[] animalEmojis = { "🐶", "🐱", "🌲", "🏠" };
                // Exactly four words, one per row, indexed by the same r as animalEmojis. Any code
                // without its own set, CS included, uses the final default set.
                string[] words;
                if (lang == "EN") words = new[] { "DOG", "CAT", "FOX", "SUN" };
                else if (lang == "DE") words = new[] { "HUND", "KATZ", "BAUM", "HAUS" };
                else if (lang == "UA") words = new[] { "ПЕС", "КІТ", "ЛІС", "ДІМ" };
                else if (lang == "FR") words = new[] { "CHAT", "LION", "PAIN", "MAIS" };
                else if (lang == "ES") words = new[] { "GATO", "CASA", "SOLO", "FLOR" };
                else if (lang == "IT") words = new[] { "CANE", "GATT", "SOLE", "MARE" };
                else if (lang == "PL") words = new[] { "PIES", "KOT", "LAS", "DOM" };
                else if (lang == "SK") words = new[] { "PES", "MACK", "LES", "DOM" };
                else if (lang == "NL") words = new[] { "HOND", "KAT", "BOOM", "HUIS" };
                else if (lang == "HU") words = new[] { "KUTY", "MAC", "FA", "HAZ" };
                else if (lang == "RO") words = new[] { "CAIN", "PIS", "MAR", "CASA" };
                else if (lang == "BG") words = new[] { "КУЧЕ", "КОТ", "ГОРА", "ДОМ" };
                else if (lang == "HR") words = new[] { "PAS", "MACK", "DRVO", "DOM" };
                else if (lang == "DA") words = new[] { "HUND", "KAT", "SOL", "HUS" };
                else if (lang == "FI") words = new[] { "KOIR", "KISS", "PUU", "TALO" };
                else if (lang == "EL") words = new[] { "ΣΚΥΛ", "ΓΑΤΑ", "ΔΕΝ", "ΣΠΙΤ" };
                else if (lang == "PT") words = new[] { "CAO", "GATO", "SOL", "CASA" };
                else if (lang == "SV") words = new[] { "HUND", "KATT", "SOL", "HUS" };
                else if (lang == "ET") words = new[] { "KOER", "KASS", "PUU", "MAJA" };
                else if (lang == "LV") words = new[] { "SUNS", "KAK", "KOKS", "MAJA" };
                else if (lang == "LT") words = new[] { "SUO", "KATE", "MED", "NAM" };
                else if (lang == "SL") words = new[] { "PES", "MACK", "MORE", "HISA" };
                else if (lang == "MT") words = new[] { "KELB", "QATT", "XEMX", "DAR" };
                else if (lang == "GA") words = new[] { "MAD", "CAT", "GRI", "TEAC" };
                else words = new[] { "PES", "KOT", "LES", "DUM" };

                for (int r = 0; r < p.Rows; r++)
                {
                    // Picture cells carry ClueNum r + 1 to match the clue number. They get no
                    // ExpectedChar, and RenderGrid draws them as labels.
                    p.Grid[r, 0] = new CellData { Row = r, Col = 0, Emoji = animalEmojis[r], ClueNum = r + 1 };
                    string w = words[r];
                    for (int c = 1; c <= 3; c++)
                    {
                        // Only three letter cells exist, so longer words are cut and shorter ones
                        // padded with spaces: HUND fills H, U, N and FA fills F, A, space. Space
                        // cells render as text boxes, but CheckPuzzleComplete skips them.
                        char wChar = c - 1 < w.Length ? w[c - 1] : ' ';
                        p.Grid[r, c] = new CellData { Row = r, Col = c, ExpectedChar = wChar };
                    }
                    // The clue text shows the picture, the full word and its length, e.g. HUND
                    // (4), even when the grid holds only three of its letters.
                    p.CluesAcross.Add(new ClueItem { Number = r + 1, Text = $"{animalEmojis[r]} {w} ({w.Length})", Answer = w, Dir = Direction.Across });
                }
            }
            else
            {
                p.Rows = 5;
                p.Cols = 6;
                // The title is the difficulty text and the 1-based index, e.g. idx 2 gives #3.
                p.Title = $"{diff} # {idx + 1}";
                p.Theme = "Příroda, Geografie & Věda";
                p.Grid = new CellData[p.Rows, p.Cols];

                // Five row strings of up to six characters, where # marks a black cell. The clues
                // below carry answers and lengths for display only; correctness is judged cell by
                // cell from these strings.
                string[] crossData;
                if (lang == "EN")
                {
                    crossData = new[] { "PARIS#", "L#P#O#", "EARTH#", "M#N#S#", "OCEAN#" };
                    p.CluesAcross.Add(new ClueItem { Number = 1, Text = "Capital of France (5)", Answer = "PARIS", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 2, Text = "Our home planet (5)", Answer = "EARTH", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 3, Text = "Huge body of salt water (5)", Answer = "OCEAN", Dir = Direction.Across });
                    p.CluesDown.Add(new ClueItem { Number = 1, Text = "Large feline predator (4)", Answer = "LION", Dir = Direction.Down });
                }
                else if (lang == "DE")
                {
                    crossData = new[] { "BERLIN", "A#A#U#", "SONNE#", "E#S#D#", "WALD##" };
                    p.CluesAcross.Add(new ClueItem { Number = 1, Text = "Hauptstadt von Deutschland (6)", Answer = "BERLIN", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 2, Text = "Himmelskörper (5)", Answer = "SONNE", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 3, Text = "Großer Baumbestand (4)", Answer = "WALD", Dir = Direction.Across });
                    p.CluesDown.Add(new ClueItem { Number = 1, Text = "Vogelart (5)", Answer = "ADLER", Dir = Direction.Down });
                }
                else if (lang == "UA")
                {
                    crossData = new[] { "КИЇВ##", "И#О#Р#", "ДНІПРО", "В#А#О#", "МОРЕ##" };
                    p.CluesAcross.Add(new ClueItem { Number = 1, Text = "Столиця України (4)", Answer = "КИЇВ", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 2, Text = "Головна річка України (6)", Answer = "ДНІПРО", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 3, Text = "Водойма (4)", Answer = "МОРЕ", Dir = Direction.Across });
                    p.CluesDown.Add(new ClueItem { Number = 1, Text = "Океан (4)", Answer = "ВОДА", Dir = Direction.Down });
                }
                else if (lang == "FR")
                {
                    crossData = new[] { "PARIS#", "L#P#O#", "TERRE#", "M#N#S#", "FLEUV#" };
                    p.CluesAcross.Add(new ClueItem { Number = 1, Text = "Capitale de la France (5)", Answer = "PARIS", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 2, Text = "Notre planète (5)", Answer = "TERRE", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 3, Text = "Grand cours d'eau (5)", Answer = "FLEUV", Dir = Direction.Across });
                    p.CluesDown.Add(new ClueItem { Number = 1, Text = "Animal à crinière (4)", Answer = "LION", Dir = Direction.Down });
                }
                else if (lang == "ES")
                {
                    crossData = new[] { "MADRID", "A#A#U#", "SOL##O", "E#S#D#", "TIERRA" };
                    p.CluesAcross.Add(new ClueItem { Number = 1, Text = "Capital de España (6)", Answer = "MADRID", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 2, Text = "Estrella del día (3)", Answer = "SOL", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 3, Text = "Planeta hogar (6)", Answer = "TIERRA", Dir = Direction.Across });
                    p.CluesDown.Add(new ClueItem { Number = 1, Text = "Agua de mar (4)", Answer = "AGUA", Dir = Direction.Down });
                }
                else if (lang == "IT")
                {
                    crossData = new[] { "ROMA##", "A#A#U#", "SOLE##", "E#S#D#", "FIUME#" };
                    p.CluesAcross.Add(new ClueItem { Number = 1, Text = "Capitale d'Italia (4)", Answer = "ROMA", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 2, Text = "Stella del giorno (4)", Answer = "SOLE", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 3, Text = "Corso d'acqua (5)", Answer = "FIUME", Dir = Direction.Across });
                    p.CluesDown.Add(new ClueItem { Number = 1, Text = "Grande mare (4)", Answer = "MARE", Dir = Direction.Down });
                }
                else if (lang == "PL")
                {
                    crossData = new[] { "WISLA#", "A#A#U#", "MORZE#", "E#S#D#", "ZAMEK#" };
                    p.CluesAcross.Add(new ClueItem { Number = 1, Text = "Królowa polskich rzek (5)", Answer = "WISLA", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 2, Text = "Słony zbiornik wodny (5)", Answer = "MORZE", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 3, Text = "Siedziba dawnych królów (5)", Answer = "ZAMEK", Dir = Direction.Across });
                    p.CluesDown.Add(new ClueItem { Number = 1, Text = "Ciepła pora roku (4)", Answer = "LATO", Dir = Direction.Down });
                }
                else if (lang == "SK")
                {
                    crossData = new[] { "TATRY#", "A#A#U#", "DUNAJ#", "E#S#D#", "STROM#" };
                    p.CluesAcross.Add(new ClueItem { Number = 1, Text = "Najvyššie slovenské pohorie (5)", Answer = "TATRY", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 2, Text = "Veľtok v Bratislave (5)", Answer = "DUNAJ", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 3, Text = "Drevina s kmeňom (5)", Answer = "STROM", Dir = Direction.Across });
                    p.CluesDown.Add(new ClueItem { Number = 1, Text = "Opevnené sídlo (4)", Answer = "HRAD", Dir = Direction.Down });
                }
                else
                {
                    // Fallback for every code without its own branch, CS included.
                    crossData = new[] { "PRAHA#", "O#A#E#", "ROBOT#", "U#U#O#", "MORE##" };
                    p.CluesAcross.Add(new ClueItem { Number = 1, Text = "Hlavní město (5)", Answer = "PRAHA", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 2, Text = "Čapkův stroj (5)", Answer = "ROBOT", Dir = Direction.Across });
                    p.CluesAcross.Add(new ClueItem { Number = 3, Text = "Slaná voda (4)", Answer = "MORE", Dir = Direction.Across });
                    p.CluesDown.Add(new ClueItem { Number = 1, Text = "Strom (3)", Answer = "DUB", Dir = Direction.Down });
                }

                for (int r = 0; r < p.Rows; r++)
                {
                    for (int c = 0; c < p.Cols; c++)
                    {
                        // Rows shorter than p.Cols are padded with black cells. For example,
                        // MORE## gives letters in columns 0 to 3 and black cells in columns 4 and
                        // 5.
                        char ch = c < crossData[r].Length ? crossData[r][c] : '#';
                        if (ch == '#')
                        {
                            p.Grid[r, c] = new CellData { Row = r, Col = c, IsBlack = true };
                        }
                        else
                        {
                            p.Grid[r, c] = new CellData { Row = r, Col = c, ExpectedChar = ch };
                        }
                    }
                }
            }
            return p;
        }

        /// <summary>
        /// Rebuilds every grid control from currentPuzzle at the current zoom: black cells as plain
        /// panels, picture cells as labels, and letter cells as one-character text boxes wired for
        /// typing and arrow-key navigation. It runs on puzzle selection and on each zoom step. New
        /// boxes start in the neutral color until RefreshGridColors runs again.
        /// </summary>
        private void RenderGrid()
        {
            // Old cell controls are disposed with the fonts they were given (black panels have
            // none of their own), but the letters entered live in CellData.UserChar, so zooming
            // re-renders without losing them.
            while (gridContainer.Controls.Count > 0)
            {
                // Disposing a control removes it from its parent, so index 0 holds the next
                // control to free, and the loop ends when the panel is empty.
                var old = gridContainer.Controls[0];
                var oldFont = old is Panel ? null : old.Font;
                old.Dispose();
                oldFont?.Dispose();
            }
            // Checked after clearing, so with no puzzle the grid area is left empty.
            if (currentPuzzle == null) return;

            int rows = currentPuzzle.Rows;
            int cols = currentPuzzle.Cols;
            cellBoxes = new TextBox[rows, cols];

            // Cell side in pixels, truncated: 44 at zoom 1.0, 50 at 1.15, 30 at 0.7 and 70 at 1.6.
            // Each cell starts 20 pixels in, plus (cellSize + 3) per column or row, so at 44 the
            // third column starts at 20 + 2 x 47 = 114.
            int cellSize = (int)(44 * zoomFactor);
            int gap = 3;

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    var cell = currentPuzzle.Grid[r, c];
                    if (cell.IsBlack)
                    {
                        var pBlack = new Panel
                        {
                            Size = new Size(cellSize, cellSize),
                            Location = new Point(20 + c * (cellSize + gap), 20 + r * (cellSize + gap)),
                            BackColor = Color.FromArgb(15, 23, 42)
                        };
                        gridContainer.Controls.Add(pBlack);
                    }
                    else if (!string.IsNullOrEmpty(cell.Emoji))
                    {
                        // The picture font scales with zoom like the letter font, starting at 14
                        // points at 1.0.
                        var lblEmoji = new Label
                        {
                            Text = cell.Emoji,
                            Font = new Font("Segoe UI Emoji", 14f * zoomFactor, FontStyle.Regular),
                            TextAlign = ContentAlignment.MiddleCenter,
                            Size = new Size(cellSize, cellSize),
                            Location = new Point(20 + c * (cellSize + gap), 20 + r * (cellSize + gap)),
                            BackColor = Color.FromArgb(30, 41, 59)
                        };
                        gridContainer.Controls.Add(lblEmoji);
                    }
                    else
                    {
                        // MaxLength 1 limits typed input to one character, and Tag records the
                        // cell's row and column.
                        var tb = new TextBox
                        {
                            Size = new Size(cellSize, cellSize),
                            Location = new Point(20 + c * (cellSize + gap), 20 + r * (cellSize + gap)),
                            Font = new Font("Segoe UI", 13f * zoomFactor, FontStyle.Bold),
                            TextAlign = HorizontalAlignment.Center,
                            MaxLength = 1,
                            BackColor = Color.FromArgb(30, 41, 59),
                            ForeColor = Color.White,
                            BorderStyle = BorderStyle.FixedSingle,
                            Tag = new Point(r, c)
                        };

                        // Restores a saved letter before TextChanged is attached, so redrawing
                        // neither moves focus nor runs the completion check. A null char or a
                        // space counts as empty.
                        if (cell.UserChar != default(char) && cell.UserChar != ' ')
                        {
                            tb.Text = cell.UserChar.ToString();
                        }

                        // A for-loop variable is shared by all iterations, so lambdas capturing r
                        // and c would all see their final values. These copies hold each box's own
                        // position.
                        int currR = r;
                        int currC = c;
                        
                        tb.TextChanged += (s, e) => {
                            if (tb.Text.Length > 0)
                            {
                                // Keeps only the first character, uppercased with the current
                                // culture, and stores it on the cell so it survives redraws.
                                char val = char.ToUpper(tb.Text[0]);
                                cell.UserChar = val;
                                if (tb.Text != val.ToString())
                                {
                                    // Setting the uppercased text raises TextChanged again, and
                                    // that call moves focus and checks completion once.
                                    tb.Text = val.ToString();
                                    return;
                                }
                                // After an accepted letter, focus moves one cell along
                                // currentDirection and then the whole grid is checked. Whenever
                                // the grid is full and correct, each such letter shows the solved
                                // message.
                                MoveFocusNext(currR, currC);
                                CheckPuzzleComplete();
                            }
                            else
                            {
                                // Clearing the box empties the cell, which CheckPuzzleComplete
                                // then counts as unfilled.
                                cell.UserChar = '\0';
                            }
                        };

                        // Navigation logic
                        tb.KeyDown += (s, e) => {
                            // Backspace steps back only from a box that is already empty. The
                            // first press deletes the letter, and the second moves to the previous
                            // cell along currentDirection.
                            if (e.KeyCode == Keys.Back && tb.Text.Length == 0)
                            {
                                MoveFocusPrev(currR, currC);
                            }
                            else if (e.KeyCode == Keys.Right)
                            {
                                // Arrow keys move one cell in their own direction, whatever
                                // currentDirection is. MoveFocus ignores moves off the grid or
                                // onto cells without a box.
                                MoveFocus(currR, currC + 1);
                            }
                            else if (e.KeyCode == Keys.Left)
                            {
                                MoveFocus(currR, currC - 1);
                            }
                            else if (e.KeyCode == Keys.Down)
                            {
                                MoveFocus(currR + 1, currC);
                            }
                            else if (e.KeyCode == Keys.Up)
                            {
                                MoveFocus(currR - 1, currC);
                            }
                        };

                        cellBoxes[r, c] = tb;
                        gridContainer.Controls.Add(tb);
                    }
                }
            }
        }

        /// <summary>
        /// Next cell along the typing direction: to the right when across, below when down.
        /// </summary>
        private void MoveFocusNext(int r, int c)
        {
            if (currentDirection == Direction.Across)
            {
                MoveFocus(r, c + 1);
            }
            else
            {
                MoveFocus(r + 1, c);
            }
        }

        /// <summary>
        /// Counterpart of MoveFocusNext used by Backspace: to the left when across, above when
        /// down.
        /// </summary>
        private void MoveFocusPrev(int r, int c)
        {
            if (currentDirection == Direction.Across)
            {
                MoveFocus(r, c - 1);
            }
            else
            {
                MoveFocus(r - 1, c);
            }
        }

        /// <summary>
        /// Focuses the box at r, c when it lies inside the grid and has a box; otherwise focus
        /// stays put. It does not jump over black or picture cells, so typing across stops at a
        /// black square, e.g. after column 4 in a row ending in #.
        /// </summary>
        private void MoveFocus(int r, int c)
        {
            if (r >= 0 && r < currentPuzzle.Rows && c >= 0 && c < currentPuzzle.Cols)
            {
                if (cellBoxes[r, c] != null)
                {
                    cellBoxes[r, c].Focus();
                }
            }
        }

        /// <summary>
        /// Recolors each letter box from its cell. With showErrors on, a filled cell turns green
        /// when it matches ExpectedChar (ignoring case) and red otherwise. Empty cells, and all
        /// cells when showErrors is off, return to the neutral color. Only the check and unlock
        /// buttons call it, so colors do not update while typing.
        /// </summary>
        private void RefreshGridColors()
        {
            for (int r = 0; r < currentPuzzle.Rows; r++)
            {
                for (int c = 0; c < currentPuzzle.Cols; c++)
                {
                    if (cellBoxes[r, c] != null)
                    {
                        var cell = currentPuzzle.Grid[r, c];
                        if (showErrors && cell.UserChar != default(char) && cell.UserChar != ' ')
                        {
                            if (char.ToUpper(cell.UserChar) == char.ToUpper(cell.ExpectedChar))
                            {
                                cellBoxes[r, c].BackColor = Color.FromArgb(20, 83, 45);
                            }
                            else
                            {
                                cellBoxes[r, c].BackColor = Color.FromArgb(127, 29, 29);
                            }
                        }
                        else
                        {
                            cellBoxes[r, c].BackColor = Color.FromArgb(30, 41, 59);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans the whole grid after each accepted letter. A cell is checked only when it is not
        /// black, not a picture and not padding. Both flags must stay true for the solved message:
        /// one empty cell clears allFilled, and one wrong letter clears allCorrect.
        /// </summary>
        private void CheckPuzzleComplete()
        {
            bool allFilled = true;
            bool allCorrect = true;

            for (int r = 0; r < currentPuzzle.Rows; r++)
            {
                for (int c = 0; c < currentPuzzle.Cols; c++)
                {
                    var cell = currentPuzzle.Grid[r, c];
                    // Black and picture cells, and the space padding of short children's words,
                    // hold no expected letter and are skipped.
                    if (!cell.IsBlack && string.IsNullOrEmpty(cell.Emoji) && cell.ExpectedChar != ' ')
                    {
                        // A null char and a space both mean empty, matching how the text box
                        // handler stores a cleared cell.
                        if (cell.UserChar == default(char) || cell.UserChar == ' ')
                        {
                            allFilled = false;
                        }
                        else if (char.ToUpper(cell.UserChar) != char.ToUpper(cell.ExpectedChar))
                        {
                            allCorrect = false;
                        }
                    }
                }
            }

            if (allFilled && allCorrect)
            {
                var strings = LocalizationManager.Get(currentLang);
                MessageBox.Show(strings.SolvedMessage, strings.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Modal sign-in form with inputs for network, user name, password and age category. It
        /// returns once the form closes, and callers read isLoggedIn to learn whether sign-in
        /// happened. Closing the form any other way leaves the login state unchanged.
        /// </summary>
        private void ShowLoginDialog()
        {
            var dlg = new Form
            {
                Text = "Přihlášení přes partnerské sítě (SSO)",
                Size = new Size(460, 420),
                StartPosition = FormStartPosition.CenterParent,
                BackColor = Color.FromArgb(15, 23, 42),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9.5f)
            };

            var lblNet = new Label { Text = "Partnerská síť pro přihlášení:", Location = new Point(25, 20), AutoSize = true };
            var cmbNet = new ComboBox { Location = new Point(25, 45), Width = 390, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbNet.Items.AddRange(new object[] {
                "Sudoku (sudoku.lanmeren.cz)",
                "SeniorNet (sn.lanmeren.cz)",
                "Dětská síť (detskousit.lanmeren.cz)",
                "Business System (bs.lanmeren.cz)",
                "Centrála LANMEREN (lanmeren.cz)",
                "Zalvolia Portal (zalvolia.cz)"
            });
            cmbNet.SelectedIndex = 0;

            var lblUser = new Label { Text = "Uživatelské jméno / E-mail:", Location = new Point(25, 85), AutoSize = true };
            var txtUser = new TextBox { Location = new Point(25, 110), Width = 390, Text = "Hráč" };

            var lblPass = new Label { Text = "Heslo:", Location = new Point(25, 150), AutoSize = true };
            var txtPass = new TextBox { Location = new Point(25, 175), Width = 390, PasswordChar = '*', Text = "demo123" };

            var lblAge = new Label { Text = "Věková kategorie:", Location = new Point(25, 215), AutoSize = true };
            var cmbAge = new ComboBox { Location = new Point(25, 240), Width = 390, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbAge.Items.AddRange(new object[] { "Dospělý (18–64 let)", "Dítě (do 18 let)", "Senior (65+ let)" });
            cmbAge.SelectedIndex = 0;

            var btnDoLogin = new Button
            {
                Text = "Přihlásit se a odemknout všechny křížovky",
                Location = new Point(25, 290),
                Size = new Size(390, 38),
                BackColor = Color.FromArgb(2, 132, 199),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 10f, FontStyle.Bold)
            };
            // Marks the session as signed in and copies the chosen values into the login fields.
            // ApplyLanguage then relabels the buttons and LoadPuzzle reloads with the gates open,
            // before the form closes and a confirmation is shown.
            btnDoLogin.Click += (s, e) => {
                isLoggedIn = true;
                currentUsername = txtUser.Text.Trim();
                // Stores the whole list entry text, including its part in parentheses.
                currentDomain = cmbNet.SelectedItem.ToString();
                currentAgeGroup = cmbAge.SelectedItem.ToString();
                ApplyLanguage();
                LoadPuzzle();
                dlg.Close();
                MessageBox.Show("Úspěšně přihlášen! Všechny křížovky jsou nyní odemčeny.", "Přihlášení", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };

            dlg.Controls.Add(lblNet);
            dlg.Controls.Add(cmbNet);
            dlg.Controls.Add(lblUser);
            dlg.Controls.Add(txtUser);
            dlg.Controls.Add(lblPass);
            dlg.Controls.Add(txtPass);
            dlg.Controls.Add(lblAge);
            dlg.Controls.Add(cmbAge);
            dlg.Controls.Add(btnDoLogin);

            // ShowDialog blocks until the form closes, with the main window as owner. Disposing
            // afterwards frees the form and the controls it contains.
            dlg.ShowDialog(this);
            dlg.Dispose();
        }

        /// <summary>
        /// Read-only five-column table of leaderboardEntries, in stored order.
        /// </summary>
        private void ShowLeaderboardDialog()
        {
            var strings = LocalizationManager.Get(currentLang);
            var dlg = new Form
            {
                Text = $"{strings.Leaderboard} (kr.lanmeren.cz)",
                Size = new Size(620, 480),
                StartPosition = FormStartPosition.CenterParent,
                BackColor = Color.FromArgb(15, 23, 42),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9.5f)
            };

            var lblTitle = new Label
            {
                Text = $"🏆 {strings.Leaderboard} — Nejlepší řešitelé",
                Location = new Point(20, 15),
                Font = new Font("Segoe UI", 12f, FontStyle.Bold),
                ForeColor = Color.FromArgb(250, 204, 21),
                AutoSize = true
            };

            var lv = new ListView
            {
                Location = new Point(20, 50),
                Size = new Size(560, 330),
                View = View.Details,
                FullRowSelect = true,
                BackColor = Color.FromArgb(30, 41, 59),
                ForeColor = Color.White
            };
            lv.Columns.Add("Umístění", 90);
            lv.Columns.Add("Hráč", 180);
            lv.Columns.Add("Síť / Portál", 140);
            lv.Columns.Add("Vyřešeno", 70);
            lv.Columns.Add("Body", 70);

            foreach (var entry in leaderboardEntries)
            {
                // Ranks 1 to 3 get a medal glyph and the others a plain number, e.g. rank 4 shows
                // 4.
                string rankDisplay = entry.Rank == 1 ? "🥇 1." : entry.Rank == 2 ? "🥈 2." : entry.Rank == 3 ? "🥉 3." : $"{entry.Rank}.";
                var li = new ListViewItem(rankDisplay);
                li.SubItems.Add(entry.Name);
                li.SubItems.Add(entry.Network);
                li.SubItems.Add(entry.SolvedCount.ToString());
                li.SubItems.Add(entry.Score.ToString());
                lv.Items.Add(li);
            }

            var btnClose = new Button
            {
                Text = strings.Close,
                Location = new Point(480, 395),
                Size = new Size(100, 32),
                BackColor = Color.FromArgb(51, 65, 85),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnClose.Click += (s2, e2) => dlg.Close();

            dlg.Controls.Add(lblTitle);
            dlg.Controls.Add(lv);
            dlg.Controls.Add(btnClose);
            dlg.ShowDialog(this);
            dlg.Dispose();
        }

        /// <summary>
        /// Profile form for signed-in users. It shows the stored name, network and age category,
        /// and offers password change and account deletion.
        /// </summary>
        private void ShowProfileDialog()
        {
            var strings = LocalizationManager.Get(currentLang);
            var dlg = new Form
            {
                Text = $"{strings.Profile} — {currentUsername}",
                Size = new Size(540, 480),
                StartPosition = FormStartPosition.CenterParent,
                BackColor = Color.FromArgb(15, 23, 42),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9.5f)
            };

            var lblInfo = new Label
            {
                Text = $"Hráč: {currentUsername}\nSíť: {currentDomain}\nVěková kategorie: {currentAgeGroup}",
                Location = new Point(20, 20),
                Size = new Size(480, 65),
                Font = new Font("Segoe UI", 10f, FontStyle.Bold),
                ForeColor = Color.LightSkyBlue
            };

            var lblPassInfo = new Label
            {
                Text = "Změna hesla:\nZvolte, zda si přejete heslo změnit přímo zde, nebo přejít do přihlašovací služby:",
                Location = new Point(20, 95),
                Size = new Size(480, 40)
            };

            var btnExternal = new Button
            {
                Text = "Přejít do mé přihlašovací služby (Sudoku, SeniorNet...)",
                Location = new Point(20, 140),
                Size = new Size(480, 32),
                BackColor = Color.FromArgb(51, 65, 85),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            // Shows an information box only.
            btnExternal.Click += (s2, e2) => {
                MessageBox.Show("Budete přesměrováni do vašeho přihlašovacího portálu.", "Změna hesla", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };

            var lblNewP = new Label { Text = "Nové heslo (přímo zde):", Location = new Point(20, 190), AutoSize = true };
            var txtNewP = new TextBox { Location = new Point(20, 215), Width = 230, PasswordChar = '*' };
            var lblConfP = new Label { Text = "Potvrzení hesla:", Location = new Point(270, 190), AutoSize = true };
            var txtConfP = new TextBox { Location = new Point(270, 215), Width = 230, PasswordChar = '*' };

            var btnSavePass = new Button
            {
                Text = "Uložit nové heslo zde",
                Location = new Point(20, 255),
                Size = new Size(480, 32),
                BackColor = Color.FromArgb(2, 132, 199),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnSavePass.Click += (s2, e2) => {
                // A new password is accepted when it has at least 4 characters and both boxes
                // match exactly: abcd/abcd passes, while abc/abc and abcd/abce fail. On success,
                // both boxes are cleared.
                if (txtNewP.Text.Length >= 4 && txtNewP.Text == txtConfP.Text)
                {
                    MessageBox.Show("Heslo bylo úspěšně uloženo!", "Změna hesla", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    txtNewP.Text = "";
                    txtConfP.Text = "";
                }
                else
                {
                    MessageBox.Show("Hesla se neshodují nebo jsou kratší než 4 znaky.", "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            };

            var btnDelAcc = new Button
            {
                Text = "Smazat účet a profil",
                Location = new Point(20, 320),
                Size = new Size(200, 32),
                BackColor = Color.FromArgb(185, 28, 28),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            // After a Yes confirmation, returns to the guest state the same way logout does, then
            // closes the profile form before the final notice.
            btnDelAcc.Click += (s2, e2) => {
                if (MessageBox.Show("Opravdu si přejete smazat svůj profil a veškerý postup?", "Smazání účtu", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    isLoggedIn = false;
                    currentUsername = "Host";
                    ApplyLanguage();
                    LoadPuzzle();
                    dlg.Close();
                    MessageBox.Show("Účet byl úspěšně smazán.", "Smazání účtu", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            };

            var btnClose = new Button
            {
                Text = strings.Close,
                Location = new Point(400, 390),
                Size = new Size(100, 32),
                BackColor = Color.FromArgb(51, 65, 85),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnClose.Click += (s2, e2) => dlg.Close();

            dlg.Controls.Add(lblInfo);
            dlg.Controls.Add(lblPassInfo);
            dlg.Controls.Add(btnExternal);
            dlg.Controls.Add(lblNewP);
            dlg.Controls.Add(txtNewP);
            dlg.Controls.Add(lblConfP);
            dlg.Controls.Add(txtConfP);
            dlg.Controls.Add(btnSavePass);
            dlg.Controls.Add(btnDelAcc);
            dlg.Controls.Add(btnClose);

            dlg.ShowDialog(this);
            dlg.Dispose();
        }

        /// <summary>
        /// Static privacy notice, with a button that hands off to the support dialog.
        /// </summary>
        private void ShowGdprDialog()
        {
            var strings = LocalizationManager.Get(currentLang);
            var dlg = new Form
            {
                Text = $"{strings.Gdpr} (kr.lanmeren.cz)",
                Size = new Size(580, 420),
                StartPosition = FormStartPosition.CenterParent,
                BackColor = Color.FromArgb(15, 23, 42),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9.5f)
            };

            var lbl = new Label
            {
                Text = "⚖️ GDPR & Ochrana osobních údajů",
                Location = new Point(20, 20),
                Font = new Font("Segoe UI", 12f, FontStyle.Bold),
                ForeColor = Color.FromArgb(56, 189, 248),
                AutoSize = true
            };

            var txtText = new TextBox
            {
                Location = new Point(20, 60),
                Size = new Size(520, 160),
                Multiline = true,
                ReadOnly = true,
                BackColor = Color.FromArgb(30, 41, 59),
                ForeColor = Color.LightGray,
                Text = "Zpracováváme pouze nezbytné technické údaje nutné pro běh hry a ukládání postupu luštění.\r\n\r\nNeukládáme žádné sledovací ani reklamní cookies třetích stran. Data jsou chráněna v souladu s evropským nařízením GDPR."
            };

            var btnSupport = new Button
            {
                Text = "Kontakt pro GDPR dotazy: V případě dotazů nás kontaktujte na info@lanmeren.cz.",
                Location = new Point(20, 240),
                Size = new Size(520, 44),
                BackColor = Color.FromArgb(2, 132, 199),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9f, FontStyle.Bold)
            };
            // The preset subject makes the support dialog open on its new-ticket tab with that
            // subject filled in.
            btnSupport.Click += (s2, e2) => {
                dlg.Close();
                ShowSupportDialog("GDPR Dotaz", "info@lanmeren.cz");
            };

            var btnClose = new Button
            {
                Text = strings.Close,
                Location = new Point(440, 320),
                Size = new Size(100, 32),
                BackColor = Color.FromArgb(51, 65, 85),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnClose.Click += (s2, e2) => dlg.Close();

            dlg.Controls.Add(lbl);
            dlg.Controls.Add(txtText);
            dlg.Controls.Add(btnSupport);
            dlg.Controls.Add(btnClose);
            dlg.ShowDialog(this);
            dlg.Dispose();
        }

        /// <summary>
        /// Builds an HTML iframe snippet for embedding the game, from a language and difficulty
        /// chosen here independently of the main window, and copies it on request.
        /// </summary>
        private void ShowEmbedDialog()
        {
            var strings = LocalizationManager.Get(currentLang);
            var dlg = new Form
            {
                Text = "Widget pro jiné weby (Jazyk + Obtížnost)",
                Size = new Size(620, 440),
                StartPosition = FormStartPosition.CenterParent,
                BackColor = Color.FromArgb(15, 23, 42),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9.5f)
            };

            var lblLang = new Label { Text = "Jazyk widgetu:", Location = new Point(20, 20), AutoSize = true };
            var cmbWLang = new ComboBox { Location = new Point(20, 45), Width = 150, DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (var lang in Languages) cmbWLang.Items.Add(lang);
            cmbWLang.SelectedItem = currentLang;

            var lblDiff = new Label { Text = "Obtížnost widgetu:", Location = new Point(200, 20), AutoSize = true };
            var cmbWDiff = new ComboBox { Location = new Point(200, 45), Width = 180, DropDownStyle = ComboBoxStyle.DropDownList };
            // These difficulty names are fixed Czech labels, not localized; index 1 is
            // preselected.
            cmbWDiff.Items.AddRange(new object[] { "Dětská", "Snadná", "Střední", "Těžká" });
            cmbWDiff.SelectedIndex = 1;

            var txtSnippet = new TextBox
            {
                Location = new Point(20, 95),
                Size = new Size(560, 180),
                Multiline = true,
                ReadOnly = true,
                BackColor = Color.FromArgb(30, 41, 59),
                ForeColor = Color.LightGreen,
                Font = new Font("Consolas", 9f)
            };

            // Lowercases both selections into the snippet's lang and diff query values, e.g. DE
            // gives lang=de. The fallbacks apply only when nothing is selected.
            Action updateCode = () => {
                string wLang = cmbWLang.SelectedItem != null ? cmbWLang.SelectedItem.ToString().ToLower() : "cs";
                string wDiff = cmbWDiff.SelectedItem != null ? cmbWDiff.SelectedItem.ToString().ToLower() : "easy";
                txtSnippet.Text = $"<iframe\r\n  src=\"https://kr.lanmeren.cz/embed?lang={wLang}&diff={wDiff}\"\r\n  width=\"100%\"\r\n  height=\"650\"\r\n  frameborder=\"0\"\r\n  allowfullscreen>\r\n</iframe>";
            };

            cmbWLang.SelectedIndexChanged += (s, e) => updateCode();
            cmbWDiff.SelectedIndexChanged += (s, e) => updateCode();
            // Filled once up front, since the selections above were set before these handlers were
            // attached.
            updateCode();

            var btnCopy = new Button
            {
                Text = "Zkopírovat kód",
                Location = new Point(20, 310),
                Size = new Size(160, 34),
                BackColor = Color.FromArgb(2, 132, 199),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnCopy.Click += (s2, e2) => {
                // Copies the snippet text as shown. It is never empty here, because updateCode
                // always writes the full snippet.
                Clipboard.SetText(txtSnippet.Text);
                MessageBox.Show("Kód widgetu byl zkopírován do schránky!", "Widget", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };

            var btnClose = new Button
            {
                Text = strings.Close,
                Location = new Point(480, 310),
                Size = new Size(100, 34),
                BackColor = Color.FromArgb(51, 65, 85),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnClose.Click += (s2, e2) => dlg.Close();

            dlg.Controls.Add(lblLang);
            dlg.Controls.Add(cmbWLang);
            dlg.Controls.Add(lblDiff);
            dlg.Controls.Add(cmbWDiff);
            dlg.Controls.Add(txtSnippet);
            dlg.Controls.Add(btnCopy);
            dlg.Controls.Add(btnClose);

            dlg.ShowDialog(this);
            dlg.Dispose();
        }

        /// <summary>
        /// Two-tab support form over supportTickets: the first tab filters, shows and changes
        /// existing tickets, and the second creates a new one. A non-empty defaultSubject
        /// preselects the second tab with that subject filled in.
        /// </summary>
        private void ShowSupportDialog(string defaultSubject = "", string defaultEmail = "")
        {
            var strings = LocalizationManager.Get(currentLang);
            var dlg = new Form
            {
                Text = $"{strings.SupportAndTickets} (kr.lanmeren.cz)",
                Size = new Size(670, 540),
                StartPosition = FormStartPosition.CenterParent,
                BackColor = Color.FromArgb(15, 23, 42),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9.5f)
            };

            var tabs = new TabControl { Dock = DockStyle.Fill };

            // --- TAB 1: Existing Tickets ---
            var tabTickets = new TabPage("Tikety podpory") { BackColor = Color.FromArgb(30, 41, 59) };
            
            // refreshList matches these filter choices by their exact text, so renaming an item
            // means updating the comparisons there too.
            var cmbFilter = new ComboBox { Location = new Point(15, 12), Width = 160, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbFilter.Items.AddRange(new object[] { "Aktivní", "Ukončené", "Archiv", "Všechny" });
            cmbFilter.SelectedIndex = 0;

            var listTickets = new ListBox
            {
                Location = new Point(15, 48),
                Size = new Size(615, 180),
                BackColor = Color.FromArgb(15, 23, 42),
                ForeColor = Color.White
            };

            var txtDetails = new TextBox
            {
                Location = new Point(15, 236),
                Size = new Size(615, 160),
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                BackColor = Color.FromArgb(15, 23, 42),
                ForeColor = Color.LightGray
            };

            var btnCloseTicket = new Button { Text = "Ukončit ticket", Location = new Point(15, 405), Size = new Size(130, 32), BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            var btnArchTicket = new Button { Text = "Dát do archivu", Location = new Point(155, 405), Size = new Size(130, 32), BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            var btnRestTicket = new Button { Text = "Obnovit ticket", Location = new Point(295, 405), Size = new Size(130, 32), BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            var btnDelTicket = new Button { Text = strings.DeleteTicket, Location = new Point(435, 405), Size = new Size(130, 32), BackColor = Color.FromArgb(185, 28, 28), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };

            // The tickets listed, in row order, so a row index finds its ticket even when one
            // subject contains another.
            var listedTickets = new List<DesktopSupportTicket>();
            Action refreshList = () => {
                listTickets.Items.Clear();
                listedTickets.Clear();
                string filter = cmbFilter.SelectedItem.ToString();
                foreach (var tk in supportTickets)
                {
                    bool show = false;
                    // Active means neither closed nor archived, and closed means closed but not
                    // archived. The archive filter shows every archived ticket, and the last entry
                    // shows all tickets.
                    if (filter == "Aktivní" && !tk.IsClosed && !tk.IsArchived) show = true;
                    else if (filter == "Ukončené" && tk.IsClosed && !tk.IsArchived) show = true;
                    else if (filter == "Archiv" && tk.IsArchived) show = true;
                    else if (filter == "Všechny") show = true;

                    if (show)
                    {
                        // The row prefix gives archived precedence over closed, matching the state
                        // text in the details view.
                        string prefix = tk.IsArchived ? "[V archivu]" : tk.IsClosed ? "[Ukončen]" : "[Aktivní]";
                        listTickets.Items.Add($"{prefix} {tk.Subject}");
                        listedTickets.Add(tk);
                    }
                }
            };

            cmbFilter.SelectedIndexChanged += (s2, e2) => refreshList();

            // Rebuilds the details text from the ticket at the selected row. The admin reply
            // section appears only when a reply exists.
            listTickets.SelectedIndexChanged += (s2, e2) => {
                if (listTickets.SelectedIndex >= 0)
                {
                    var selected = listedTickets[listTickets.SelectedIndex];
                    var sb = new System.Text.StringBuilder();
                    sb.AppendLine($"Předmět: {selected.Subject}");
                    sb.AppendLine($"Stav: {(selected.IsArchived ? "V archivu" : selected.IsClosed ? "Ukončený" : "Aktivní")}");
                    sb.AppendLine($"Způsob odpovědi: {selected.ReplyMethod}");
                    sb.AppendLine();
                    sb.AppendLine("Zpráva:");
                    sb.AppendLine(selected.Message);
                    if (!string.IsNullOrEmpty(selected.AdminReply))
                    {
                        sb.AppendLine();
                        sb.AppendLine("Odpověď administrátora:");
                        sb.AppendLine(selected.AdminReply);
                    }
                    txtDetails.Text = sb.ToString();
                }
            };

            // Each action below edits the selected ticket in place and rebuilds the list, which
            // clears the selection, so the details box is replaced by a short status note. Closing
            // also takes a ticket out of the archive.
            btnCloseTicket.Click += (s2, e2) => {
                if (listTickets.SelectedIndex >= 0)
                {
                    var picked = listedTickets[listTickets.SelectedIndex];
                    picked.IsClosed = true; picked.IsArchived = false;
                    refreshList();
                    txtDetails.Text = "Ticket byl označen jako ukončený.";
                }
            };

            // Archived tickets are also marked closed, so the close and restore actions set both
            // flags explicitly.
            btnArchTicket.Click += (s2, e2) => {
                if (listTickets.SelectedIndex >= 0)
                {
                    var picked = listedTickets[listTickets.SelectedIndex];
                    picked.IsArchived = true; picked.IsClosed = true;
                    refreshList();
                    txtDetails.Text = "Ticket byl přesunut do archivu.";
                }
            };

            // Restoring clears both flags, which makes the ticket active again.
            btnRestTicket.Click += (s2, e2) => {
                if (listTickets.SelectedIndex >= 0)
                {
                    var picked = listedTickets[listTickets.SelectedIndex];
                    picked.IsClosed = false; picked.IsArchived = false;
                    refreshList();
                    txtDetails.Text = "Ticket byl obnoven do aktivních.";
                }
            };

            // Removes the ticket object itself from supportTickets, found through listedTickets,
            // so deletion works under any filter.
            btnDelTicket.Click += (s2, e2) => {
                if (listTickets.SelectedIndex >= 0)
                {
                    supportTickets.Remove(listedTickets[listTickets.SelectedIndex]);
                    refreshList();
                    txtDetails.Text = "Ticket byl trvale smazán.";
                }
            };

            // Initial fill under the default Active filter.
            refreshList();
            tabTickets.Controls.Add(cmbFilter);
            tabTickets.Controls.Add(listTickets);
            tabTickets.Controls.Add(txtDetails);
            tabTickets.Controls.Add(btnCloseTicket);
            tabTickets.Controls.Add(btnArchTicket);
            tabTickets.Controls.Add(btnRestTicket);
            tabTickets.Controls.Add(btnDelTicket);

            // --- TAB 2: Create New Ticket ---
            var tabNew = new TabPage("Nový ticket") { BackColor = Color.FromArgb(30, 41, 59) };
            var lblSub = new Label { Text = "Předmět požadavku:", Location = new Point(20, 20), AutoSize = true };
            var txtNewSub = new TextBox { Location = new Point(20, 45), Width = 600, BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.White, Text = defaultSubject };
            var lblMsg = new Label { Text = "Popis chyby / dotazu:", Location = new Point(20, 80), AutoSize = true };
            var txtNewMsg = new TextBox { Location = new Point(20, 105), Size = new Size(600, 150), Multiline = true, BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.White };

            var lblCh = new Label { Text = "Doručení odpovědi:", Location = new Point(20, 270), AutoSize = true };
            var cmbCh = new ComboBox { Location = new Point(20, 295), Width = 280, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbCh.Items.AddRange(new object[] { "Do zprávy na stránce (primární)", "Na stránku odkud jsem přišel", "Na e-mail" });
            cmbCh.SelectedIndex = 0;

            var btnSend = new Button
            {
                Text = "Odeslat požadavek",
                Location = new Point(20, 345),
                Size = new Size(160, 36),
                BackColor = Color.FromArgb(2, 132, 199),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnSend.Click += (s2, e2) => {
                // Subject and message must both be non-empty. The new ticket goes to the front of
                // supportTickets, so it is listed first.
                if (!string.IsNullOrEmpty(txtNewSub.Text) && !string.IsNullOrEmpty(txtNewMsg.Text))
                {
                    // The id uses the count before insertion plus one: with the two seeded
                    // tickets, the new one is tk_3.
                    supportTickets.Insert(0, new DesktopSupportTicket
                    {
                        Id = $"tk_{supportTickets.Count + 1}",
                        Subject = txtNewSub.Text.Trim(),
                        Message = txtNewMsg.Text.Trim(),
                        ReplyMethod = cmbCh.SelectedItem.ToString(),
                        IsClosed = false,
                        IsArchived = false
                    });
                    txtNewSub.Text = "";
                    txtNewMsg.Text = "";
                    MessageBox.Show("Váš požadavek byl úspěšně zaznamenán!", "Podpora", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    refreshList();
                    // After sending, the tickets tab is shown with the list rebuilt under the
                    // selected filter. A new ticket is active, so it appears under Active and All.
                    tabs.SelectedTab = tabTickets;
                }
            };

            tabNew.Controls.Add(lblSub);
            tabNew.Controls.Add(txtNewSub);
            tabNew.Controls.Add(lblMsg);
            tabNew.Controls.Add(txtNewMsg);
            tabNew.Controls.Add(lblCh);
            tabNew.Controls.Add(cmbCh);
            tabNew.Controls.Add(btnSend);

            tabs.TabPages.Add(tabTickets);
            tabs.TabPages.Add(tabNew);
            if (!string.IsNullOrEmpty(defaultSubject))
            {
                tabs.SelectedTab = tabNew;
            }

            dlg.Controls.Add(tabs);
            dlg.ShowDialog(this);
            dlg.Dispose();
        }

        /// <summary>
        /// Two-tab form over chatMessages and friendsList: a chat log with a recipient picker, and
        /// a contact list for adding, removing or chatting with a friend. Changes go straight into
        /// the form's lists, so they persist between openings for as long as the main window lives.
        /// </summary>
        private void ShowMessagesDialog()
        {
            var strings = LocalizationManager.Get(currentLang);
            var dlg = new Form
            {
                Text = strings.MessagesAndFriends,
                Size = new Size(680, 540),
                StartPosition = FormStartPosition.CenterParent,
                BackColor = Color.FromArgb(15, 23, 42),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9.5f)
            };

            var tabs = new TabControl { Dock = DockStyle.Fill };

            // --- TAB 1: Live Messages Chat ---
            var tabChat = new TabPage("Konverzace & Chat") { BackColor = Color.FromArgb(30, 41, 59) };

            var lblRec = new Label { Text = "Příjemce:", Location = new Point(15, 15), AutoSize = true };
            var cmbRec = new ComboBox { Location = new Point(85, 12), Width = 300, DropDownStyle = ComboBoxStyle.DropDownList };
            // Recipient rows are the friends in friendsList order followed by one fixed support
            // entry, so four friends give five rows. The first row is selected after each rebuild.
            Action refreshRecipients = () => {
                cmbRec.Items.Clear();
                foreach (var f in friendsList)
                    cmbRec.Items.Add($"{f.Name} ({f.Email})");
                cmbRec.Items.Add("Podpora (info@lanmeren.cz)");
                if (cmbRec.Items.Count > 0) cmbRec.SelectedIndex = 0;
            };
            refreshRecipients();

            var listChat = new ListBox
            {
                Location = new Point(15, 48),
                Size = new Size(630, 320),
                BackColor = Color.FromArgb(15, 23, 42),
                ForeColor = Color.LightGreen
            };
            Action refreshChat = () => {
                listChat.Items.Clear();
                foreach (var m in chatMessages)
                {
                    // Each message is one row with the time as HH:mm, the sender, the recipient
                    // and the text; rows follow chatMessages order.
                    listChat.Items.Add($"[{m.Time:HH:mm}] {m.Sender} -> {m.Recipient}: {m.Text}");
                }
            };
            refreshChat();


            var txtChatInput = new TextBox { Location = new Point(15, 380), Size = new Size(500, 30), BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.White };
            var btnSendChat = new Button { Text = "Odeslat", Location = new Point(525, 378), Size = new Size(120, 32), BackColor = Color.FromArgb(2, 132, 199), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            // Adds a message from the current user to the selected recipient text. Empty input is
            // ignored, and the input box is cleared after sending.
            btnSendChat.Click += (s2, e2) => {
                if (!string.IsNullOrEmpty(txtChatInput.Text))
                {
                    // refreshRecipients always selects a row, so this fixed fallback applies only
                    // if the selection was cleared.
                    string rec = cmbRec.SelectedItem != null ? cmbRec.SelectedItem.ToString() : "tomas@zalvolia.cz";
                    chatMessages.Add(new DesktopChatMessage
                    {
                        Sender = "Já (" + currentUsername + ")",
                        Recipient = rec,
                        Text = txtChatInput.Text.Trim(),
                        Time = DateTime.Now
                    });
                    txtChatInput.Text = "";
                    refreshChat();
                }
            };

            var btnClearChat = new Button { Text = strings.ClearMessages, Location = new Point(495, 12), Size = new Size(150, 26), BackColor = Color.FromArgb(185, 28, 28), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            // Asks for confirmation only when there is something to delete.
            btnClearChat.Click += (s2, e2) => {
                if (chatMessages.Count > 0 && MessageBox.Show("Opravdu chcete smazat celou historii zpráv?", "Smazat zprávy", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    chatMessages.Clear();
                    refreshChat();
                }
            };

            var btnDelMsg = new Button { Text = strings.DeleteMessage, Location = new Point(15, 418), Size = new Size(180, 28), BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            btnDelMsg.Click += (s2, e2) => {
                // The row index equals the message index, because refreshChat adds rows in list
                // order.
                if (listChat.SelectedIndex >= 0 && listChat.SelectedIndex < chatMessages.Count)
                {
                    chatMessages.RemoveAt(listChat.SelectedIndex);
                    refreshChat();
                }
            };

            tabChat.Controls.Add(lblRec);
            tabChat.Controls.Add(cmbRec);
            tabChat.Controls.Add(btnClearChat);
            tabChat.Controls.Add(listChat);
            tabChat.Controls.Add(txtChatInput);
            tabChat.Controls.Add(btnSendChat);
            tabChat.Controls.Add(btnDelMsg);

            // --- TAB 2: Contacts & Friends ---
            var tabContacts = new TabPage("Kontakty a přátelé") { BackColor = Color.FromArgb(30, 41, 59) };

            var lblAddFr = new Label { Text = "Přidat kontakt / přítele:", Location = new Point(15, 12), Font = new Font("Segoe UI", 10f, FontStyle.Bold), AutoSize = true };
            var lblNam = new Label { Text = "Jméno:", Location = new Point(15, 40), AutoSize = true };
            var txtNam = new TextBox { Location = new Point(70, 38), Width = 150, BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.White };
            var lblEma = new Label { Text = "E-mail:", Location = new Point(230, 40), AutoSize = true };
            var txtEma = new TextBox { Location = new Point(285, 38), Width = 170, BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.White };
            var lblNet = new Label { Text = "Síť:", Location = new Point(465, 40), AutoSize = true };
            var txtNet = new TextBox { Location = new Point(495, 38), Width = 70, BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.White, Text = "Zalvolia" };
            var btnAddFr = new Button { Text = "Přidat", Location = new Point(575, 36), Size = new Size(70, 28), BackColor = Color.FromArgb(2, 132, 199), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };

            var lblMyFr = new Label { Text = "Moji přátelé:", Location = new Point(15, 80), Font = new Font("Segoe UI", 10f, FontStyle.Bold), AutoSize = true };
            var listFr = new ListBox { Location = new Point(15, 105), Size = new Size(630, 180), BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.White };
            // Rebuilds the friend rows and then the recipient rows, keeping both in the same
            // order. This also resets the chat recipient to the first row.
            Action refreshFriends = () => {
                listFr.Items.Clear();
                foreach (var f in friendsList)
                {
                    string st = f.IsOnline ? "🟢 Online" : "⚪ Offline";
                    listFr.Items.Add($"{st} | {f.Name} ({f.Email}) | {f.Network}");
                }
                refreshRecipients();
            };
            refreshFriends();

            btnAddFr.Click += (s2, e2) => {
                // The email is required. A missing name falls back to the email and a missing
                // network to a fixed label. New contacts are always marked online.
                if (!string.IsNullOrEmpty(txtEma.Text))
                {
                    friendsList.Add(new DesktopContactFriend
                    {
                        Email = txtEma.Text.Trim(),
                        Name = string.IsNullOrEmpty(txtNam.Text) ? txtEma.Text.Trim() : txtNam.Text.Trim(),
                        Network = string.IsNullOrEmpty(txtNet.Text) ? "Vlastní" : txtNet.Text.Trim(),
                        IsOnline = true
                    });
                    // The network box is not cleared, so consecutive additions reuse the last
                    // network.
                    txtNam.Text = ""; txtEma.Text = "";
                    refreshFriends();
                }
            };


            var btnChatFr = new Button { Text = "Chatovat s vybraným", Location = new Point(15, 295), Size = new Size(160, 30), BackColor = Color.FromArgb(2, 132, 199), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            // The recipient rows keep the indices of friendsList, so the selected friend's row
            // index is its recipient index.
            btnChatFr.Click += (s2, e2) => {
                if (listFr.SelectedIndex >= 0)
                {
                    cmbRec.SelectedIndex = listFr.SelectedIndex;
                    tabs.SelectedTab = tabChat;
                }
            };

            var btnRemFr = new Button { Text = "Odebrat přítele", Location = new Point(185, 295), Size = new Size(130, 30), BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            btnRemFr.Click += (s2, e2) => {
                // The row index equals the list index, since refreshFriends adds rows in
                // friendsList order; the recipient list is rebuilt along with it.
                if (listFr.SelectedIndex >= 0 && listFr.SelectedIndex < friendsList.Count)
                {
                    friendsList.RemoveAt(listFr.SelectedIndex);
                    refreshFriends();
                }
            };

            var lblVerified = new Label { Text = "Ověřené kontakty z partnerských sítí:", Location = new Point(15, 335), Font = new Font("Segoe UI", 10f, FontStyle.Bold), AutoSize = true };
            var listVer = new ListBox { Location = new Point(15, 360), Size = new Size(630, 100), BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.LightSkyBlue };
            // Fixed, display-only entries; they are not part of friendsList or the recipient list.
            listVer.Items.Add("SeniorNet (SN) — podpora@sn.lanmeren.cz");
            listVer.Items.Add("Dětská síť — podpora@detskousit.lanmeren.cz");
            listVer.Items.Add("Business System — podpora@bs.lanmeren.cz");
            listVer.Items.Add("Zalvolia Portal — podpora@zalvolia.cz");
            listVer.Items.Add("Centrála LANMEREN — info@lanmeren.cz");

            tabContacts.Controls.Add(lblAddFr);
            tabContacts.Controls.Add(lblNam);
            tabContacts.Controls.Add(txtNam);
            tabContacts.Controls.Add(lblEma);
            tabContacts.Controls.Add(txtEma);
            tabContacts.Controls.Add(lblNet);
            tabContacts.Controls.Add(txtNet);
            tabContacts.Controls.Add(btnAddFr);
            tabContacts.Controls.Add(lblMyFr);
            tabContacts.Controls.Add(listFr);
            tabContacts.Controls.Add(btnChatFr);
            tabContacts.Controls.Add(btnRemFr);
            tabContacts.Controls.Add(lblVerified);
            tabContacts.Controls.Add(listVer);

            tabs.TabPages.Add(tabChat);
            tabs.TabPages.Add(tabContacts);

            dlg.Controls.Add(tabs);
            dlg.ShowDialog(this);
            dlg.Dispose();
        }
    }
}
