namespace General
{
    /// <summary>
    /// Teams, sent as one byte; None = 0 means no team.
    /// </summary>
    public enum TeamType : byte
    {
        None,
        Blue,
        Red
    }
}
