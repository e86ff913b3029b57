/*
 * Damage-over-time effect whose only addition is setting its type to Burning.
 */
using UnityEngine;

public class EffectBurning : EffectDamagable {
    public EffectBurning(int value, float duration) : base(value, duration) {
        _type = EffectType.Burning;
    }
}
