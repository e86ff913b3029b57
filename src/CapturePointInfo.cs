/*
 * Snapshot of one capture point's state, sent over the network as its fields in declaration order
 * with no null flag.
 */
using General;

[System.Serializable]
public struct CapturePointInfo
{
    public TeamType controllingTeam;
    public TeamType capturingTeam;
    public float captureProgress;
    public float maxTimeToCapture;
    public bool isCapturing;
    public int bluePlayersInPoint;
    public int yellowPlayersInPoint;
    public bool isBlocked;
}
