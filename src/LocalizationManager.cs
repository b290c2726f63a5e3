/*
 * Builds a case-insensitive table from language code to a set of interface labels, once, in the
 * static constructor, and hands those sets out through Get. Nine sets are written out by hand, and
 * the Czech one is registered under three codes. Sixteen more codes each get a fresh copy of the
 * English set that differs only in AppTitle. Get never builds anything: it looks up the table and
 * falls back to the English entry when the code is absent, always returning the stored instance
 * itself, so every caller shares the same objects.
 */
using System;
using System.Collections.Generic;

namespace KrizovkyDesktop
{
    /// <summary>
    /// Holds one language's labels as public mutable fields with no defaults, so a field left out
    /// of an initializer stays null. The table keeps references to these objects, so writing a
    /// field on an instance returned by Get changes what later callers receive for every code
    /// mapped to that instance.
    /// </summary>
    public class DesktopUiStrings
    {
        public string AppTitle;
        public string LanguageLabel;
        public string DifficultyLabel;
        /// <summary>
        /// Every set built below gives Across and DirectionAcross the same text, and likewise Down
        /// and DirectionDown, but they are separate fields and can diverge if one is edited.
        /// </summary>
        public string Across;
        public string Down;
        public string CheckErrors;
        public string HideErrors;
        public string Unlock;
        public string DirectionAcross;
        public string DirectionDown;
        public string MessagesAndFriends;
        public string SupportAndTickets;
        public string Leaderboard;
        public string Profile;
        public string Gdpr;
        public string ResumeLast;
        public string Login;
        public string Logout;
        public string Close;
        public string DiffChildren;
        public string DiffEasy;
        public string DiffMedium;
        public string DiffHard;
        public string SolvedMessage;
        public string TrialNotice;
        public string EmbedWidget;
        public string DeleteTicket;
        public string DeleteMessage;
        public string ClearMessages;
    }

    /// <summary>
    /// Has no instance state; all lookups go through the static table.
    /// </summary>
    public class LocalizationManager
    {
        /// <summary>
        /// Written only by the static constructor and read only by Get; nothing here adds or
        /// removes entries after construction.
        /// </summary>
        private static Dictionary<string, DesktopUiStrings> map;

