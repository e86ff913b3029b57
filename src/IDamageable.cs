/// <summary>
/// Contract for anything that can receive a hit described by DamageData.
/// </summary>
public interface IDamageable
{
    void ApplyDamage(DamageData damageData);
}
