// Stand-in for the YG plugin (YG): the language, the player's saves kept in a JSON file per client, and the ad calls.
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace YG
{
    public static class YG2
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };
        static SavesYG _saves;

        /// <summary>"en" unless the host sets "ru".</summary>
        public static string lang = "en";
        /// <summary>The host sets a file per client before the saves are first read.</summary>
        public static string SavePath = Path.Combine(Path.GetTempPath(), "yg2-saves.json");

        public static SavesYG saves => _saves ??= File.Exists(SavePath) ? JsonSerializer.Deserialize<SavesYG>(File.ReadAllText(SavePath), Json) : new SavesYG();

        public static void SaveProgress()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(SavePath)));
            File.WriteAllText(SavePath, JsonSerializer.Serialize(saves, Json));
        }

        public static void InterstitialAdvShow() => Debug.Log("[YG2] An interstitial ad would show here");
    }

    /// <summary>The fields the game saves; the defaults are those the game's settings start from.</summary>
    public class SavesYG
    {
        public string nickname = "";
        public int PlayerLevel;
        public int PlayerXP;
        public int PlayerLastScore;
        public bool TelegramClicked;
        public float musicVolume = .5f;
        public float soundVolume = 1f;
        public float mouseSensitivity = 1f;
        public string usedPromoCodes = "";
    }
}
