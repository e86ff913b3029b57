/*
 * Drives an in-match HUD: team colors, the match timer panels, the hill-capture bar, the round
 * markers, and two lists of player views. One list holds the local player's team and the other
 * holds everyone else. After Subscribe, game-loop timer events go to UpdateTimer, which picks one
 * timer panel by match type, and capture stats go to the nested hill view. Outside calls create,
 * move, recolor and destroy player views, keyed by network connection. The local team is read from
 * InterfaceManager on each call, so left/right and mine/enemy placement depends on it at that
 * moment. Unsubscribe detaches the handlers and destroys every player view.
 */
using Game;
using Game.Loop;
using UnityEngine;
using UnityEngine.UI;
using FishNet.Connection;
using System.Collections.Generic;
using System.Linq;

namespace General.Interface
{
    public class PlayerViewManager : MonoBehaviour
    {
        /// <summary>
        /// The round view is exposed through Round so other code can enable it and update the round
        /// markers.
        /// </summary>
        [SerializeField] private RoundView _roundView;

        /// <summary>
        /// These are the parents for spawned player views; every method that adds or moves a view
        /// keeps its list membership and its parent in step.
        /// </summary>
        [SerializeField] private Transform _parentSetMyTeam;
        [SerializeField] private Transform _parentSetEnemyTeam;
        
        /// <summary>
        /// Timers is a plain serializable class, so Unity never calls its OnEnable; the manager's
        /// OnEnable forwards the call to hide all timer panels.
        /// </summary>
        [SerializeField] private Timers _timers;

        [SerializeField] private GameObject _prefab;
        
        [SerializeField] private Interface_KingOfTheHill _interfaceKingOfTheHill;

        [SerializeField] private Image _imageLeft;
        [SerializeField] private Image _imageRight;
        
        /// <summary>
        /// Both lists hold views keyed by NetworkConnection, and SpawnPlayerView keeps each
        /// connection in at most one of them.
        /// </summary>
        private List<PlayerViewCollector> _playerMyTeam = new List<PlayerViewCollector>();
        private List<PlayerViewCollector> _playerEnemyTeam = new List<PlayerViewCollector>();

        public RoundView Round => _roundView;

        /// <summary>
        /// The left image takes the local team's color and the right image the other team's;
        /// TeamType.None leaves both colors unchanged.
        /// </summary>
        public void SetTeam(TeamType team)
        {
            if (team == TeamType.Blue)
            {
                _imageLeft.color = GeneralFunc.Instance.Const.ColorBlueTeam;
                _imageRight.color = GeneralFunc.Instance.Const.ColorRedTeam;
            }
            else if(team == TeamType.Red)
            {
                _imageLeft.color = GeneralFunc.Instance.Const.ColorRedTeam;
                _imageRight.color = GeneralFunc.Instance.Const.ColorBlueTeam;
            }
        }
        
        #region Initialization

        private void OnEnable()
        {
            _timers.OnEnable();
        }

       #endregion

       #region Subscribe / Unsubscribe

       /// <summary>
       /// Call this once the game-loop timer exists; if it is missing, only an error is logged and
       /// no events will arrive. Pair each call with Unsubscribe so handlers are not added twice.
       /// </summary>
       public void Subscribe()
       {
           if (GameLoop_Timer.Instance != null)
           {
               GameLoop_Timer.Instance.OnTimerChangeEvent += UpdateTimer;
               GameLoop_Timer.Instance.OnPrepareStartEvent += OnPrepareStart;
               GameLoop_Timer.Instance.OnKingOfTheHillStatsChangeEvent += UpdateKingOfTheHillStats;
           }
           else { Debug.LogError("GameLoop_Timer.Instance is null"); }
       }

       /// <summary>
       /// Removing handlers and resetting the round view depend on the timer instance, but
       /// ClearAllPlayers runs in either case, so every player view is destroyed even when the
       /// timer is gone.
       /// </summary>
       public void Unsubscribe()
       {
           if (GameLoop_Timer.Instance != null)
           {
               GameLoop_Timer.Instance.OnTimerChangeEvent -= UpdateTimer;
               GameLoop_Timer.Instance.OnPrepareStartEvent -= OnPrepareStart;
               GameLoop_Timer.Instance.OnKingOfTheHillStatsChangeEvent -= UpdateKingOfTheHillStats;
               
               _roundView.OnUnsubscribe();
           }

           ClearAllPlayers();
       }

       #endregion

       #region KingOfTheHillStats

       private void UpdateKingOfTheHillStats(CaptureData data)
       {
           _interfaceKingOfTheHill.UpdateStats(data);
       }
       
