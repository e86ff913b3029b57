/*
 * Plain value snapshot of a capture zone's state: the holding team, how far a capture has
 * progressed and its time limits, which team is capturing, how many players of each team stand
 * inside, and whether the capture is blocked.
 */
using General;

namespace Game.Loop
{
    public struct CaptureData
    {
        public TeamType ControllingTeam;
        public float CaptureProgress;
        public float MaxTimeToCapture;
        public float CaptureTime;
        public bool IsCapturing;
        public TeamType CapturingTeam;
        public int PlayersInTriggerBlue;
        public int PlayersInTriggerYellow;
        public bool IsBlocked;

        /// <summary>
        /// Copies each argument into its same-named field; as a struct, a CaptureData is passed by
        /// value, so a receiver's edits never reach the sender.
        /// </summary>
        public CaptureData(TeamType controllingTeam, float captureProgress, float maxTimeToCapture, float captureTime, bool isCapturing, TeamType capturingTeam, int playersInTriggerBlue, int playersInTriggerYellow, bool isBlocked)
        {
            ControllingTeam = controllingTeam;
            CaptureProgress = captureProgress;
            MaxTimeToCapture = maxTimeToCapture;
            CaptureTime = captureTime;
            IsCapturing = isCapturing;
            CapturingTeam = capturingTeam;
            PlayersInTriggerBlue = playersInTriggerBlue;
            PlayersInTriggerYellow = playersInTriggerYellow;
            IsBlocked = isBlocked;
        }
    }
}
