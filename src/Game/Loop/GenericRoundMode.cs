/*
 * Shared round flow for team modes. Rounds won are kept in two SyncVars, and yellow stands for
 * TeamType.Red. When a subclass reports a round winner through OnTeamWin, the server raises that
 * team's count and marks the game ended once either count reaches _countRound. It then shows the
 * result on clients, runs the OnBeforeRoundWait hook and waits _timeWaitBtwRound seconds. After
 * the round view hides, it either ends the game through GameLoop_Timer or respawns clients, runs
 * OnAfterRoundWait and tells GameLoopManager the round ended. Changes to the round counts are
 * pushed to clients through a buffered RPC.
 */
using DG.Tweening;
using FishNet.CodeGenerating;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using General.Interface;
using MasterServerToolkit.Networking;
using Online.Boot;
using UnityEngine;

namespace Game.Loop
{
    public abstract class GenericRoundMode : ModesManager_Base
    {
        /// <summary>
        /// Rounds a team must win to take the game.
        /// </summary>
        [SerializeField] protected int _countRound;
        [SerializeField] protected float _timeWaitBtwRound = 10;
        
        public readonly SyncVar<int> _blueWinnerRound = new SyncVar<int>();
        public readonly SyncVar<int> _yellowWinnerRound = new SyncVar<int>();

        public override void OnBeforeStart()
        {
            base.OnBeforeStart();

            // The round UI exists only on clients.
            if (IsClientInitialized)
            {
                InterfaceManager.Instance.PlayerView.Round.Enable();
            }
        }

        /// <summary>
        /// The change handlers are removed before being added again, so a round's start never
        /// subscribes them twice.
        /// </summary>
        protected override void OnStartGame()
        {
            _blueWinnerRound.OnChange -= OnBlueWinnerRoundChange;
            _yellowWinnerRound.OnChange -= OnYellowWinnerRoundChange;
            _blueWinnerRound.OnChange += OnBlueWinnerRoundChange;
            _yellowWinnerRound.OnChange += OnYellowWinnerRoundChange;
            // Clears the end flag so a new game starts unfinished.
            _gameEnded = false;
        }

        protected override void OnEndGame()
        {
            // The handlers are removed before the counts return to zero, so no round update is
            // sent for that change. Clients are cleared by Observer_ResetRound instead.
            _blueWinnerRound.OnChange -= OnBlueWinnerRoundChange;
            _yellowWinnerRound.OnChange -= OnYellowWinnerRoundChange;
            _blueWinnerRound.Value = 0;
            _yellowWinnerRound.Value = 0;
            Observer_ResetRound();
        }

        [ObserversRpc(ExcludeServer = true)]
        private void Observer_ResetRound()
        {
            if (InterfaceManager.Instance != null)
            {
                InterfaceManager.Instance.PlayerView.Round.Reset();
            }
        }
        
        [Server]
        protected void OnTeamWin(General.TeamType team)
        {
            // Local copies are raised alongside the SyncVars so the lambdas below use the counts
            // from this win even after the wait.
            int countBlueRound = _blueWinnerRound.Value;
            int countYellowRound = _yellowWinnerRound.Value;

            switch (team)
            {
                case General.TeamType.Blue:
                    countBlueRound++;
                    _blueWinnerRound.Value++;
                    break;
                
                case General.TeamType.Red:
                    countYellowRound++;
                    _yellowWinnerRound.Value++;
                    break;
            }

            // With _countRound = 2 and Blue at 1, a Blue win makes it 2, so _gameEnded becomes
            // true and the game ends after the wait.
            _gameEnded = _blueWinnerRound.Value >= _countRound || _yellowWinnerRound.Value >= _countRound;
            
            // Clients see the round result before the server's wait begins.
            Observer_OnBeforeRoundWait(countBlueRound, countYellowRound, team);

            Debug.LogWarning($"Раунд завершен! Победила команда {team}. Подготовка к следующему раунду.");

            // The subclass hook runs at once, before the delay. Deathmatch unsubscribes from kills
            // here.
            OnBeforeRoundWait();

            // The outcome is chosen only after the wait and after the round view finishes hiding.
            MstTimer.WaitForSeconds(_timeWaitBtwRound, () =>
            {
                General.Interface.Interface_RoundView.Instance.Hide(() =>
                {
                    if (_gameEnded)
                    {
                        Debug.LogWarning($"Игра завершена! Победила команда {team}. Начинается голосование за карту.");
                        GameLoop_Timer.Instance.EndGame();
                    }
                    else
                    {
                        Observer_OnRoundEnd(countBlueRound, countYellowRound);
                        OnAfterRoundWait();
                        GameLoopManager.Instance.OnRoundEnd();
                    }
                });
            });
        }

