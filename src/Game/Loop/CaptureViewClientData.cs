namespace Game.Loop
{
    /// <summary>
    /// What the local client's capture-point note shows for one point.
    /// </summary>
    public struct CaptureViewClientData
    {
        public int Index;
        public bool NeedShow;
        public bool ItsMyPoint;
        public bool IsBlocked;
        public CapturePoint CapturePoint;
    }
}
