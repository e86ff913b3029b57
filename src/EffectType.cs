/// <summary>
/// Effect kinds; None is first, so the default value means no effect.
/// </summary>
public enum EffectType
{
    None,
    Burning,
    Poisoning
}
