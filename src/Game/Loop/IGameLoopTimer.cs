/*
 * Declares no members, so implementing it requires no methods or properties.
 */
namespace Game.Loop
{
    public interface IGameLoopTimer
    {
    }
}
