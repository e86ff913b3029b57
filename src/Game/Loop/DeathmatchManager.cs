/*
 * Runs a team deathmatch round mode. While the server is subscribed, each kill reported by
 * GameDataManager raises the killing team's count. The first team to reach _countKillToEndRound
 * wins the round through the shared OnTeamWin flow. Subscription is added in OnBeforeStart and
 * removed before the wait between rounds and at game end, with _isSubscribe guarding against
 * double subscription. Every server frame sends the kill counts and the target to clients for the
 * timer UI.
 */
using FishNet;
using FishNet.Object;
using UnityEngine;

namespace Game.Loop
{
    public class DeathmatchManager : GenericRoundMode
    {
        /// <summary>
        /// Kills a team needs to win a round. At 0 or below, the first kill wins.
        /// </summary>
        [SerializeField] private int _countKillToEndRound;

        private int _countKillBlue;
        private int _countKillRed;
        /// <summary>
        /// Tracks whether OnPlayerDoKill is attached, so OnBeforeStart adds it once and OnEndGame
        /// removes it only if present.
        /// </summary>
        private bool _isSubscribe;
        
        public override void OnBeforeStart()
        {
            base.OnBeforeStart();

            if (IsServerInitialized)
            {
                _countKillBlue = 0;
                _countKillRed = 0;
                
                if (!_isSubscribe)
                {
                    // Subscribed only on the server, so kills are counted once.
                    GameDataManager.Instance.OnPlayerDoKillEvent += OnPlayerDoKill;
                    _isSubscribe = true;
                }
            }
        }

        protected override void OnRoundEnd()
        {
            _countKillBlue = 0;
            _countKillRed = 0;
        }

        /// <summary>
        /// Kills during the wait between rounds do not count; the next OnBeforeStart subscribes
        /// again.
        /// </summary>
        protected override void OnBeforeRoundWait()
        {
            GameDataManager.Instance.OnPlayerDoKillEvent -= OnPlayerDoKill;
            _isSubscribe = false;
        }

        protected override void OnEndGame()
        {
            base.OnEndGame();

            if (IsServerInitialized)
            {
                if (_isSubscribe)
                {
                    GameDataManager.Instance.OnPlayerDoKillEvent -= OnPlayerDoKill;
                    _isSubscribe = false;
                }
                _countKillBlue = 0;
                _countKillRed = 0;
            }
        }
        
        /// <summary>
        /// Any team value other than Blue or Red only logs a warning, but CheckWin still runs.
        /// </summary>
        [Server]
        void OnPlayerDoKill(General.TeamType teamType)
        {
            switch (teamType)
            {
                case General.TeamType.Blue:
                    _countKillBlue++;
                    break;
                
                case General.TeamType.Red:
                    _countKillRed++;
                    break;
                
                default:
                    Debug.LogWarning($"[DeathmatchManager] None team do kill !!");
                    break;
            }
            
            CheckWin();
        }

        /// <summary>
        /// With _countKillToEndRound = 10, Blue's tenth kill makes _countKillBlue 10, so Blue wins.
        /// OnTeamWin calls OnBeforeRoundWait right away, which unsubscribes, so later kills are not
        /// counted until the next OnBeforeStart.
        /// </summary>
        private void CheckWin()
        {
            if (_countKillBlue >= _countKillToEndRound)
            {
                OnTeamWin(General.TeamType.Blue);
            }
            else if (_countKillRed >= _countKillToEndRound)
            {
                OnTeamWin(General.TeamType.Red);
            }
        }

        private void Update()
        {
            // The timer fields go out as zero each frame and only the kill values carry data.
            // BufferLast makes the latest call reach clients that join later.
            if (IsServerInitialized)
            {
                float gameLopTimer = 0;
                float freezTimeTimer = 0;
                float gameAfterInactiveTimer = 0;
                float winTimerBlue = 0;
                float winTimerYellow = 0;
                int killCountToEndRound = _countKillToEndRound;
                int countKillBlue = _countKillBlue;
                int countKillRed = _countKillRed;
                Observer_OnDataChanged(new TimerData(gameLopTimer, freezTimeTimer, winTimerBlue,
                    winTimerYellow, gameAfterInactiveTimer, countKillBlue, countKillRed, killCountToEndRound));
            }
        }

        /// <summary>
        /// ExcludeServer keeps the handler off the server side. The handler skips the update when
        /// no GameLoop_Timer exists.
        /// </summary>
        [ObserversRpc(ExcludeServer = true, BufferLast = true)]
        private void Observer_OnDataChanged(TimerData timerData)
        {
            if (GameLoop_Timer.Instance != null)
            {
                GameLoop_Timer.Instance.UpdateGameLoopTimer(timerData);
            }
        }
    }
}
