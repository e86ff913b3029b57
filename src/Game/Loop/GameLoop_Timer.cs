/*
 * Drives the networked match flow: a prepare countdown that, when it finishes, starts the mode's
 * game, and a separate countdown for map voting. Both SyncTimers are advanced every frame in
 * Update, and their OnChange callbacks act only on the server, which reaches clients through
 * observer RPCs that raise the public events and show or hide the tips panel. The static Instance
 * is set in Awake and cleared in OnDestroy. The usual order is OnMapSwitch to begin prepare, the
 * timer's finish to begin the main phase, EndRound or EndGame to end it, and StartVoteTimer to
 * begin voting.
 */
using System;
using General.Interface;
using UnityEngine;
using FishNet.Object;
using FishNet.CodeGenerating;
using FishNet.Object.Synchronizing;
using FishNet.Connection;
using JetBrains.Annotations;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Game.Loop;
using General;

namespace Game.Loop
{
    /// <summary>
    /// Timer, который в себе содержит данные о РАУНДЕ и ГОЛОСОВАНИИ
    /// </summary>
    public class GameLoop_Timer : NetworkBehaviour, IGameLoopTimer
    {
        /// <summary>
        /// Single global reference; a later instance's Awake overwrites it, and any instance's
        /// OnDestroy sets it to null.
        /// </summary>
        public static GameLoop_Timer Instance;
        
        /// <summary>
        /// Counts down the prepare phase; while IsPrepare is true, Update reads Remaining each
        /// frame to feed the client countdown.
        /// </summary>
        public readonly SyncTimer _timer = new SyncTimer();
        /// <summary>
        /// Конкретно Prepare(НЕ СТАРТ!)
        /// </summary>
        [AllowMutableSyncType]
        public readonly SyncVar<bool> IsPrepare = new SyncVar<bool>(true);

        /// <summary>
        /// Separate countdown for map voting; StartVoteTimer will not restart it while Remaining is
        /// above zero.
        /// </summary>
        public readonly SyncTimer VoteTimer = new SyncTimer();

        
        public event Action OnPrepareStartEvent;
        public event Action OnPrepareEndEvent;
        public event Action OnMainStartEvent;
        public event Action OnMainEndEvent;
        public event Action<TimerData> OnTimerChangeEvent;
        public event Action OnWarmapStartEvent;
        public event Action OnWarmapEndEvent;

        public event Action<float> OnVoteTimerChangeEvent;
        public event Action OnVoteStartEvent;
        public event Action OnVoteEndEvent;
        /// <summary>
        /// Raised only by UpdateKingOfTheHillStats, with no network step, so only listeners on the
        /// instance where it is called hear it.
        /// </summary>
        public event Action<CaptureData> OnKingOfTheHillStatsChangeEvent;
        public event Action<TimerData> OnMultiCaptureStatsChangeEvent;
        
        public event Action<TimerData> OnDeathmatchStatsChangeEvent;
        
        /// <summary>
        /// Shows or hides the tips panel from the current IsPrepare value, so a client that starts
        /// mid-match matches the phase; skipped when no InterfaceManager exists.
        /// </summary>
        public override void OnStartClient()
        {
            bool isInterfaceAvailable = InterfaceManager.Instance != null;
            
            if (IsPrepare.Value == true)
            {
                if (isInterfaceAvailable)
                {
                    InterfaceManager.Instance.MainGame.TipsForMode.Show();
                }
            }
            else
            {
                if (isInterfaceAvailable)
                {
                    InterfaceManager.Instance.MainGame.TipsForMode.Hide();
                }
                
            }
        }
        
        /// <summary>
        /// Subscribes to both timers before any network callback can arrive and publishes Instance;
        /// OnDestroy undoes both.
        /// </summary>
        public override void Awake()
        {
            _timer.OnChange += OnTimerChange;
            VoteTimer.OnChange += OnVoteTimerChange;
            Instance = this;
        }
        

