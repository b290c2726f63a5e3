/*
 * Four property bags for support tickets, contacts, chat messages and leaderboard rows, with no
 * logic or validation, so strings start null and numbers and flags start at their defaults. A
 * ticket's IsClosed and IsArchived are independent flags, and a leaderboard entry's Rank is stored
 * as given, not worked out from Score.
 */
using System;

namespace KrizovkyDesktop
{
    public class DesktopSupportTicket
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public string ReplyMethod { get; set; }
        public bool IsClosed { get; set; }
        public bool IsArchived { get; set; }
        public string AdminReply { get; set; }
    }

    public class DesktopContactFriend
    {
        public string Email { get; set; }
        public string Name { get; set; }
        public string Network { get; set; }
        public bool IsOnline { get; set; }
    }

    public class DesktopChatMessage
    {
        public string Sender { get; set; }
        public string Recipient { get; set; }
        public string Text { get; set; }
        public DateTime Time { get; set; }
    }

    public class DesktopLeaderboardEntry
    {
        public int Rank { get; set; }
        public string Name { get; set; }
        public string Network { get; set; }
        public int SolvedCount { get; set; }
        public int Score { get; set; }
    }
}
