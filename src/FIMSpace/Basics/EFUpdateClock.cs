/*
 * Picks one of Unity's three update loops: Update, LateUpdate or FixedUpdate.
 */
namespace FIMSpace.Basics
{
    public enum EFUpdateClock
    {
        Update,
        LateUpdate,
        FixedUpdate,
    }
}
