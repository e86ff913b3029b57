/*
 * The two pickup kinds; the room scene places one of each on each team's side.
 */
namespace Game.Items
{
    public enum PickupItemType
    {
        Health,
        Ammo
    }
}