        /// <summary>
        /// Runs once, before the first call to Get. If it throws, the type fails to initialize and
        /// every later use of LocalizationManager throws TypeInitializationException.
        /// </summary>
        static LocalizationManager()
        {
            // OrdinalIgnoreCase makes Get("en") and Get("En") both find the entry stored as "EN";
            // it also means two keys that differ only in case count as the same key.
            map = new Dictionary<string, DesktopUiStrings>(StringComparer.OrdinalIgnoreCase);
            DesktopUiStrings cs = new DesktopUiStrings { AppTitle = "Křížovky", LanguageLabel = "Jazyk", DifficultyLabel = "Obtížnost", Across = "Vodorovně", Down = "Svisle", CheckErrors = "Zkontrolovat chyby", HideErrors = "Skrýt chyby", Unlock = "Odemknout", DirectionAcross = "Vodorovně", DirectionDown = "Svisle", MessagesAndFriends = "Zprávy & Přátelé", SupportAndTickets = "Podpora & Tikety", Leaderboard = "Nástěnka vítězů", Profile = "Profil", Gdpr = "GDPR & Ochrana", ResumeLast = "Nedokončená", Login = "Přihlásit", Logout = "Odhlásit", Close = "Zavřít", DiffChildren = "Dětská", DiffEasy = "Snadná", DiffMedium = "Střední", DiffHard = "Těžká", SolvedMessage = "Výborně! Křížovka je správně vyřešena!", TrialNotice = "Bez přihlášení je dostupná pouze 1 zkušební křížovka. Přihlaste se pro odemknutí všech křížovek!", EmbedWidget = "Widget", DeleteTicket = "Smazat ticket", DeleteMessage = "Smazat zprávu", ClearMessages = "Smazat historii" };
            // CS, CZ and EU point at one shared instance, not three copies, so a field changed
            // through any of these keys shows through the other two.
            map["CS"] = cs;
            map["CZ"] = cs;
            map["EU"] = cs;

            DesktopUiStrings sk = new DesktopUiStrings { AppTitle = "Krížovky", LanguageLabel = "Jazyk", DifficultyLabel = "Obtiažnosť", Across = "Vodorovne", Down = "Zvisle", CheckErrors = "Skontrolovať chyby", HideErrors = "Skryť chyby", Unlock = "Odomknúť", DirectionAcross = "Vodorovne", DirectionDown = "Zvisle", MessagesAndFriends = "Správy & Priatelia", SupportAndTickets = "Podpora & Tikety", Leaderboard = "Nástenka víťazov", Profile = "Profil", Gdpr = "GDPR & Ochrana", ResumeLast = "Nedokončená", Login = "Prihlásiť", Logout = "Odhlásiť", Close = "Zavrieť", DiffChildren = "Detská", DiffEasy = "Ľahká", DiffMedium = "Stredná", DiffHard = "Ťažká", SolvedMessage = "Výborne! Krížovka je správne vyriešená!", TrialNotice = "Bez prihlásenia je dostupná iba 1 skúšobná krížovka. Prihláste sa pre všetky krížovky!", EmbedWidget = "Widget", DeleteTicket = "Zmazať tiket", DeleteMessage = "Zmazať správu", ClearMessages = "Vymazať históriu" };
            map["SK"] = sk;

            DesktopUiStrings en = new DesktopUiStrings { AppTitle = "Crosswords", LanguageLabel = "Language", DifficultyLabel = "Difficulty", Across = "Across", Down = "Down", CheckErrors = "Check Errors", HideErrors = "Hide Errors", Unlock = "Unlock", DirectionAcross = "Across", DirectionDown = "Down", MessagesAndFriends = "Messages & Friends", SupportAndTickets = "Support & Tickets", Leaderboard = "Leaderboard", Profile = "Profile", Gdpr = "GDPR & Privacy", ResumeLast = "Unfinished", Login = "Sign In", Logout = "Sign Out", Close = "Close", DiffChildren = "Children", DiffEasy = "Easy", DiffMedium = "Medium", DiffHard = "Hard", SolvedMessage = "Congratulations! Crossword solved correctly!", TrialNotice = "Only 1 trial crossword is available without login. Sign in to unlock all crosswords!", EmbedWidget = "Widget", DeleteTicket = "Delete Ticket", DeleteMessage = "Delete Message", ClearMessages = "Clear History" };
            map["EN"] = en;

            DesktopUiStrings de = new DesktopUiStrings { AppTitle = "Kreuzworträtsel", LanguageLabel = "Sprache", DifficultyLabel = "Schwierigkeit", Across = "Waagerecht", Down = "Senkrecht", CheckErrors = "Fehler prüfen", HideErrors = "Fehler verbergen", Unlock = "Entsperren", DirectionAcross = "Waagerecht", DirectionDown = "Senkrecht", MessagesAndFriends = "Nachrichten & Freunde", SupportAndTickets = "Support & Tickets", Leaderboard = "Bestenliste", Profile = "Profil", Gdpr = "DSGVO & Datenschutz", ResumeLast = "Unvollendet", Login = "Anmelden", Logout = "Abmelden", Close = "Schließen", DiffChildren = "Kinder", DiffEasy = "Leicht", DiffMedium = "Mittel", DiffHard = "Schwer", SolvedMessage = "Ausgezeichnet! Das Rätsel ist gelöst!", TrialNotice = "Ohne Anmeldung ist nur 1 Proberätsel verfügbar. Melden Sie sich für alle an!", EmbedWidget = "Widget", DeleteTicket = "Ticket löschen", DeleteMessage = "Nachricht löschen", ClearMessages = "Verlauf leeren" };
            map["DE"] = de;

            // The Ukrainian set is stored under "UA", not under the variable's name; Get("UK")
            // finds no entry and returns the English set.
            DesktopUiStrings uk = new DesktopUiStrings { AppTitle = "Кросворди", LanguageLabel = "Мова", DifficultyLabel = "Складність", Across = "По горизонталі", Down = "По вертикалі", CheckErrors = "Перевірити помилки", HideErrors = "Приховати помилки", Unlock = "Розблокувати", DirectionAcross = "По горизонталі", DirectionDown = "По вертикалі", MessagesAndFriends = "Повідомлення & Друзі", SupportAndTickets = "Підтримка & Тікети", Leaderboard = "Дошка переможців", Profile = "Профіль", Gdpr = "GDPR & Захист", ResumeLast = "Незавершений", Login = "Увійти", Logout = "Вийти", Close = "Закрити", DiffChildren = "Дитячий", DiffEasy = "Легкий", DiffMedium = "Середній", DiffHard = "Складний", SolvedMessage = "Чудово! Кросворд успішно розгадано!", TrialNotice = "Без входу доступний лише 1 пробний кросворд. Увійдіть для повного доступу!", EmbedWidget = "Віджет", DeleteTicket = "Видалити тікет", DeleteMessage = "Видалити повідомлення", ClearMessages = "Очистити історію" };
            map["UA"] = uk;

            DesktopUiStrings fr = new DesktopUiStrings { AppTitle = "Mots Croisés", LanguageLabel = "Langue", DifficultyLabel = "Difficulté", Across = "Horizontalement", Down = "Verticalement", CheckErrors = "Vérifier erreurs", HideErrors = "Masquer erreurs", Unlock = "Déverrouiller", DirectionAcross = "Horizontalement", DirectionDown = "Verticalement", MessagesAndFriends = "Messages & Amis", SupportAndTickets = "Support & Tickets", Leaderboard = "Classement", Profile = "Profil", Gdpr = "RGPD & Données", ResumeLast = "Inachevé", Login = "Connexion", Logout = "Déconnexion", Close = "Fermer", DiffChildren = "Enfants", DiffEasy = "Facile", DiffMedium = "Moyen", DiffHard = "Difficile", SolvedMessage = "Bravo ! Grille résolue !", TrialNotice = "Sans connexion, 1 seule grille d'essai est disponible. Connectez-vous !", EmbedWidget = "Widget", DeleteTicket = "Supprimer ticket", DeleteMessage = "Supprimer message", ClearMessages = "Effacer l'historique" };
            map["FR"] = fr;

            DesktopUiStrings es = new DesktopUiStrings { AppTitle = "Crucigramas", LanguageLabel = "Idioma", DifficultyLabel = "Dificultad", Across = "Horizontales", Down = "Verticales", CheckErrors = "Ver errores", HideErrors = "Ocultar errores", Unlock = "Desbloquear", DirectionAcross = "Horizontales", DirectionDown = "Verticales", MessagesAndFriends = "Mensajes & Amigos", SupportAndTickets = "Soporte & Tickets", Leaderboard = "Clasificación", Profile = "Perfil", Gdpr = "RGPD & Privacidad", ResumeLast = "Sin terminar", Login = "Iniciar sesión", Logout = "Cerrar sesión", Close = "Cerrar", DiffChildren = "Infantil", DiffEasy = "Fácil", DiffMedium = "Medio", DiffHard = "Difícil", SolvedMessage = "¡Excelente! ¡Crucigrama resuelto!", TrialNotice = "Sin iniciar sesión solo hay 1 crucigrama de prueba. ¡Inicia sesión para todos!", EmbedWidget = "Widget", DeleteTicket = "Eliminar ticket", DeleteMessage = "Eliminar mensaje", ClearMessages = "Borrar historial" };
            map["ES"] = es;

            DesktopUiStrings it = new DesktopUiStrings { AppTitle = "Cruciverba", LanguageLabel = "Lingua", DifficultyLabel = "Difficoltà", Across = "Orizzontali", Down = "Verticali", CheckErrors = "Verifica errori", HideErrors = "Nascondi errori", Unlock = "Sblocca", DirectionAcross = "Orizzontali", DirectionDown = "Verticali", MessagesAndFriends = "Messaggi & Amici", SupportAndTickets = "Supporto & Ticket", Leaderboard = "Classifica", Profile = "Profilo", Gdpr = "GDPR & Privacy", ResumeLast = "Incompleto", Login = "Accedi", Logout = "Esci", Close = "Chiudi", DiffChildren = "Bambini", DiffEasy = "Facile", DiffMedium = "Medio", DiffHard = "Difficile", SolvedMessage = "Ottimo! Cruciverba risolto!", TrialNotice = "Senza accesso è disponibile solo 1 cruciverba di prova. Accedi per sbloccarli tutti!", EmbedWidget = "Widget", DeleteTicket = "Elimina ticket", DeleteMessage = "Elimina messaggio", ClearMessages = "Cancella cronologia" };
            map["IT"] = it;

            DesktopUiStrings pl = new DesktopUiStrings { AppTitle = "Krzyżówki", LanguageLabel = "Język", DifficultyLabel = "Poziom", Across = "Poziomo", Down = "Pionowo", CheckErrors = "Sprawdź błędy", HideErrors = "Ukryj błędy", Unlock = "Odblokuj", DirectionAcross = "Poziomo", DirectionDown = "Pionowo", MessagesAndFriends = "Wiadomości & Znajomi", SupportAndTickets = "Wsparcie & Zgłoszenia", Leaderboard = "Ranking", Profile = "Profil", Gdpr = "RODO & Prywatność", ResumeLast = "Niedokończona", Login = "Zaloguj", Logout = "Wyloguj", Close = "Zamknij", DiffChildren = "Dziecięca", DiffEasy = "Łatwa", DiffMedium = "Średnia", DiffHard = "Trudna", SolvedMessage = "Brawo! Krzyżówka rozwiązana!", TrialNotice = "Bez logowania dostępna jest tylko 1 krzyżówka próbna. Zaloguj się dla wszystkich!", EmbedWidget = "Widżet", DeleteTicket = "Usuń zgłoszenie", DeleteMessage = "Usuń wiadomość", ClearMessages = "Wyczyść historię" };
            map["PL"] = pl;

            // This array is matched by index with englishBasedTitles. Both must keep the same
            // length and order. If the titles array is shorter, the loop throws
            // IndexOutOfRangeException. If it is longer, the extra titles are ignored. For example,
            // index 0 pairs "NL" with the first title.
            string[] englishBasedCodes = { "NL", "HU", "RO", "BG", "HR", "DA", "FI", "EL", "PT", "SV", "ET", "LV", "LT", "SL", "MT", "GA" };
            string[] englishBasedTitles = { "Kruiswoordraadsels", "Keresztrejtvény", "Rebusuri", "Кръстословици", "Križaljke", "Krydsord", "Ristikot", "Σταυρόλεξα", "Palavras Cruzadas", "Korsord", "Ristsõnad", "Krustvārdu mīklas", "Kryžiažodžiai", "Križanke", "Tisliba", "Crochfhocail" };

            // Each pass builds a new object instead of reusing en, so each code can carry its own
            // AppTitle while every other field holds the same string references as the English
            // set. For example, at i = 0 the object stored under "NL" gets the first title as
            // AppTitle and en.Login, "Sign In", as Login.
            for (int i = 0; i < englishBasedCodes.Length; i++)
            {
                // Fields are copied one by one when the object is built, so a later assignment to
                // a field of en does not reach these objects. A field added to DesktopUiStrings
                // and not listed in this initializer stays null for all sixteen codes.
                DesktopUiStrings specific = new DesktopUiStrings
                {
                    AppTitle = englishBasedTitles[i],
                    LanguageLabel = en.LanguageLabel,
                    DifficultyLabel = en.DifficultyLabel,
                    Across = en.Across,
                    Down = en.Down,
                    CheckErrors = en.CheckErrors,
                    HideErrors = en.HideErrors,
                    Unlock = en.Unlock,
                    DirectionAcross = en.DirectionAcross,
                    DirectionDown = en.DirectionDown,
                    MessagesAndFriends = en.MessagesAndFriends,
                    SupportAndTickets = en.SupportAndTickets,
                    Leaderboard = en.Leaderboard,
                    Profile = en.Profile,
                    Gdpr = en.Gdpr,
                    ResumeLast = en.ResumeLast,
                    Login = en.Login,
                    Logout = en.Logout,
                    Close = en.Close,
                    DiffChildren = en.DiffChildren,
                    DiffEasy = en.DiffEasy,
                    DiffMedium = en.DiffMedium,
                    DiffHard = en.DiffHard,
                    SolvedMessage = en.SolvedMessage,
                    TrialNotice = en.TrialNotice,
                    EmbedWidget = en.EmbedWidget,
                    DeleteTicket = en.DeleteTicket,
                    DeleteMessage = en.DeleteMessage,
                    ClearMessages = en.ClearMessages
                };
                // The indexer overwrites instead of throwing, so a code repeated in the array, or
                // one equal to a key registered above when case is ignored, would silently replace
                // the earlier entry. None of the current codes collides with another.
                map[englishBasedCodes[i]] = specific;
            }
        }

        /// <summary>
        /// Looks up the code without regard to case and returns the stored object, not a copy. An
        /// unlisted code such as "JA" gets the English set. A null lang makes ContainsKey throw
        /// ArgumentNullException instead of falling back.
        /// </summary>
        public static DesktopUiStrings Get(string lang)
        {
            // The ContainsKey check comes first because the indexer would throw
            // KeyNotFoundException for a code that is not in the table.
            if (map.ContainsKey(lang)) return map[lang];
            // Relies on the static constructor having stored an "EN" entry; without it, every
            // unlisted code would make this line throw KeyNotFoundException.
            return map["EN"];
        }
    }
}