        private void OnDestroy()
        {
            _timer.OnChange -= OnTimerChange;
            VoteTimer.OnChange -= OnVoteTimerChange;
          
            Instance = null;
        }

        /// <summary>
        /// SyncTimers advance only when Update is called, so Remaining and the Finished callback
        /// depend on this running every frame.
        /// </summary>
        private void Update()
        {
            //timer
            _timer.Update();
            VoteTimer.Update();
            //client
            if (IsClientInitialized && IsPrepare.Value == true)
            {
                // During prepare only the remaining seconds are known here, so every other
                // TimerData slot is zero.
                var timerData = new TimerData(_timer.Remaining, 0, 0, 0, 0, 0, 0, 0);
                OnTimerChangeEvent?.Invoke(timerData);
            }
            
            // Raised every frame on all instances, including frames with no vote running.
            OnVoteTimerChangeEvent?.Invoke(VoteTimer.Remaining);
        }

        /// <summary>
        /// Clients return at once, so door closing, mode start and the RPCs happen once, on the
        /// server.
        /// </summary>
        private void OnTimerChange(SyncTimerOperation op, float prev, float next, bool asServer)
        {
            if(!asServer)
                return;
            
            if (op == SyncTimerOperation.Start)
            {
                // Only a start during prepare closes the doors, readies the mode and announces
                // prepare; OnMapSwitch sets IsPrepare before starting the timer so this branch is
                // taken.
                if (IsPrepare.Value == true)
                {
                    Debug.Log("Game prepare start");
                    GameLoopManager.Instance.CloseDoor();

                    var mapInfo = GameLoopManager.Instance.GetCurrentMapInfo();
                    mapInfo.Location.ModesManager.OnBeforeStart();
                    
                    Observer_InvokePrepareStart();
                }
            }

            // When prepare runs out the phase flips: clients hear prepare ended, IsPrepare is
            // cleared so Update stops pushing the countdown, the mode's game starts and the main
            // start is announced.
            if (op == SyncTimerOperation.Finished)
            {
                var currentMap = GameLoopManager.Instance.GetCurrentMapInfo();

                if (IsPrepare.Value == true)
                {
                    Debug.Log("Game prepare end");
                    Observer_InvokePrepareEnd();
                    
                    // Cleared before StartGame, so anything StartGame runs already sees IsPrepare
                    // as false.
                    IsPrepare.Value = false;

                    if (currentMap != null)
                    {
                        currentMap.Location.ModesManager.StartGame();
                        Debug.Log("Game main start");
                    }

                    // Announced even when no current map was found.
                    Observer_InvokeMainStart();
                }
            }
        }

        

        /// <summary>
        /// Ends the mode's whole game, tells clients the main phase ended and opens map voting;
        /// EndRound below does the same with EndRound on the mode and no vote.
        /// </summary>
        public void EndGame()
        {
            Debug.Log("Игра завершена!");
            
            var map = GameLoopManager.Instance.GetCurrentMapInfo();
            
            if (map != null)
            {
                map.Location.ModesManager.EndGame();
            }
            else
            {
                Debug.LogError("map not found");
            }
            
            Observer_InvokeMainEnd();
            GameLoopManager.Instance.ShowVoteMap();
        }
        
        public void EndRound()
        {
            Debug.Log("Раунд завершен!");
            
            var map = GameLoopManager.Instance.GetCurrentMapInfo();
            
            if (map != null)
            {
                map.Location.ModesManager.EndRound();
            }
            else
            {
                Debug.LogError("map not found");
            }
            
            Observer_InvokeMainEnd();
        }

