/*
 * Declares no named values, so any value of it is an unnamed number.
 */
namespace Game.Weapons
{
    public enum DrawGizmosType
    {
    }
}
