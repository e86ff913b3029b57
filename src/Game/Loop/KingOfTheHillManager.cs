/*
 * Runs King of the Hill on one capture point. Each team has a countdown that starts at _timeToWin
 * and drains only while that team controls the point. The first countdown to reach zero wins the
 * round through OnTeamWin. The server drains timers in Update only while the game is not ended,
 * ticking is on, and neither the preparation phase nor map voting is active. Every server frame it
 * sends the timers and capture data to clients for the UI. Timers reset to _timeToWin at game
 * start, before the round wait and on round end, and the point resets after the wait and at game
 * end.
 */
using FishNet;
using FishNet.CodeGenerating;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using General;
using General.Interface;
using MasterServerToolkit.Networking;
using UnityEngine;

namespace Game.Loop
{
    public class KingOfTheHillManager : GenericCapturePointWithRoundMode
    {
        [SerializeField] private float _timeToWin;
        [SerializeField] private CapturePoint _capturePoint;

        [AllowMutableSyncType, SerializeField]
        public SyncVar<float> _timerToBlue = new SyncVar<float>();
        [AllowMutableSyncType, SerializeField]
        public SyncVar<float> _timerToYellow = new SyncVar<float>();

        protected override void Setup()
        {
            // If no point is assigned, the first CapturePoint among the children is used.
            if (_capturePoint == null)
            {
                _capturePoint = GetComponentInChildren<CapturePoint>();
            }
        
            // A round count of zero or less would end the game on the first win, so it falls back
            // to 2.
            if (_countRound <= 0)
            {
                _countRound = 2;
                Debug.Log($"KingOfTheHillManager: Установлено количество раундов по умолчанию: {_countRound}");
            }
        }

        protected override void InitializePoints()
        {
            if (_capturePoint != null)
            {
                _capturePoint.InitializePoint(0);
            }
        }
        
        public override void OnBeforeStart()
        {
            base.OnBeforeStart();
            
            Interface_Mode_KingOfTheHill.Instance.Enable();
            Interface_Mode_KingOfTheHill.Instance.Observer_ResetCapturePoint();
        }

        protected override void OnStartGame()
        {
            // Both countdowns start full.
            _timerToBlue.Value = _timeToWin;
            _timerToYellow.Value = _timeToWin;
            
            // Ticking is turned on 0.1 seconds later. base.OnStartGame runs right away and clears
            // _gameEnded.
            MstTimer.WaitForSeconds(0.1f, () => 
            {
                _canTick = true;

                Debug.Log($"Игра началась! Таймеры инициализированы: Blue={_timerToBlue.Value}, Yellow={_timerToYellow.Value}");
            });

            base.OnStartGame();
        }

        protected override void OnEndGame()
        {
            base.OnEndGame();
        
            Interface_Mode_KingOfTheHill.Instance.Disable();
            Interface_Mode_KingOfTheHill.Instance.Observer_ResetCapturePoint();
            
            _timerToBlue.Value = 0f;
            _timerToYellow.Value = 0f;
            
            if (_capturePoint != null)
            {
                _capturePoint.ResetPoint();
            }
        }

        private void Update()
        {
            if (IsServerInitialized)
            {
                // Both the end flag and the tick flag must allow ticking.
                bool canTick = !_gameEnded && _canTick;

                if (!GameLoop_Timer.Instance.IsPrepare.Value && !MatchViewVoteManager.Instance.MapVoteState.Value && canTick)
                {
                    UpdateWinTimers();
                }
                
                // Only the two win timers carry data, and the other TimerData fields are zero.
                TimerData timerData = new TimerData(0, 0, _timerToBlue.Value, _timerToYellow.Value, 0, 0, 0, 0);
                CaptureData captureData = _capturePoint.GetCaptureData();

                Observer_OnTick(timerData, captureData);
            }
        }

        protected override void OnRoundEnd()
        {
            _timerToBlue.Value = _timeToWin;
            _timerToYellow.Value = _timeToWin;
        }

        #region KingOfTheHill Mode

        private void UpdateWinTimers()
        {
            if (_capturePoint == null) return;

            // The same guards as in Update are repeated here.
            if (_gameEnded || !_canTick) return; 
            
            // Only Blue or Red control drains a timer, and any other controlling value drains
            // nothing.
            switch (_capturePoint.ControllingTeam.Value)
            {
                case TeamType.Blue:
                    if (_timerToBlue.Value > 0)
                    {
                        // Clamping keeps the timer within 0 to _timeToWin. For example, 0.01 left
                        // with deltaTime 0.016 becomes 0, not -0.006.
                        _timerToBlue.Value = Mathf.Clamp(_timerToBlue.Value - Time.deltaTime, 0, _timeToWin);
                    }
                    break;
            
                case TeamType.Red:
                    if (_timerToYellow.Value > 0)
                    {
                        _timerToYellow.Value = Mathf.Clamp(_timerToYellow.Value - Time.deltaTime, 0, _timeToWin);
                    }
                    break;
            }
            
            // Blue wins when its timer reaches zero while Red's is still positive, and Red wins in
            // the reverse case. If both are zero, the controlling team wins, and anything other
            // than Blue counts as Red. OnTeamWin then resets both timers through
            // OnBeforeRoundWait.
            if (_timerToBlue.Value <= 0 && _timerToYellow.Value > 0)
            {
                OnTeamWin(TeamType.Blue);
            }
            else if (_timerToYellow.Value <= 0 && _timerToBlue.Value > 0)
            {
                OnTeamWin(TeamType.Red);
            }
            else if (_timerToBlue.Value <= 0 && _timerToYellow.Value <= 0)
            {
                TeamType winner = _capturePoint.ControllingTeam.Value == TeamType.Blue ? TeamType.Blue : TeamType.Red;
                OnTeamWin(winner);
            }
        }

        #endregion

        [ObserversRpc(ExcludeServer = true)]
        private void Observer_OnTick(TimerData timerData, CaptureData captureData)
        {
            if (GameLoop_Timer.Instance != null)
            {
                // The UI is updated only when a GameLoop_Timer exists on the client.
                Interface_Mode_KingOfTheHill.Instance.UpdateInterface(captureData);
                GameLoop_Timer.Instance.UpdateGameLoopTimer(timerData);
                GameLoop_Timer.Instance.UpdateKingOfTheHillStats(captureData);
            }
        }
        
        protected override void OnBeforeRoundWait()
        {
            base.OnBeforeRoundWait();
            
            // Refills both countdowns as soon as a round is won, before the wait.
            _timerToBlue.Value = _timeToWin;
            _timerToYellow.Value = _timeToWin;
        }

        protected override void OnAfterRoundWait()
        {
            if (Interface_Mode_KingOfTheHill.Instance != null)
            {
                // After the wait, the client display of the point and the point itself are reset
                // for the next round.
                Interface_Mode_KingOfTheHill.Instance.Observer_ResetCapturePoint();
            }
            
            _capturePoint.ResetPoint();
        }
    }
}
