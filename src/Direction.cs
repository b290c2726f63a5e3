namespace KrizovkyDesktop
{
    /// <summary>
    /// The way a clue runs and the way focus moves after a letter is typed.
    /// </summary>
    public enum Direction
    {
        Across,
        Down
    }
}
