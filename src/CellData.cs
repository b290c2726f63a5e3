/*
 * Plain data holders for a crossword: cells with a position, two characters, a blocked flag, an
 * emoji and a clue number; clues; and a puzzle that ties a grid to across and down clue lists.
 * Nothing here checks that Rows and Cols match the Grid's real size.
 */
namespace KrizovkyDesktop
{
    public class CellData
    {
        public int Row { get; set; }
        public int Col { get; set; }
        public char ExpectedChar { get; set; }
        public char UserChar { get; set; } = '\0';
        public bool IsBlack { get; set; }
        public string Emoji { get; set; }
        public int ClueNum { get; set; } = 0;
    }

    public class ClueItem
    {
        public int Number { get; set; }
        public string Text { get; set; }
        public string Answer { get; set; }
        public Direction Dir { get; set; }
    }

    public class PuzzleData
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Difficulty { get; set; }
        public string Theme { get; set; }
        public int Rows { get; set; }
        public int Cols { get; set; }
        public CellData[,] Grid { get; set; }
        
        /// <summary>
        /// Both clue lists start empty rather than null, so callers can add clues without creating
        /// the lists first.
        /// </summary>
        public System.Collections.Generic.List<ClueItem> CluesAcross { get; set; } = new System.Collections.Generic.List<ClueItem>();
        public System.Collections.Generic.List<ClueItem> CluesDown { get; set; } = new System.Collections.Generic.List<ClueItem>();
    }
}
