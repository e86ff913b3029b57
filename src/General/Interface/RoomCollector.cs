/*
 * Fills one row of a room list from a GameInfoPacket: name, map, match type, player count and
 * version. Map and mode labels are in Russian when YG2.lang is "ru" and in English otherwise. Init
 * must be called first to store the packet and hook up the join button, while UpdateGameInfo
 * refreshes the texts without touching the listener. Joining checks the local version against the
 * room's before starting the match.
 */
using MasterServerToolkit.MasterServer;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class RoomCollector : MonoBehaviour
    {
        [SerializeField] private Text _textName;
        [SerializeField] private Text _textNameMap;
        [SerializeField] private Text _textType;
        [SerializeField] private Text _textPlayers;
        [SerializeField] private Text _textVersion;
        [SerializeField] private Button _buttonJoin;

        public GameInfoPacket GameInfo { get; private set; }

        /// <summary>
        /// All join listeners are removed when the row is disabled, so a re-enabled row needs Init
        /// again for its button to respond.
        /// </summary>
        private void OnDisable()
        {
            _buttonJoin.onClick.RemoveAllListeners();
        }

        public void Init(GameInfoPacket gameInfo)
        {
            GameInfo = gameInfo;
            _buttonJoin.onClick.AddListener(OnButtonJoinClick);
            
            Set();
        }

        public void UpdateGameInfo(GameInfoPacket gameInfo)
        {
            GameInfo = gameInfo;
            Set();
        }

        private void Set()
        {
            _textName.text = GameInfo.Name;
            
            // Missing properties fall back to Terminal and Free, so a room without map or mode
            // data still shows a label.
            var mapType = GameInfo.Properties.AsEnum(Mst.Args.Names.MapName, MatchMapType.Terminal);
            var matchType = GameInfo.Properties.AsEnum(Mst.Args.Names.MatchType, MatchType.Free);

            var language = YG.YG2.lang;
            
            switch (mapType)
            {
                case MatchMapType.Terminal:
                    _textNameMap.text = language == "ru" ? "Терминал" : "Terminal";
                    break;
                case MatchMapType.Building:
                    _textNameMap.text = language == "ru" ? "Стройка" : "Building";
                    break;
                case MatchMapType.Trampolines:
                    _textNameMap.text = language == "ru" ? "Трамплины" : "Trampolines";
                    break;
                case MatchMapType.Arena_1:
                    _textNameMap.text = language == "ru" ? "Арена 1" : "Arena 1";
                    break;
                case MatchMapType.Arena_2:
                    _textNameMap.text = language == "ru" ? "Арена 2" : "Arena 2";
                    break;
                case MatchMapType.Arena_3:
                    _textNameMap.text = language == "ru" ? "Арена 3" : "Arena 3";
                    break;
            }

            switch (matchType)
            {
                case MatchType.Free:
                    _textType.text = language == "ru" ? "Свободный режим" : "Free";
                    break;
                case MatchType.FlagCapture:
                    _textType.text = language == "ru" ? "Захват флага" : "Flag Capture";
                    break;
                case MatchType.HoldThePoint:
                    _textType.text = language == "ru" ? "Царь горы" : "King of the Hill";
                    break;
                case MatchType.PointCapture:
                    _textType.text = language == "ru" ? "Захват точек" : "Point Capture";
                    break;
                case MatchType.DeathMatch:
                    _textType.text = language == "ru" ? "Бойня" : "Death Match";
                    break;
            }
            
            _textPlayers.text = $"{GameInfo.OnlinePlayers}/{GameInfo.MaxPlayers}";
            // A missing version shows as an empty string.
            _textVersion.text = GameInfo.Properties.AsString(Mst.Args.Names.Version) ?? "";
            
            // The join button is hidden only when the online count equals the maximum.
            bool isMaxPlayers = GameInfo.OnlinePlayers == GameInfo.MaxPlayers;
            
            _buttonJoin.gameObject.SetActive(!isMaxPlayers);
        }

        private void OnButtonJoinClick()
        {
            // A version mismatch shows an error popup and returns, so no match is started.
            if (InterfaceManager.Instance.Version != GameInfo.Properties.AsString(Mst.Args.Names.Version))
            {
                InterfaceManager.Instance.ErrorPopup.ShowError(ErrorPopupData.ErrorType.VersionMismatch);
                return;
            }
            // Interface events but the access-denied handler are unsubscribed before the match
            // starts, and the loading screen is shown after it.
            InterfaceManager.Instance.Unsubscribe();
            MasterServerToolkit.Bridges.MatchmakingBehaviour.Instance.StartMatch(GameInfo);
            InterfaceManager.Instance.Load.Enable();
        }
    }
}
