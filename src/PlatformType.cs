/// <summary>
/// Platforms told apart at runtime; Editor is member 0, the default.
/// </summary>
public enum PlatformType
{
    Editor,
    WebGL,
    CrazyGames,
    YandexGames,
    Android,
    iOS,
}
