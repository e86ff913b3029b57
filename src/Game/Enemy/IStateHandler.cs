/*
 * Reports whether movement and attacks are allowed, and sets jumping and velocity.
 */
namespace Game.Enemy
{
    public interface IStateHandler
    {
        bool CanMove { get; }
        bool CanAttack { get; }
        void SetCanJump(bool value);
        void SetVelocity(float persent);
    }
}
