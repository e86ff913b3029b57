namespace Game.Weapons.Shooting.Raycast
{
    /// <summary>
    /// Mono stops at the first hit; Multi takes every hit along the cast.
    /// </summary>
    public enum RaycastType
    {
        Mono,
        Multi
    }
}
