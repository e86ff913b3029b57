/*
 * Two dispose choices; OnTargetCollision is the first, so it is the default.
 */
namespace Game.Weapons.Projectile
{
    public enum ProjectileDisposeType
    {
        OnTargetCollision,
        OnAnyCollision
    }
}