        /// <summary>
        /// Server-only as well; when the vote countdown finishes, every client is told voting
        /// ended.
        /// </summary>
        private void OnVoteTimerChange(SyncTimerOperation op, float prev, float next, bool asServer)
        {
            if(!asServer)
                return;
            
            if (op == SyncTimerOperation.Finished)
            {
                Observer_OnTimerVoteEnd();
            }
        }
        /// <summary>
        /// Начать подготовку к раунду
        /// </summary>
        /// <param name="timePrepare"></param>
        [Server]
        public void OnMapSwitch(float timePrepare)
        {
            // Set before the timer starts so the Start callback takes the prepare branch.
            IsPrepare.Value = true;
            
            _timer.StartTimer(timePrepare, false);
        }

        [Server]
        public void StartVoteTimer(float time)
        {
            // Leaves prepare and stops the match timer first, then an empty TimerData resets local
            // countdown listeners.
            IsPrepare.Value = false;
            _timer.StopTimer(true);

            OnTimerChangeEvent?.Invoke(new TimerData());

            // A vote already counting down is left as is, so a repeated call cannot reset it,
            // though the match timer above is still stopped.
            if (VoteTimer.Remaining > 0)
            {
                Debug.LogWarning("VoteTimer is already running");
                return;
            }
            
            VoteTimer.StartTimer(time, true);
            Observer_OnTimerVoteStart();
        }

        /// <summary>
        /// Forwards match timer data only on an instance with an initialized client; a server
        /// without one does nothing.
        /// </summary>
        public void UpdateGameLoopTimer(TimerData timerData)
        {
            if (IsClientInitialized)
            {
                OnTimerChangeEvent?.Invoke(timerData);
                return;
            }
        }

        public void UpdateKingOfTheHillStats(CaptureData captureData) => OnKingOfTheHillStatsChangeEvent?.Invoke(captureData);

        /// <summary>
        /// Every client, a host's own included, raises these events; the timer callbacks on the
        /// server run only the server-side logic and raise none of them.
        /// </summary>
        [ObserversRpc]
        private void Observer_OnTimerVoteStart() => OnVoteStartEvent?.Invoke();

        [ObserversRpc]
        private void Observer_OnTimerVoteEnd()
        {
            OnVoteEndEvent?.Invoke();
        }
        
        
        /// <summary>
        /// Besides raising the event, shows the tips panel on every client;
        /// Observer_InvokePrepareEnd hides it again.
        /// </summary>
        [ObserversRpc]
        private void Observer_InvokePrepareStart()
        {
            OnPrepareStartEvent?.Invoke();
            InterfaceManager.Instance.MainGame.TipsForMode.Show();
        }
        
        [ObserversRpc]
        public void Observer_InvokePrepareEnd()
        {
            OnPrepareEndEvent?.Invoke();
            InterfaceManager.Instance.MainGame.TipsForMode.Hide();
        }

        /// <summary>
        /// Also plays the start sound on each client, chosen by language.
        /// </summary>
        [ObserversRpc]
        public void Observer_InvokeMainStart()
        {
            OnMainStartEvent?.Invoke();
            PlaySoundOnGameStart();
        }

        [ObserversRpc]
        private void Observer_InvokeMainEnd() => OnMainEndEvent?.Invoke();

        [Client]
        private void PlaySoundOnGameStart()
        {
            // "ru" plays the Russian clip; "en" and any other value fall to the English clip, and
            // nothing plays when SoundInvoker or the Sound set is absent.
            switch (YG.YG2.lang)
            {
                case "ru":
                    if (SoundInvoker.Instance != null)
                    {
                        if (GeneralFunc.Instance.Sound != null)
                        {
                            SoundInvoker.Instance.PlaySound(GeneralFunc.Instance.Sound.OnGameStartRu);
                        }
                        
                    }
                    
                    break;
                case "en":
                default:
                    if (SoundInvoker.Instance != null)
                    {
                        if (GeneralFunc.Instance.Sound != null)
                        {
                            SoundInvoker.Instance.PlaySound(GeneralFunc.Instance.Sound.OnGameStartEn);
                        }
                        
                    }
                    
                    break;
            }
        }
    }
}
