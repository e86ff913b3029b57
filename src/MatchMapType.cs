/// <summary>
/// Match maps, sent as one byte; None = 0 means no map.
/// </summary>
public enum MatchMapType : byte
{
    None = 0,
    Terminal = 1,
    Building = 2,
    Trampolines = 3,
    Arena_1 = 4,
    Arena_2 = 5,
    Arena_3 = 6,
}
