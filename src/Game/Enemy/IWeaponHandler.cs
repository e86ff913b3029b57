/*
 * Reports whether ammo is full and adds an ammo amount for a network connection.
 */
using FishNet.Connection;

namespace Game.Enemy
{
    public interface IWeaponHandler
    {
        bool IsFullAmmo();
        void OnlyServer_AddAmmo(NetworkConnection conn, int ammoPersent);
    }
}
