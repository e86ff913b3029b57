/*
 * Two overlap shapes; Box, being the first value, is the default.
 */
namespace Game.Weapons
{
    public enum OverlapType
    {
        Box,
        Sphere
    }
}