        [ObserversRpc(ExcludeServer = true)]
        private void Observer_OnBeforeRoundWait(int countBlueRound, int countYellowRound, General.TeamType team)
        {
            Interface_RoundView.Instance.Show(countBlueRound, countYellowRound, team);
            PlaySoundOnRoundEnd(team);
        }

        private void PlaySoundOnRoundEnd(General.TeamType team)
        {
            if (SoundInvoker.Instance != null)
            {
                if (General.GeneralFunc.Instance.Sound != null)
                {
                    AudioClip audioClip = null;

                    // The clip is chosen by language and by whether the winner matches the local
                    // character's team. Russian gets the Ru clips and every other language gets
                    // the En clips. The guarded "ru" case must stay above the plain "ru" case, or
                    // victory would never be picked.
                    switch (YG.YG2.lang)
                    {
                        case "ru" when team == General.Interface.InterfaceManager.Instance.Character.Info.TeamType:
                            audioClip = General.GeneralFunc.Instance.Sound.VictoryRu;
                            break;
                        
                        case "ru":
                            audioClip = General.GeneralFunc.Instance.Sound.DefeatRu;
                            break;
                        
                        case var _ when team == General.Interface.InterfaceManager.Instance.Character.Info.TeamType:
                            audioClip = General.GeneralFunc.Instance.Sound.VictoryEn;
                            break;
                        
                        default:
                            audioClip = General.GeneralFunc.Instance.Sound.DefeatEn;
                            break;
                    }

                    // A missing clip plays nothing.
                    if (audioClip != null)
                    {
                        SoundInvoker.Instance.PlaySound(audioClip);
                    }
                }
            }
        }

        protected virtual void OnBeforeRoundWait() { }
        protected virtual void OnAfterRoundWait(){}

        /// <summary>
        /// BufferLast lets clients that join later receive the latest round score.
        /// </summary>
        [ObserversRpc(ExcludeServer = true, BufferLast = true)]
        protected void Observer_OnRoundUpdate(int blueWinnerRound, int yellowWinnerRound)
        {
            InterfaceManager.Instance.PlayerView.Round.UpdateRoundView(blueWinnerRound, yellowWinnerRound);
        }

        [ObserversRpc(ExcludeServer = true)]
        protected void Observer_OnRoundEnd(int blueWinnerRound, int yellowWinnerRound)
        {
            var uiManager = InterfaceManager.Instance;
            if (uiManager != null)
            {
                // When either count has reached this instance's _countRound, the game is ending,
                // so no respawn is requested.
                if (blueWinnerRound >= _countRound || yellowWinnerRound >= _countRound)
                {
                    return;
                }
                
                // Asks the spawner to respawn the local player for the next round, using the team
                // and data from the character screen.
                PlayerSpawnerOnline.Instance.RequestPlayerSpawn(
                    uiManager.Character.Info.TeamType,
                    uiManager.Character.GeneratePlayerData()
                );
            }
            else
            {
                Debug.LogWarning("InterfaceManager.Instance == null на клиенте!");
            }
        }

        /// <summary>
        /// The change callback can run on both server and client. Only the server's run, with
        /// asServer true, sends the new score, paired with the other team's current count.
        /// </summary>
        protected void OnBlueWinnerRoundChange(int prev, int next, bool asServer)
        {
            if (asServer)
            {
                Observer_OnRoundUpdate(next, _yellowWinnerRound.Value);
            }
        }

        protected void OnYellowWinnerRoundChange(int prev, int next, bool asServer)
        {
            if (asServer)
            {
                Observer_OnRoundUpdate(_blueWinnerRound.Value, next);
            }
        }
    }
}
