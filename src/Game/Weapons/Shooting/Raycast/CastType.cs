/*
 * Two cast shapes, ray and box; Ray, being first, is the default.
 */
namespace Game.Weapons.Shooting.Raycast
{
    public enum CastType
    {
        Ray,
        Box
    }
}
