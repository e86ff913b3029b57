/*
 * Asset grouping the particle systems for a weapon's hit, muzzle, bullet and hit decal. Each is
 * set in the inspector and exposed read-only.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WeaponParticleConfig", menuName = "Weapon/WeaponParticleConfig")]
public sealed class WeaponParticleConfig : ScriptableObject
{
    [SerializeField] private ParticleSystem _hit;
    [SerializeField] private ParticleSystem _muzzle;
    [SerializeField] private ParticleSystem _bullet;
    [SerializeField] private ParticleSystem _hitDecal;

    public ParticleSystem Hit => _hit;
    public ParticleSystem Muzzle => _muzzle;
    public ParticleSystem Bullet => _bullet;
    public ParticleSystem HitDecal => _hitDecal;
}