       #endregion

       #region OnChangeGameState
       
       private void OnPrepareStart()
       {
           Debug.LogWarning("OnStartPrepare");
       }

       /// <summary>
       /// Swaps the two sides. Every enemy view moves to my team, every my-team view except the one
       /// for connection moves to the enemy side, and that one is appended last to my team.
       /// Example: my team [A, P], enemy [B, C] and connection P give my team [B, C, P] and enemy
       /// [A]. Each moved view gets Set again with its own data to refresh it.
       /// </summary>
       public void OnPlayerTeamChanged(NetworkConnection connection)
       {
           // Copies are taken first because both lists are cleared before being refilled.
           List<PlayerViewCollector> playerMyTeamCopy = new List<PlayerViewCollector>();
           List<PlayerViewCollector> playerEnemyTeamCopy = new List<PlayerViewCollector>();
           PlayerViewCollector copyMyPlayer = null;
           
           for (int i = 0; i < _playerMyTeam.Count; i++)
           {
               if (_playerMyTeam[i].Connection != connection)
               {
                   playerMyTeamCopy.Add(_playerMyTeam[i]);
               }
               else
               {
                   copyMyPlayer = _playerMyTeam[i];
               }
           }
           
           for (int i = 0; i < _playerEnemyTeam.Count; i++)
           {
               playerEnemyTeamCopy.Add(_playerEnemyTeam[i]);
           }
           
           _playerMyTeam.Clear();
           _playerEnemyTeam.Clear();

           var myTeam = InterfaceManager.Instance.Character.Info.TeamType;
           
           for (int i = 0; i < playerEnemyTeamCopy.Count; i++)
           {
               var player = playerEnemyTeamCopy[i];
               _playerMyTeam.Add(player);
               player.transform.SetParent(_parentSetMyTeam);
               player.Set(player.Connection,player.IndexCharacter, player.TeamType);
               // SetParent keeps the world scale by default, so the local scale is reset to one
               // after each move.
               player.transform.localScale = Vector3.one;
           }
           
           for (int i = 0; i < playerMyTeamCopy.Count; i++)
           {
               var player = playerMyTeamCopy[i];
               _playerEnemyTeam.Add(player);
               player.transform.SetParent(_parentSetEnemyTeam);
               player.Set(player.Connection,player.IndexCharacter, player.TeamType);
               player.transform.localScale = Vector3.one;
           }

           if (copyMyPlayer != null)
           {
               _playerMyTeam.Add(copyMyPlayer);
               copyMyPlayer.transform.SetParent(_parentSetMyTeam);
               // Unlike the other moved views, this one gets the local character's team type
               // instead of its stored one.
               copyMyPlayer.Set(copyMyPlayer.Connection, copyMyPlayer.IndexCharacter, InterfaceManager.Instance.Character.Info.TeamType);
               copyMyPlayer.transform.localScale = Vector3.one;
           }
       }

       #endregion
       
       /// <summary>
       /// The preparation countdown comes first: any positive TimePrepare shows only that panel and
       /// returns. Otherwise the current map's match type picks the panel, and types without a
       /// case, such as FlagCapture, leave the panels as they were. Nothing updates until map info
       /// is available.
       /// </summary>
       private void UpdateTimer(TimerData timerData)
       {
           if (GameLoopManager.Instance != null && GameLoopManager.Instance.GetCurrentMapInfo() != null)
           {
               if (timerData.TimePrepare > 0)
               {
                   _timers.UpdatePrepare(timerData.TimePrepare);
                   return;
               }
               
               switch (GameLoopManager.Instance?.GetCurrentMapInfo().MatchTypeInfo)
               {
                   case MatchType.Free:
                       _timers.UpdateFree(timerData.TimeFree);
                       break;
                   case MatchType.HoldThePoint:
                       _timers.UpdateKingOfTheHill(timerData.TimeKingOfTheHillBlue, timerData.TimeKingOfTheHillYellow);
                       break;
                   case MatchType.PointCapture:
                       _timers.UpdateMultiCapture(timerData.TimeMultiCapture);
                       break;
                   case MatchType.DeathMatch:
                       _timers.UpdateDeathmatch(timerData.CountKillDeathmatchBlue, timerData.CountKillDeathmatchRed, timerData.MaxKillDeathmatch);
                       break;
               }
           }
       }

