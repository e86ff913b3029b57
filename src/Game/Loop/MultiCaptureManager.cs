/*
 * Runs a capture-the-points mode on the server. The Inspector's blue points, the center point and
 * the yellow points form one ordered line, and only the center starts open. Each capture unlocks
 * the next point toward the enemy end, relocks the one behind it, and adds time to the win timer.
 * Update sends every point's state to clients each frame and raises the synced scores. Holding
 * every point wins, and a timer that finishes with no such team ends in a draw. Round and game end
 * clear the line, so InitializePoints must run again before the next round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.CodeGenerating;
using FishNet.Object.Synchronizing;
using MasterServerToolkit.Networking;
using UnityEngine;
using FishNet.Object;
using General;
using General.Interface;

namespace Game.Loop
{
    /// <summary> Режим: Захват точек. Счета синхронизируются через SyncVar, UI и таймер через RPC </summary>
    public sealed class MultiCaptureManager : GenericCapturePointWithRoundMode
    {
        /// <summary>
        /// Seconds added to the remaining win time on each capture; with 35 s left and the default
        /// 10, the timer restarts at 45 s.
        /// </summary>
        [SerializeField] private float _timeToAddWhenPointCaptured = 10f;
        /// <summary>
        /// Reused buffer: CreateCapturePointInfos appends to it and returns this same list, and
        /// UpdateInterface empties it after sending.
        /// </summary>
        private List<CapturePointInfo> _capturePointInfos = new List<CapturePointInfo>();

        /// <summary>
        /// Highest number of points each side has held at once; UpdateScores only raises these, and
        /// the resets set them back to zero.
        /// </summary>
        [AllowMutableSyncType] [SerializeField] public SyncVar<int> _blueScore = new SyncVar<int>();
        [AllowMutableSyncType] [SerializeField] public SyncVar<int> _yellowScore = new SyncVar<int>();

      

        /// <summary>
        /// Each team's own points; the two arrays must be the same length or InitializePoints stops
        /// with an empty line.
        /// </summary>
        [SerializeField] private CapturePoint[] _blueTeamPoints;
        [SerializeField] private CapturePoint[] _yellowTeamPoints;
        [SerializeField] private CapturePoint _centerPoint;

        /// <summary>
        /// Ordered line used by all position logic: blue points, then center, then yellow, so an
        /// index is a place along the line.
        /// </summary>
        private List<CapturePoint> _capturePoints = new List<CapturePoint>();

        private Dictionary<CapturePoint, TeamType>
            _lastControllingTeams = new Dictionary<CapturePoint, TeamType>(); // Последняя команда, захватившая точку


        /// <summary>
        /// Falls back to the CapturePoint children only while the line is empty; that order comes
        /// from the hierarchy, not from the blue-center-yellow layout.
        /// </summary>
        protected override void Setup()
        {
            if (_capturePoints.Count == 0)
                _capturePoints.AddRange(GetComponentsInChildren<CapturePoint>());
        }

        protected override void InitializePoints()
        {
            _capturePoints.Clear();
            if (_blueTeamPoints.Length != _yellowTeamPoints.Length)
            {
                Debug.LogError("Количество точек для синей и желтой команды не совпадает!");
                return;
            }

            for (var i = 0; i < _blueTeamPoints.Length; i++)
            {
                _capturePoints.Add(_blueTeamPoints[i]);
            }

            _capturePoints.Add(_centerPoint);

            for (var i = 0; i < _yellowTeamPoints.Length; i++)
            {
                _capturePoints.Add(_yellowTeamPoints[i]);
            }

            int totalPointsCount = _capturePoints.Count;
            if (totalPointsCount < 3)
            {
                Debug.LogError("Недостаточно точек захвата! Минимум 3 точки.");
                return;
            }

            // With n points per side the count is 2n+1, and count/2 equals n, which is where
            // _centerPoint was added; n=2 gives indices 0-1 blue, 2 center, 3-4 yellow.
            int blueTeamStartIndex = 0;
            int yellowTeamStartIndex = totalPointsCount - 1;
            int centerPointIndex = totalPointsCount / 2;

            for (int i = 0; i < totalPointsCount; i++)
            {
                var point = _capturePoints[i];

                // Null entries stay in the line so the indices keep their places, but they get no
                // setup or subscription.
                if (point == null)
                    continue;

                point.InitializePoint(i);
                point.OnPointCaptured += OnPointCaptured;
                _lastControllingTeams[point] = TeamType.None;

                // Each side starts owning and locking its own points, the two end points capture
                // 1.5 times faster, and only the center starts open; the yellow side is stored as
                // TeamType.Red.
                switch (i)
                {
                    case var _ when i >= blueTeamStartIndex && i < centerPointIndex:
                        point.ControllingTeam.Value = TeamType.Blue;
                        point.SetBlocked(true);
                        point.SetCaptureSpeedMultiplier(1.0f);
                        if (i == blueTeamStartIndex)
                            point.SetCaptureSpeedMultiplier(1.5f);
                        break;

                    case var _ when i > centerPointIndex && i <= yellowTeamStartIndex:
                        point.ControllingTeam.Value = TeamType.Red;
                        point.SetBlocked(true);
                        point.SetCaptureSpeedMultiplier(1.0f);
                        if (i == yellowTeamStartIndex)
                            point.SetCaptureSpeedMultiplier(1.5f);
                        break;

                    case var _ when i == centerPointIndex:
                        point.ControllingTeam.Value = TeamType.None;
                        point.SetBlocked(false);
                        point.SetCaptureSpeedMultiplier(1.0f);
                        break;

                    default:
                        point.ControllingTeam.Value = TeamType.None;
                        point.SetBlocked(true);
                        point.SetCaptureSpeedMultiplier(1.0f);
                        break;
                }
            }
        }

        public override void OnBeforeStart()
        {
            base.OnBeforeStart();
            Interface_Mode_CaptureThePoint.Instance.Enable();
        }

        /// <summary> Запуск сценария игры сервера </summary>
        protected override void OnStartGame()
        {
            _blueScore.Value = 0;
            _yellowScore.Value = 0;
            _lastControllingTeams.Clear();

            // Ticking, which means score updates and timer advance in Update, turns on only 0.1 s
            // after the timer starts, through MstTimer's delayed callback.
            _timerToWin.StartTimer(_timeToEnd, true);
            MstTimer.WaitForSeconds(0.1f, () =>
            {
                _canTick = true;
            });
            
            base.OnStartGame();
            // Subscribed after the base start so the finish handler sees the timer that was just
            // started; removed first so each round's start subscribes once.
            _timerToWin.OnChange -= OnTimerToWinChange;
            _timerToWin.OnChange += OnTimerToWinChange;
        }

        protected override void OnRoundEnd()
        {
            if (Interface_Mode_CaptureThePoint.Instance != null)
                Interface_Mode_CaptureThePoint.Instance.Observer_ResetCapturePoint();

            _timerToWin.StopTimer(false);

            _blueScore.Value = 0;
            _yellowScore.Value = 0;

            // Clearing both flags stops Update from scoring or advancing the timer until the next
            // start.
            _gameEnded = false;
            _canTick = false;

            // Points are reset and unsubscribed and the line is emptied, so InitializePoints has
            // to rebuild it before points can be captured again.
            foreach (var point in _capturePoints)
            {
                if (point != null)
                {
                    point.ResetPoint();
                    point.OnPointCaptured -= OnPointCaptured;
                }
            }

            _capturePoints.Clear();
        }


        /// <summary> Завершение сценария игры сервера  </summary>
        protected override void OnEndGame()
        {
            base.OnEndGame();
            if (Interface_Mode_CaptureThePoint.Instance != null)
            {
                Interface_Mode_CaptureThePoint.Instance.Observer_ResetCapturePoint();
                Interface_Mode_CaptureThePoint.Instance.Disable();
            }


            _timerToWin.StopTimer(false);
            _blueScore.Value = 0;
            _yellowScore.Value = 0;
            foreach (CapturePoint point in _capturePoints)
            {
                if (point != null)
                {
                    point.ResetPoint();
                    point.OnPointCaptured -= OnPointCaptured;
                }
            }

            // Beyond the round reset, this also empties the info buffer and removes the timer
            // handler, so a later game does not subscribe it twice.
            _capturePoints.Clear();
            _capturePointInfos.Clear();
            _timerToWin.OnChange -= OnTimerToWinChange;
        }


        private void Update()
        {
            // Only the server drives the mode. The interface is sent every frame, but scores need
            // ticking on, no ended game, no prepare phase and no map vote.
            if (IsServerInitialized)
            {
                UpdateInterface();

                bool canUpdate = !_gameEnded && _canTick;
                if (!GameLoop_Timer.Instance.IsPrepare.Value && !MatchViewVoteManager.Instance.MapVoteState.Value &&
                    canUpdate)
                {
                    UpdateScores();
                }

                if (canUpdate)
                    _timerToWin.Update();
            }
        }

        private void UpdateScores()
        {
            // Scores only ratchet upward: if blue holds 3 points and then drops to 2, its score
            // stays 3 until a reset.
            int bluePoints = _capturePoints.Count(p => p != null && p.ControllingTeam.Value == TeamType.Blue);
            int yellowPoints = _capturePoints.Count(p => p != null && p.ControllingTeam.Value == TeamType.Red);

            if (bluePoints > _blueScore.Value)
            {
                _blueScore.Value = bluePoints;
            }

            if (yellowPoints > _yellowScore.Value)
            {
                _yellowScore.Value = yellowPoints;
            }
        }

        private void UpdateInterface()
        {
            // The returned list is the shared buffer, so it is cleared after the RPC; otherwise
            // the next frame would append onto this frame's entries.
            _capturePointInfos = CreateCapturePointInfos();
            TimerData timerData = new TimerData(0, 0, 0, 0, _timerToWin.Remaining, 0, 0, 0);
            Observer_UpdateInterface(_capturePointInfos, timerData);
            _capturePointInfos.Clear();
        }

        /// <summary>
        /// Runs only on clients, not on the server's own instance, and updates the capture UI and
        /// the loop timer display.
        /// </summary>
        [ObserversRpc(ExcludeServer = true)]
        private void Observer_UpdateInterface(List<CapturePointInfo> capturePointInfos, TimerData timerData)
        {
            if (Interface_Mode_CaptureThePoint.Instance != null)
            {
                Interface_Mode_CaptureThePoint.Instance.UpdateCapturePointsUIFromInfo(capturePointInfos);

                if (GameLoop_Timer.Instance != null)
                    GameLoop_Timer.Instance.UpdateGameLoopTimer(timerData);
            }
            else
            {
                Debug.LogWarning("Interface_Mode_CaptureThePoint.Instance == null на клиенте!");
            }
        }

        /// <summary>
        /// Adds one entry for each non-null point in line order, so a null point shifts the later
        /// entries down by one.
        /// </summary>
        private List<CapturePointInfo> CreateCapturePointInfos()
        {
            foreach (var point in _capturePoints)
            {
                if (point == null) continue;

                var data = point.GetCaptureData();
                var capturePointInfo = new CapturePointInfo()
                {
                    controllingTeam = data.ControllingTeam,
                    capturingTeam = data.CapturingTeam,
                    captureProgress = data.CaptureProgress,
                    maxTimeToCapture = data.MaxTimeToCapture,
                    isCapturing = data.IsCapturing,
                    bluePlayersInPoint = data.PlayersInTriggerBlue,
                    yellowPlayersInPoint = data.PlayersInTriggerYellow,
                    isBlocked = data.IsBlocked
                };

                _capturePointInfos.Add(capturePointInfo);
            }

            return _capturePointInfos;
        }

        /// <summary>
        /// Blue advances toward higher indices and any other team toward lower ones; with 5 points,
        /// blue taking index 2 unlocks 3, yellow taking it unlocks 1, and an end point unlocks
        /// nothing.
        /// </summary>
        private void UnlockNextPoint(CapturePoint pointWhoCaptured, TeamType capturingTeam)
        {
            int direction = capturingTeam == TeamType.Blue ? 1 : -1;

            for (var i = 0; i < _capturePoints.Count; i++)
            {
                var point = _capturePoints[i];
                if (pointWhoCaptured == point)
                {
                    var nextIndex = i + direction;
                    if (nextIndex >= 0 && nextIndex < _capturePoints.Count)
                    {
                        _capturePoints[nextIndex].SetBlocked(false);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of UnlockNextPoint: blue taking index 2 locks index 1, yellow taking it locks
        /// index 3, and nothing is locked past either end of the line.
        /// </summary>
        private void BlockPreviousPoint(CapturePoint pointWhoCaptured, TeamType capturingTeam)
        {
            int direction = capturingTeam == TeamType.Blue ? 1 : -1;

            for (var i = 0; i < _capturePoints.Count; i++)
            {
                var point = _capturePoints[i];
                if (pointWhoCaptured == point)
                {
                    var previousIndex = i - direction;
                    if (previousIndex >= 0 && previousIndex < _capturePoints.Count)
                    {
                        _capturePoints[previousIndex].SetBlocked(true);
                    }
                }
            }
        }

        private void OnPointCaptured(CapturePoint point, TeamType team)
        {
            // Point locking runs on every instance that raises the event, but the timer bonus and
            // the win check below run only on the server.
            _lastControllingTeams[point] = team;
            UnlockNextPoint(point, team);
            BlockPreviousPoint(point, team);

            if (!IsServerInitialized)
                return;

            var current = _timerToWin.Remaining;
            _timerToWin.StartTimer(current + _timeToAddWhenPointCaptured, true);

            if (CheckWin(team))
            {
                OnTeamWin(team);
            }
            else
            {
                Debug.LogWarning("CheckWin false");
            }
        }

        private bool CheckWin(TeamType team)
        {
            return _capturePoints.All(cp => cp.ControllingTeam.Value == team);
        }

        private void OnDraw()
        {
            if (_gameEnded)
                return;

            Debug.Log("[MultiCaptureManager] Ничья! Время истекло, но ни одна команда не захватила все точки.");
            OnTeamWin(TeamType.None);
        }

        protected override void OnBeforeRoundWait()
        {
            _timerToWin.StopTimer(false);
        }

        /// <summary>
        /// Resets the scores and the points but keeps the line and its capture subscriptions,
        /// unlike OnRoundEnd, so the same line is used again after the wait.
        /// </summary>
        protected override void OnAfterRoundWait()
        {
            if (Interface_Mode_CaptureThePoint.Instance != null)
            {
                Interface_Mode_CaptureThePoint.Instance.Observer_ResetCapturePoint();
            }

            _blueScore.Value = 0;
            _yellowScore.Value = 0;
            foreach (var point in _capturePoints)
            {
                if (point != null)
                    point.ResetPoint();
            }
        }

        private void OnTimerToWinChange(SyncTimerOperation operation, float prev, float next, bool asServer)
        {
            if (!asServer)
                return;

            switch (operation)
            {
                case SyncTimerOperation.Finished:
                    // When the timer finishes, the round is a draw only if neither team holds
                    // every point; a full hold is already handled as a win when the last point is
                    // captured.
                    if (_timerToWin.Remaining <= 0f && !_gameEnded)
                    {
                        bool blueWin = CheckWin(TeamType.Blue);
                        bool redWin = CheckWin(TeamType.Red);
                        if (!blueWin && !redWin)
                        {
                            OnDraw();
                        }
                    }

                    break;
            }
        }
    }
}
