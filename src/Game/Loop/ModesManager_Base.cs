using System;
using FishNet.Object;
using General;
using UnityEngine;

namespace Game.Loop
{
    /// <summary>
    /// Base class for a server-driven game mode; the concrete mode overrides the On* hooks.
    /// </summary>
    public abstract class ModesManager_Base : NetworkBehaviour
    {
        public float TimePrepare => _timePrepare;
        public virtual event Action<TeamType> OnRoundEndEvent;
        [SerializeField] private float _timePrepare;

        protected bool _gameEnded = false;

        protected virtual void InitializePoints() { }
        protected virtual void Setup() { }

        /// <summary>
        /// Points are set up before the game starts, so any mode that defines points has them in
        /// place by then.
        /// </summary>
        public virtual void OnBeforeStart()
        {
            InitializePoints();
        }

        /// <summary> Запуск сценария игры сервера </summary>
        public void StartGame()
        {
            // The door is opened before the mode-specific start hook runs.
            GameLoopManager.Instance.OpenDoor();

            OnStartGame();
        }

        /// <summary> Завершение сценария игры сервера </summary>
        public void EndGame()
        {
            OnEndGame();
        }

        /// <summary> Виртуальный метод для запуска сценария конкретного режима на сервере </summary>
        protected virtual void OnStartGame() { }

        /// <summary> Виртуальный метод для завершения сценария конкретного режима на сервере. </summary>
        protected virtual void OnEndGame() { }

        public virtual void EndRound()
        {
            OnRoundEnd();
            // The round UI exists only on clients, so a dedicated server skips the reset.
            if (IsClientInitialized)
            {
                General.Interface.InterfaceManager.Instance.PlayerView.Round.Reset();
            }
        }

        protected virtual void OnRoundEnd() { }
    }
}
