/*
 * Holds one error popup entry, pairing an error kind with English and Russian text. It is
 * serializable so entries can be filled in from the Unity inspector. It returns the Russian text
 * only when the YG2 language is "ru" and the English text for every other language.
 */
using UnityEngine;

namespace General.Interface
{
    [System.Serializable]
    public class ErrorPopupData
    {
        [field: SerializeField] public ErrorType Type { get; set; }
        [field: SerializeField] public string EnglishText { get; set; }
        [field: SerializeField] public string RussianText { get; set; }

        public ErrorPopupData(ErrorType type, string englishText, string russianText)
        {
            Type = type;
            EnglishText = englishText;
            RussianText = russianText;
        }
        
        public string GetLocalizedText()
        {
            return YG.YG2.lang == "ru" ? RussianText : EnglishText;
        }
        
        public enum ErrorType
        {
            VersionMismatch,
            UnknownError,
            RoomStartFailed,
            MatchTypeNotSelected,
            MapNotSelected,
            PlayersCountNotSelected,
            ThereAreNoFreeRooms
        }
    }
}
