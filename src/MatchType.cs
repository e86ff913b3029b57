/// <summary>
/// Match modes, sent as one byte; None = 0 means no mode.
/// </summary>
public enum MatchType : byte
{
    None = 0,
    Free = 1,
    FlagCapture = 2,
    PointCapture = 3,
    HoldThePoint = 4,
    DeathMatch = 5,
}
