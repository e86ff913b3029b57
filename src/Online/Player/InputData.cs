namespace Online.Player
{
    /// <summary>
    /// Weapon slot keys pressed in one frame.
    /// </summary>
    public struct InputData
    {
        public bool IsKey1;
        public bool IsKey2;
        public bool IsKey3;
    }
}