       /// <summary>
       /// Rejects invalid connections, client id -1, and connections that already have a view in
       /// either list, so repeated spawn calls for one player are ignored.
       /// </summary>
       public void SpawnPlayerView(NetworkConnection connection, int indexCharacter, TeamType teamNewPlayer)
        {
            if (!connection.IsValid())
            {
                Debug.LogError($"Player with connection {connection.ClientId} is not valid");  
                return;
            }

            if (connection.ClientId == -1)
            {
                Debug.LogError($"Player with connection {connection.ClientId} is not valid because ClientId is -1");  
                return;
            }

            bool isPlayerAlreadyInTeam = _playerMyTeam.Any(x => x.Connection == connection) ||
                                         _playerEnemyTeam.Any(x => x.Connection == connection);

            if (isPlayerAlreadyInTeam)
                return;

            TeamType teamMyPlayer = InterfaceManager.Instance.Character.Info.TeamType;
            
            // A player with TeamType.None goes to the enemy list, even when the local team is None
            // too.
            bool isPlayerMyTeam = teamNewPlayer == teamMyPlayer && teamNewPlayer != TeamType.None;
            
            var playerInstance = Instantiate(_prefab);
            var playerCollector = playerInstance.GetComponent<PlayerViewCollector>();
            playerCollector.Set(connection, indexCharacter, teamNewPlayer);
            
            if(isPlayerMyTeam)
            {
                playerInstance.transform.SetParent(_parentSetMyTeam);
                _playerMyTeam.Add(playerCollector);
            }
            else
            {
                playerInstance.transform.SetParent(_parentSetEnemyTeam);
                _playerEnemyTeam.Add(playerCollector);
            }
            
            // SetParent keeps the world scale by default, so the local scale is reset to one to
            // fit the view to its new parent.
            playerInstance.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Removes and destroys the view for connection in both lists; Destroy takes effect later
        /// in the frame, while the list entry is removed at once.
        /// </summary>
        public void DespawnPlayerView(NetworkConnection connection)
        {
            for (int i = 0; i < _playerMyTeam.Count; i++)
            {
                if(_playerMyTeam[i].Connection == connection)
                {
                    Destroy(_playerMyTeam[i].gameObject);
                    _playerMyTeam.RemoveAt(i);
                }
            }
            
            for (int i = 0; i < _playerEnemyTeam.Count; i++)
            {
                if(_playerEnemyTeam[i].Connection == connection)
                {
                    Destroy(_playerEnemyTeam[i].gameObject);
                    _playerEnemyTeam.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Only a Blue team sets a color, and only on the left image; other team types change
        /// nothing.
        /// </summary>
        public void OnPlayerTeamChanged(NetworkConnection connection, TeamType teamType)
        {
            if(teamType == TeamType.Blue)
            {
                _imageLeft.color = GeneralFunc.Instance.Const.ColorBlueTeam;
            }
        }

        /// <summary>
        /// Only my-team views are searched, so a connection on the enemy side or without a view is
        /// ignored.
        /// </summary>
        public void ChangeIndexCharacter(NetworkConnection connection, int index)
        {
            PlayerViewCollector player = _playerMyTeam.FirstOrDefault(x => x.Connection == connection);
            
            if (player != null)
            {
                player.SetIndexCharacter(index);
            }
        }

        /// <summary>
        /// Uses the same lookup as ChangeIndexCharacter, so only views on the local team get a
        /// preview color.
        /// </summary>
        public void ChangeColorPreview(NetworkConnection connection, Color color)
        {
            var player = _playerMyTeam.FirstOrDefault(x => x.Connection == connection);
            
            if (player != null)
            {
                player.ChangeColorPreview(color);
            }
        }

        #region Clear
        
        /// <summary>
        /// The null checks skip views whose objects are already destroyed, since destroyed Unity
        /// objects compare equal to null; both lists are emptied afterwards either way.
        /// </summary>
        public void ClearAllPlayers()
        {
            foreach (var player in _playerMyTeam)
            {
                if (player != null)
                {
                    Destroy(player.gameObject);
                }
            }

            foreach (var player in _playerEnemyTeam)
            {
                if (player != null)
                {
                    Destroy(player.gameObject);
                }
            }
            
            _playerMyTeam.Clear();
            _playerEnemyTeam.Clear();
        }
        #endregion

        #region Timer

        /// <summary>
        /// Shows one timer panel at a time: each Update method sets its own canvas alpha to 1 and
        /// all others to 0 before writing its text.
        /// </summary>
        [System.Serializable]
        private class Timers
        {
            [SerializeField] private CanvasGroup _canvasGroupPrepare;
            [SerializeField] private Text _textTimerPrepare;
            
            [SerializeField] private CanvasGroup _canvasGroupFree;
            [SerializeField] private Text _textTimerFree;
            
            [SerializeField] private CanvasGroup _canvasGroupKingOfTheHill;
            [SerializeField] private Text _textTimerKingOfTheHillBlue;
            [SerializeField] private Text _textTimerKingOfTheHillYellow;
            
            [SerializeField] private CanvasGroup _canvasGroupMultiCapture;
            [SerializeField] private Text _timerMultiCapture;
            
            [SerializeField] private CanvasGroup _canvasGroupDeathmatch;
            [SerializeField] private Text _textLeftDeathmatch;
            [SerializeField] private Text _textRightDeathmatch;

            public void OnEnable()
            {
                _canvasGroupFree.alpha = 0;
                _canvasGroupPrepare.alpha = 0;
                _canvasGroupKingOfTheHill.alpha = 0;
                _canvasGroupMultiCapture.alpha = 0;
                _canvasGroupDeathmatch.alpha = 0;
            }

            public void UpdatePrepare(float time)
            {
                _canvasGroupPrepare.alpha = 1;
                
                _canvasGroupFree.alpha = 0;
                _canvasGroupKingOfTheHill.alpha = 0;
                _canvasGroupMultiCapture.alpha = 0;
                _canvasGroupDeathmatch.alpha = 0;
                
                UpdateTimer(_textTimerPrepare, time);
            }

            public void UpdateMultiCapture(float time)
            {
                _canvasGroupMultiCapture.alpha = 1;
                
                _canvasGroupPrepare.alpha = 0;
                _canvasGroupFree.alpha = 0;
                _canvasGroupKingOfTheHill.alpha = 0;
                _canvasGroupDeathmatch.alpha = 0;
                
                UpdateTimer(_timerMultiCapture, time);
            }
            
            public void UpdateFree(float time)
            {
                _canvasGroupPrepare.alpha = 0;
                
                _canvasGroupFree.alpha = 1;
                _canvasGroupKingOfTheHill.alpha = 0;
                _canvasGroupMultiCapture.alpha = 0;
                _canvasGroupDeathmatch.alpha = 0;
                
                UpdateTimer(_textTimerFree, time);
            }
            
            /// <summary>
            /// For a Blue local player, the Blue label shows the yellow time and the Yellow label
            /// the blue time; for Red, each label shows its own time. Other team types switch
            /// panels but leave the texts unchanged.
            /// </summary>
            public void UpdateKingOfTheHill(float timeBlue, float timeYellow)
            {
                _canvasGroupFree.alpha = 0;
                
                _canvasGroupKingOfTheHill.alpha = 1;
                _canvasGroupPrepare.alpha = 0;
                _canvasGroupMultiCapture.alpha = 0;
                _canvasGroupDeathmatch.alpha = 0;
                
                var teamType = InterfaceManager.Instance.Character.Info.TeamType;
                
                switch (teamType)
                {
                    case TeamType.Blue:
                    {
                        UpdateTimer(_textTimerKingOfTheHillBlue, timeYellow);
                        UpdateTimer(_textTimerKingOfTheHillYellow, timeBlue);
                        break;
                    }
                    case TeamType.Red:
                    {
                        UpdateTimer(_textTimerKingOfTheHillBlue, timeBlue);
                        UpdateTimer(_textTimerKingOfTheHillYellow, timeYellow);
                        break;
                    }
                }
            }

            /// <summary>
            /// The left text shows the local team's count and the right text the other team's, each
            /// as count/max, for example 7/20. TeamType.None leaves both texts as they were.
            /// </summary>
            public void UpdateDeathmatch(int countBlue, int countRed, int maxCount)
            {
                _canvasGroupDeathmatch.alpha = 1;
                
                _canvasGroupPrepare.alpha = 0;
                _canvasGroupFree.alpha = 0;
                _canvasGroupKingOfTheHill.alpha = 0;
                _canvasGroupMultiCapture.alpha = 0;
                
                var teamType = InterfaceManager.Instance.Character.Info.TeamType;
                
                switch (teamType)
                {
                    case TeamType.Blue:
                    {
                        _textLeftDeathmatch.text = $"{countBlue}/{maxCount}";
                        _textRightDeathmatch.text = $"{countRed}/{maxCount}";
                        break;
                    }
                    case TeamType.Red:
                    {
                        _textLeftDeathmatch.text = $"{countRed}/{maxCount}";
                        _textRightDeathmatch.text = $"{countBlue}/{maxCount}";
                        break;
                    }
                }
            }

            /// <summary>
            /// Splits seconds into hours, minutes and seconds, and shows hours only when at least
            /// one full hour remains. Example: 3725 gives 1, 2, 5 and "01:02:05"; 95.7 gives 0, 1,
            /// 35 and "01:35".
            /// </summary>
            private void UpdateTimer(Text text, float time)
            {
                int hours = Mathf.FloorToInt(time / 3600f);
                int minutes = Mathf.FloorToInt((time % 3600f) / 60f);
                int seconds = Mathf.FloorToInt(time % 60f);

                if (hours > 0)
                {
                    text.text = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
                }
                else
                {
                    text.text = string.Format("{0:00}:{1:00}", minutes, seconds);
                }
            }
        }

        /// <summary>
        /// Shows the hill state: the player count for each side once any stats arrive, and the
        /// capture bar only while capturing.
        /// </summary>
        [System.Serializable]
        public class Interface_KingOfTheHill
        {
            [SerializeField] private CanvasGroup _canvasGroupTextPlayers;
            [SerializeField] private Text _textCountPlayerBlue;
            [SerializeField] private Text _textCountPlayerYellow;
            [SerializeField] private Slider _sliderCapture;
            
            public void OnEnable()
            {
                _canvasGroupTextPlayers.alpha = 0;
                _sliderCapture.gameObject.SetActive(false);
            }

            public void Reset()
            {
                _canvasGroupTextPlayers.alpha = 0;
                _sliderCapture.gameObject.SetActive(false);
                _textCountPlayerBlue.text = "0";
                _textCountPlayerYellow.text = "0";
                _sliderCapture.value = 0;
            }

            /// <summary>
            /// Counts are written on every update, but the bar's value is only set while capturing,
            /// so a hidden bar keeps its last value.
            /// </summary>
            public void UpdateStats(CaptureData data)
            {
                if (data.IsCapturing)
                {
                    _sliderCapture.gameObject.SetActive(true);
                    // The bar value is a fraction from 0 to 1. For example, a progress of 3 of a
                    // maximum of 12 gives 0.25.
                    _sliderCapture.value = data.CaptureProgress / data.MaxTimeToCapture;
                }
                else
                {
                    _sliderCapture.gameObject.SetActive(false);
                }
                
                _canvasGroupTextPlayers.alpha = 1;
                _textCountPlayerBlue.text = data.PlayersInTriggerBlue.ToString();
                _textCountPlayerYellow.text = data.PlayersInTriggerYellow.ToString();
            }
        }

        #endregion
        
        #region Round

        /// <summary>
        /// Round markers: each side has an image array in which image i is shown once that side has
        /// won more than i rounds.
        /// </summary>
        [System.Serializable]
        public class RoundView
        {
            [SerializeField] private CanvasGroup _canvasGroup;
            [SerializeField] private Image[] _imageLeft;
            [SerializeField] private Image[] _imageRight;

            public void Enable()
            {
                _canvasGroup.alpha = 1;
            }
            
            public void Disable()
            {
                _canvasGroup.alpha = 0;
            }

            public void OnUnsubscribe()
            {
                Reset();
            }
            
            /// <summary>
            /// Reads only indices 0 and 1, so each array needs at least two images, and counts
            /// above two look the same as two. For a Blue local player the left side shows blue
            /// rounds; for Red it shows yellow rounds. Example: Blue with blue 1 and yellow 2 gives
            /// left [on, off] and right [on, on].
            /// </summary>
            public void UpdateRoundView(int countRoundBlue, int countRoundYellow)
            {
                _canvasGroup.alpha = 1;
                
                var teamType = InterfaceManager.Instance.Character.Info.TeamType;
                
                switch (teamType)
                {
                    case TeamType.Blue:
                    {
                        _imageLeft[0].enabled = countRoundBlue > 0;
                        _imageLeft[1].enabled = countRoundBlue > 1;
                        _imageRight[0].enabled = countRoundYellow > 0;
                        _imageRight[1].enabled = countRoundYellow > 1;
                        break;
                    }
                    case TeamType.Red:
                    {
                        _imageLeft[0].enabled = countRoundYellow > 0;
                        _imageLeft[1].enabled = countRoundYellow > 1;
                        _imageRight[0].enabled = countRoundBlue > 0;
                        _imageRight[1].enabled = countRoundBlue > 1;
                        break;
                    }
                }
            }
            
            /// <summary>
            /// Hides every marker in both arrays but leaves the canvas alpha as it is.
            /// </summary>
            public void Reset()
            {
                for (int i = 0; i < _imageLeft.Length; i++)
                {
                    _imageLeft[i].enabled = false;
                }
                
                for (int i = 0; i < _imageRight.Length; i++)
                {
                    _imageRight[i].enabled = false;
                }
            }
        }

        #endregion
    }
}
