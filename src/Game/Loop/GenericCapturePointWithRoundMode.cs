/*
 * Capture-point round mode with a synchronized timer, _timerToWin.
 */
using FishNet.Object.Synchronizing;

namespace Game.Loop
{
    public class GenericCapturePointWithRoundMode : GenericCapturePointMode
    {
        public readonly SyncTimer _timerToWin = new SyncTimer();
    }
}
