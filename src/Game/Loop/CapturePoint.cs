/*
 * Runs a networked capture point. On the server, Update counts the Game.Enemy.Enemy objects that
 * the trigger reports inside, advances or drains a synced progress value, and gives ownership to a
 * team once progress reaches the capture time. Clients keep their own copy of the occupant list
 * from the same trigger events and use it only to send point notifications for the local player to
 * the two mode interfaces. Ownership changes go from the ControllingTeam SyncVar callback into
 * observer RPCs that recolor the paw mesh, swap particle effects and play capture sounds.
 * InitializePoint and ResetPoint add and remove the server handlers around a round, and on a host
 * both roles share one occupant list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.CodeGenerating;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using General;
using General.Interface;
using MasterServerToolkit.Networking;
using UnityEngine;

namespace Game.Loop
{
    public class CapturePoint : NetworkBehaviour
    {
        /// <summary>
        /// Progress target in seconds for a single capturer. Progress is clamped to [0,
        /// _captureTime], and reaching it transfers ownership. With 10 here and two attackers at
        /// multiplier 1, progress gains 2 per second, so a capture takes 5 seconds.
        /// </summary>
        [SerializeField] private float _captureTime = 10f;
        [SerializeField] private string _pointName = "Capture Point";

        [AllowMutableSyncType] [SerializeField]
        public SyncVar<TeamType> ControllingTeam = new SyncVar<TeamType>();

        [SerializeField] private Color _defaultPawColor = Color.white;

        /// <summary>
        /// Progress toward the next ownership change. Only server paths write it, and every write
        /// clamps it between 0 and _captureTime. It belongs to whichever team is in _capturingTeam,
        /// and it returns to 0 on capture, block and reset.
        /// </summary>
        [AllowMutableSyncType] [SerializeField]
        public SyncVar<float> _captureProgress = new SyncVar<float>();

        /// <summary>
        /// While this is true the server freezes capture: progress stays 0, OnEnter ignores
        /// arrivals, and the owning team's block particles replace its shield.
        /// </summary>
        [AllowMutableSyncType] [SerializeField]
        public SyncVar<bool> IsBlocked = new SyncVar<bool>();

        [SerializeField] private MeshRenderer _paw;
        [SerializeField] private Color _bluePawColor;
        [SerializeField] private Color _yellowPawColor;
        [SerializeField] private BlueParticles _blueParticles;
        [SerializeField] private RedParticles _redParticles;
        [SerializeField] private NeutralParticles _neutralParticles;
        [SerializeField] private TriggerEvent _triggerEvent;

        /// <summary>
        /// Occupants currently inside the trigger. Server handlers fill it for the capture logic
        /// and client handlers fill it for the UI; on a host both write this same list, and the
        /// Contains checks keep each enemy in it once. Destroyed entries become Unity-null and are
        /// pruned each frame by CleanupDestroyedPlayers.
        /// </summary>
        private readonly List<Game.Enemy.Enemy> _playersInTrigger = new List<Game.Enemy.Enemy>();
        public int BluePlayersInPoint => _playersInTrigger.Count(p =>
            p != null && p.GetTeam() == TeamType.Blue);
        /// <summary>
        /// Counts TeamType.Red occupants, matching GetPawColor, which shows the Red team with
        /// _yellowPawColor.
        /// </summary>
        public int YellowPlayersInPoint => _playersInTrigger.Count(p =>
            p != null && p.GetTeam() == TeamType.Red);

        /// <summary>
        /// Progress lost per second when the point is empty or when the owner stands in it alone;
        /// at 0.2, a full 10-second bar takes 50 seconds to drain. A lone rival team on a neutral
        /// point drains five times faster, at 1 per second.
        /// </summary>
        private float _decayRate = 0.2f;
        /// <summary>
        /// _isCapturing and _capturingTeam are server-only and not synced. They decide which team
        /// the progress belongs to and whether an attack on an owned point is new enough to
        /// announce.
        /// </summary>
        private bool _isCapturing = false;
        private TeamType _capturingTeam = TeamType.None;
        /// <summary>
        /// Scales only the growth of progress, never its decay. SetCaptureSpeedMultiplier sets it
        /// and ResetPoint restores it to 1.
        /// </summary>
        private float _captureSpeedMultiplier = 1f;
        
        /// <summary>
        /// Stops the client trigger handlers from being added twice, since both OnEnable and Start
        /// try to subscribe.
        /// </summary>
        private bool _isSetupOnClient;

        /// <summary>
        /// Raised on the server right after ControllingTeam takes the new owner, with that owner as
        /// the argument.
        /// </summary>
        public event Action<CapturePoint, TeamType> OnPointCaptured;

        /// <summary>
        /// Raised on the server from every path of UpdateCaptureLogic, so listeners get a fresh
        /// snapshot each frame, plus once per SetBlocked call.
        /// </summary>
        public event Action<CapturePoint, CaptureData> OnCaptureDataChanged;
        
        /// <summary>
        /// Point index set by InitializePoint and copied into every CaptureViewClientData this
        /// point sends.
        /// </summary>
        public readonly SyncVar<int> _index = new SyncVar<int>();

        #region Unity LifeCycle

        private void OnEnable()
            => SubscribeClient();

        private void OnDisable()
            => UnsubscribeClient();

        private void OnDestroy()
            => UnsubscribeClient();

        /// <summary>
        /// Retries the subscription in case IsClientInitialized was still false during OnEnable; if
        /// OnEnable already subscribed, the _isSetupOnClient flag makes this a no-op.
        /// </summary>
        private void Start()
            => SubscribeClient();

        #endregion

        #region Client handle subscribtion

        /// <summary>
        /// Subscribes only when running as an initialized client. Otherwise the flag stays false,
        /// so a later call can try again.
        /// </summary>
        private void SubscribeClient()
        {
            if (_isSetupOnClient)
                return;

            if (_triggerEvent != null)
            {
                if (IsClientInitialized)
                {
                    _triggerEvent.OnTriggerEnterEvent += OnEnterClient;
                    _triggerEvent.OnTriggerExitEvent += OnExitClient;

                    _isSetupOnClient = true;
                }
            }
        }

        /// <summary>
        /// Mirrors SubscribeClient. If IsClientInitialized is already false at this point, the
        /// handlers stay attached and the flag stays set.
        /// </summary>
        private void UnsubscribeClient()
        {
            if (!_isSetupOnClient)
                return;

            if (_triggerEvent != null)
            {
                if (IsClientInitialized)
                {
                    _triggerEvent.OnTriggerEnterEvent -= OnEnterClient;
                    _triggerEvent.OnTriggerExitEvent -= OnExitClient;

                    _isSetupOnClient = false;
                }
            }
        }

        private void Setup()
        {
            if (_triggerEvent == null)
            {
                _triggerEvent = GetComponentInChildren<TriggerEvent>();
            }
        }

        #endregion

        /// <summary>
        /// Server-only round start. Each call adds the OnChange and trigger handlers again, and
        /// only ResetPoint removes them, so calls must alternate with ResetPoint or every handler
        /// would run twice.
        /// </summary>
        [Server]
        public void InitializePoint(int index)
        {
            ControllingTeam.Value = TeamType.None;
            // Subscribed after the field is set to None, so the reset to neutral does not raise
            // the handler; ResetPoint removes this subscription and the trigger ones below.
            ControllingTeam.OnChange += OnControllingTeamChanged;
            _captureProgress.Value = 0f;
            _capturingTeam = TeamType.None;
            _isCapturing = false;

            // Occupants from before initialization are dropped; only trigger enter events after
            // this point add new ones.
            _playersInTrigger.Clear();

            _index.Value = index;

            if (_triggerEvent != null)
            {
                _triggerEvent.OnTriggerEnterEvent += OnEnter;
                _triggerEvent.OnTriggerExitEvent += OnExit;
            }

            Debug.Log($"Точка захвата '{_pointName}' инициализирована");
        }


        /// <summary>
        /// Server-side reaction to ownership changes. The asServer check keeps the client-side
        /// callback from doing anything, and equal values are ignored. It sends the sound RPC and
        /// the visual RPC, passing the current block state so that a blocked owner shows block
        /// particles rather than shield particles.
        /// </summary>
        private void OnControllingTeamChanged(TeamType oldValue, TeamType newValue, bool asServer)
        {
            if (!asServer)
                return;
            
            if(oldValue == newValue)
                return;
            
            Color newColor = GetPawColor(newValue);
            Observer_OnControllingTeamChanged(oldValue, newValue);
            
            Observer_ChangePawColor(newColor, newValue, IsBlocked.Value);
        }

        /// <summary>
        /// Neutral results are skipped, so a point returning to None plays no sound on clients.
        /// </summary>
        [ObserversRpc(ExcludeServer = true)]
        private void Observer_OnControllingTeamChanged(TeamType oldValue, TeamType newValue)
        {
            if (newValue == TeamType.None || newValue == oldValue)
                return;

            // Запуск после фазы подготовки
            if(GameLoop_Timer.Instance != null)
                MstTimer.WaitForSeconds(0.25f, () =>
                {
                    // The prepare flag is read 0.25 seconds after the RPC arrives, so a capture is
                    // silent if the prepare phase is on at that moment. The null check on the
                    // timer instance happens before scheduling, not inside the callback.
                    if (GameLoop_Timer.Instance.IsPrepare.Value)
                        return;
            
                    PlaySoundOnControllingTeamChanged(newValue);
                });
        }

        /// <summary>
        /// Picks the captured or lost clip by comparing the new owner with the local character's
        /// team, so every player not on the new owner's team hears the lost clip, whichever team
        /// held the point before. YG2.lang "ru" selects the Russian clips and any other value the
        /// English ones; a missing clip is skipped.
        /// </summary>
        [Client]
        private void PlaySoundOnControllingTeamChanged(TeamType newValue)
        {
            // Проигрываем звук для локального игрока
            if (newValue == InterfaceManager.Instance.Character.Info.TeamType)
            {
                AudioClip clip = YG.YG2.lang switch
                {
                    "ru" => GeneralFunc.Instance.Sound.OnMyTeamCapturedPointRu,
                    "en" => GeneralFunc.Instance.Sound.OnMyTeamCapturedPointEn,
                    _ => GeneralFunc.Instance.Sound.OnMyTeamCapturedPointEn
                };

                if (clip != null)
                {
                    SoundInvoker.Instance.PlaySound(clip);
                }
            }
            else
            {
                AudioClip clip = YG.YG2.lang switch
                {
                    "ru" => GeneralFunc.Instance.Sound.OnMyTeamLostPointRu,
                    "en" => GeneralFunc.Instance.Sound.OnMyTeamLostPointEn,
                    _ => GeneralFunc.Instance.Sound.OnMyTeamLostPointEn
                };

                if (clip != null)
                {
                    SoundInvoker.Instance.PlaySound(clip);
                }
            }
        }

        /// <summary>
        /// BufferLast makes late-joining clients receive the latest call as well. The call stops
        /// the capture, shield and block effects of both teams and the neutral capture effect.
        /// </summary>
        [ObserversRpc(ExcludeServer = true, BufferLast = true)]
        public void Observer_ResetParticles()
        {
            _blueParticles.capture.Stop();
            _redParticles.capture.Stop();
            _blueParticles.shield.Stop();
            _redParticles.shield.Stop();
            
            _blueParticles.block.Stop();
            _redParticles.block.Stop();

            _neutralParticles.capture.Stop();
        }

        /// <summary>
        /// Does nothing outside the server. Blocking wipes progress and occupants but leaves
        /// ControllingTeam untouched. Unblocking only clears the flag, so progress restarts from 0
        /// and the list refills only from later enter events.
        /// </summary>
        public void SetBlocked(bool blocked)
        {
            if (!IsServerInitialized) return;

            IsBlocked.Value = blocked;
            if (blocked)
            {
                // При блокировке сбрасываем захват, но сохраняем текущего владельца
                _captureProgress.Value = 0f;
                _isCapturing = false;
                _capturingTeam = TeamType.None;
                // Очищаем список игроков в триггере при блокировке
                _playersInTrigger.Clear();
            }

            // Sent at once, so listeners see the block state without waiting for the next Update.
            NotifyCaptureDataChanged();

            // Particle управляется в Observer_ChangePawColor
            Observer_ChangePawColor(GetPawColor(ControllingTeam.Value), ControllingTeam.Value, blocked);
        }

        /// <summary>
        /// Server-only round end: returns the point to neutral, unblocks it, restores the
        /// multiplier and removes every handler that InitializePoint added.
        /// </summary>
        [Server]
        public void ResetPoint()
        {
            ControllingTeam.Value = TeamType.None;
            ControllingTeam.OnChange -= OnControllingTeamChanged;
            _captureProgress.Value = 0f;
            _capturingTeam = TeamType.None;
            _isCapturing = false;
            IsBlocked.Value = false;
            _captureSpeedMultiplier = 1f;

            _playersInTrigger.Clear();

            if (_triggerEvent != null)
            {
                _triggerEvent.OnTriggerEnterEvent -= OnEnter;
                _triggerEvent.OnTriggerExitEvent -= OnExit;
                _triggerEvent.CleanupDestroyedObjects();
            }

            // For TeamType.None, Observer_ChangePawColor leaves both team capture effects as they
            // are, so without this call a previous owner's capture effect would keep playing. Both
            // RPCs are buffered, so late joiners receive the same pair.
            Observer_ResetParticles();

            // IsBlocked was set to false just above, so the neutral effects are shown without the
            // block particles; sent after the reset, which stops every effect.
            Observer_ChangePawColor(_defaultPawColor, TeamType.None, IsBlocked.Value);
        }

        /// <summary>
        /// Устанавливает множитель скорости захвата (бонус/штраф)
        /// </summary>
        /// <param name="multiplier">Множитель: больше 1 = быстрее, меньше 1 = медленнее</param>
        public void SetCaptureSpeedMultiplier(float multiplier)
        {
            // The value is not checked: 0 stops growth entirely, and a negative value makes
            // attackers lower progress, which is still clamped at 0.
            if (!IsServerInitialized) return;
            _captureSpeedMultiplier = multiplier;
        }

        #region Точка захвата
        
        /// <summary>
        /// A host runs both branches each frame; a dedicated server or a plain client runs one.
        /// </summary>
        private void Update()
        {
            if(IsServerInitialized)
                UpdateCaptureLogic();

            if (IsClientInitialized)
                Client_UpdateCaptureLogic();
        }

        /// <summary>
        /// Each frame, for the occupant owned by the local connection, sends one notification to
        /// each mode interface. ItsMyPoint is set when the local team owns the point, and NeedShow
        /// when the point is blocked or owned by that team. Other occupants are skipped, so nothing
        /// is sent while the local player is outside.
        /// </summary>
        [Client]
        private void Client_UpdateCaptureLogic()
        {
            // Pruned first, so the loop below reads no destroyed entries and each pruned entry has
            // already sent its hide notification.
            CleanupDestroyedPlayers();

            for (int i = 0; i < _playersInTrigger.Count; i++)
            {
                // В Client_UpdateCaptureLogic лучше проверять просто владельца или наличие игрока в списке,
                // так как IsLocalPlayer может быть false для Observer-объектов в некоторых конфигурациях FishNet
                if (_playersInTrigger[i].Owner != FishNet.InstanceFinder.ClientManager.Connection)
                    continue;

                if (_playersInTrigger[i] != null)
                {
                    CaptureViewClientData captureViewClientData = default;

                    TeamType teamEnemy = _playersInTrigger[i].GetTeam();

                    if (ControllingTeam.Value == teamEnemy)
                    {
                        captureViewClientData.ItsMyPoint = true;
                    }
                    
                    captureViewClientData.IsBlocked = IsBlocked.Value;
                    captureViewClientData.Index = _index.Value;

                    // Example: a Blue local player on a Red-owned, unblocked point gets NeedShow
                    // false; on the same point while blocked, NeedShow is true.
                    if (!IsBlocked.Value && !(ControllingTeam.Value == teamEnemy))
                    {
                        captureViewClientData.NeedShow = false;
                    }
                    else
                    {
                        captureViewClientData.NeedShow = true;
                    }
                    
                    Interface_Mode_CaptureThePoint.Instance.UpdatePointNotification(captureViewClientData);
                    Interface_Mode_KingOfTheHill.Instance.UpdatePointNotification(captureViewClientData);
                }
            }
        }

        /// <summary>
        /// Server tick, and every path ends in NotifyCaptureDataChanged. The checks run in this
        /// order: blocked, empty, contested, then by current owner. A capture can complete only on
        /// that last path.
        /// </summary>
        [Server]
        private void UpdateCaptureLogic()
        {
            // Destroyed occupants are removed before counting, so they cannot hold or contest the
            // point.
            CleanupDestroyedPlayers();

            if (_triggerEvent != null)
            {
                _triggerEvent.CleanupDestroyedObjects();
            }

            // A blocked point only clears the capture state here; SetBlocked already zeroed the
            // progress.
            if (IsBlocked.Value)
            {
                _isCapturing = false;
                _capturingTeam = TeamType.None;
                NotifyCaptureDataChanged();
                return;
            }

            // Основная логика захвата
            TeamType dominantTeam = GetDominantTeam();

            // Высчитывание процесса захвата или снятия
            if (_playersInTrigger.Count == 0)
            {
                // On an empty point, progress drains at _decayRate for whichever team had it. The
                // capture state is cleared only when progress reaches 0, so a team that returns
                // before then keeps its progress.
                if (_captureProgress.Value > 0)
                {
                    _captureProgress.Value = Mathf.Clamp(_captureProgress.Value - Time.deltaTime * _decayRate, 0f,
                        _captureTime);
                    if (_captureProgress.Value <= 0)
                    {
                        _isCapturing = false;
                        _capturingTeam = TeamType.None;
                    }
                }

                NotifyCaptureDataChanged();
                return;
            }

            // ищем кто может захватить точку
            if (dominantTeam == TeamType.None)
            {
                // Reached when both teams stand inside, or when the occupants belong to neither
                // team. Progress freezes where it is, and only _isCapturing drops; _capturingTeam
                // is kept.
                _isCapturing = false;
                NotifyCaptureDataChanged();
                return;
            }

            switch (ControllingTeam.Value)
            {
                // On a neutral point, the team alone inside claims the progress only while it is
                // 0. A rival arriving while progress is above 0 first drains it at five times
                // _decayRate and takes over once it hits 0. Example: Blue at 4 of 10, then one Red
                // alone drains 1 per second, so Red starts its own capture after 4 seconds.
                case TeamType.None:
                    // Нейтральная точка — устанавливаем захватывающую команду
                    if (_captureProgress.Value == 0f)
                    {
                        _capturingTeam = dominantTeam;
                    }

                    _isCapturing = true;

                    if (_capturingTeam == dominantTeam)
                    {
                        // Growth scales with the number of capturing occupants: three players at
                        // multiplier 1.5 add 4.5 per second.
                        _captureProgress.Value = Mathf.Clamp(_captureProgress.Value +
                                                             Time.deltaTime * _captureSpeedMultiplier *
                                                             GetPlayersInTrigger(_capturingTeam), 0f,
                            _captureTime);
                    }
                    else
                    {
                        // Противоборствующая команда снижает прогресс
                        _captureProgress.Value = Mathf.Clamp(
                            _captureProgress.Value - Time.deltaTime * _decayRate * 5f, 0f,
                            _captureTime);
                    }

                    break;

                // When Blue owns the point, Blue alone inside only drains progress toward 0. Red
                // alone inside takes the progress over and grows it from its current value.
                case TeamType.Blue:
                    if (dominantTeam == TeamType.Blue)
                    {
                        // Команда-владелец защищает точку — прогресс снимается только присутствием
                        _captureProgress.Value = Mathf.Clamp(
                            _captureProgress.Value - Time.deltaTime * _decayRate, 0f,
                            _captureTime);
                    }
                    else
                    {
                        // Засчитываем попытку захвата: флаг сброшен, не знаем кто начал, или был другой захватчик
                        if ((!_isCapturing || _capturingTeam != dominantTeam) && ControllingTeam.Value != TeamType.None)
                        {
                            // Sent only while _isCapturing is false or tracks a different team;
                            // both are set right after, so the RPC fires on the first frame of an
                            // attack rather than every frame. The first argument is the attacking
                            // side, so only players outside the attacking team hear the warning.
                            Observer_OnTeamTryCapture(TeamType.Red, dominantTeam);
                        }

                        _capturingTeam = dominantTeam;
                        _isCapturing = true;
                        _captureProgress.Value = Mathf.Clamp(
                            _captureProgress.Value + Time.deltaTime * _captureSpeedMultiplier *
                            GetPlayersInTrigger(_capturingTeam), 0f, _captureTime);
                    }

                    break;

                // Mirror of the Blue case with the teams swapped.
                case TeamType.Red:
                    if (dominantTeam == TeamType.Red)
                    {
                        // Команда-владелец защищает точку — прогресс снимается только присутствием
                        _captureProgress.Value = Mathf.Clamp(
                            _captureProgress.Value - Time.deltaTime * _decayRate, 0f,
                            _captureTime);
                    }
                    else
                    {
                        // Засчитываем попытку захвата: флаг сброшен, не знаем кто начал, или был другой захватчик
                        if ((!_isCapturing || _capturingTeam != dominantTeam) && ControllingTeam.Value != TeamType.None)
                        {
                            Observer_OnTeamTryCapture(TeamType.Blue, dominantTeam);
                        }
                        
                        _capturingTeam = dominantTeam;
                        _isCapturing = true;
                        _captureProgress.Value = Mathf.Clamp(
                            _captureProgress.Value + Time.deltaTime * _captureSpeedMultiplier *
                            GetPlayersInTrigger(_capturingTeam), 0f, _captureTime);
                    }

                    break;
            }

            // Проверяем завершение захвата
            if (_captureProgress.Value >= _captureTime)
            {
                // Progress only grows for _capturingTeam, so the team that filled the bar becomes
                // the owner, and all capture state resets. The ControllingTeam change reaches
                // OnControllingTeamChanged for the client RPCs, and OnPointCaptured reports the
                // new owner.
                ControllingTeam.Value = _capturingTeam;
                _captureProgress.Value = 0f;
                _isCapturing = false;
                _capturingTeam = TeamType.None;

                OnPointCaptured?.Invoke(this, ControllingTeam.Value);
            }

            // Уведомляем об изменении для синхронизации UI и клиентов
            NotifyCaptureDataChanged();
        }
        
        /// <summary>
        /// Plays nothing for members of the attacking team or of the dominant team. The nested
        /// checks skip the sound when the sound objects are absent.
        /// </summary>
        [ObserversRpc]
        private void Observer_OnTeamTryCapture(TeamType team, TeamType dominantTeam)
        {
            bool isCurrentTeam = team == InterfaceManager.Instance.Character.Info.TeamType;

            if (isCurrentTeam)
                return;
            
            if(dominantTeam == InterfaceManager.Instance.Character.Info.TeamType)
                return;
            
            if (SoundInvoker.Instance != null)
            {
                if (GeneralFunc.Instance.Sound != null)
                {
                    AudioClip clip = YG.YG2.lang switch
                    {
                        "ru" => GeneralFunc.Instance.Sound.OnEnemyTryCapturePointRu,
                        "en" => GeneralFunc.Instance.Sound.OnEnemyTryCapturePointEn,
                        _ => GeneralFunc.Instance.Sound.OnEnemyTryCapturePointEn
                    };

                    if (clip != null)
                    {
                        SoundInvoker.Instance.PlaySound(clip);
                    }
                }
            }
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift entries not yet visited. A destroyed
        /// entry compares equal to null through Unity's overloaded ==. Before each one is removed,
        /// a hide notification with NeedShow false goes to both mode interfaces; this runs on the
        /// server too.
        /// </summary>
        private void CleanupDestroyedPlayers()
        {
            for (int i = _playersInTrigger.Count - 1; i >= 0; i--)
            {
                if (_playersInTrigger[i] == null)
                {
                    CaptureViewClientData captureViewClientData = default;

                    captureViewClientData.Index = _index.Value;
                    captureViewClientData.CapturePoint = this;

                    captureViewClientData.ItsMyPoint = false;
                    captureViewClientData.IsBlocked = IsBlocked.Value;
                    captureViewClientData.NeedShow = false;

                    Interface_Mode_CaptureThePoint.Instance.UpdatePointNotification(captureViewClientData);
                    Interface_Mode_KingOfTheHill.Instance.UpdatePointNotification(captureViewClientData);

                    _playersInTrigger.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// A team dominates only when it is alone inside: 2 Blue and 0 Red gives Blue, 1 and 1
        /// gives None, and occupants of neither team also give None.
        /// </summary>
        private TeamType GetDominantTeam()
        {
            if (_playersInTrigger.Count == 0) return TeamType.None;

            int blueCount = _playersInTrigger.Count(p =>
                p != null && p.GetTeam() == TeamType.Blue);
            int redCount = _playersInTrigger.Count(p =>
                p != null && p.GetTeam() == TeamType.Red);


            if (blueCount > 0 && redCount == 0) return TeamType.Blue;
            if (redCount > 0 && blueCount == 0) return TeamType.Red;

            // Если обе команды представлены, ничего не захватывается
            return TeamType.None;
        }
        
        /// <summary>
        /// Counts only non-null occupants of the given team; the capture logic uses the result as
        /// the growth per second before the multiplier.
        /// </summary>
        private int GetPlayersInTrigger(TeamType team)
        {
            return _playersInTrigger.Count(p =>
                p != null && p.GetTeam() == team);
        }
        
        /// <summary>
        /// Adds each collider's Enemy once. Unlike OnEnter, it does not consult IsBlocked or
        /// null-check the colliders.
        /// </summary>
        [Client]
        private void OnEnterClient(Collider[] other)
        {
            for (int i = 0; i < other.Length; i++)
            {
                if (other[i].gameObject.TryGetComponent(out Game.Enemy.Enemy enemy))
                {
                    if (!(_playersInTrigger.Contains(enemy)))
                    {
                        _playersInTrigger.Add(enemy);
                    }
                }
            }
        }
        
        /// <summary>
        /// Ignores every arrival while blocked. Colliders without an Enemy component are skipped,
        /// and an enemy already listed is not added twice.
        /// </summary>
        [Server]
        private void OnEnter(Collider[] other)
        {
            if (IsBlocked.Value)
                return;

            for (int i = 0; i < other.Length; i++)
            {
                if (other[i] != null && other[i].gameObject != null &&
                    other[i].gameObject.TryGetComponent(out Game.Enemy.Enemy enemy))
                {
                    if (!(_playersInTrigger.Contains(enemy)))
                    {
                        _playersInTrigger.Add(enemy);
                    }
                }
            }
        }

        /// <summary>
        /// Sends a hide notification for any listed enemy that leaves, not only the local one,
        /// before removing it. Client_UpdateCaptureLogic stops sending once the local player is
        /// gone, so this hide is what clears the notification.
        /// </summary>
        [Client]
        private void OnExitClient(Collider other)
        {
            if (other != null && other.gameObject != null &&
                other.gameObject.TryGetComponent(out Game.Enemy.Enemy enemy))
            {
                if (_playersInTrigger.Contains(enemy))
                {
                    CaptureViewClientData captureViewClientData = default;

                    captureViewClientData.Index = _index.Value;
                    captureViewClientData.CapturePoint = this;

                    captureViewClientData.ItsMyPoint = false;
                    captureViewClientData.IsBlocked = IsBlocked.Value;
                    captureViewClientData.NeedShow = false;

                    Interface_Mode_CaptureThePoint.Instance.UpdatePointNotification(captureViewClientData);
                    Interface_Mode_KingOfTheHill.Instance.UpdatePointNotification(captureViewClientData);

                    _playersInTrigger.Remove(enemy);
                }
            }
        }

        /// <summary>
        /// Removing an enemy that was never added, such as one that entered while blocked, does
        /// nothing.
        /// </summary>
        [Server]
        private void OnExit(Collider other)
        {
            if (other != null && other.gameObject != null &&
                other.gameObject.TryGetComponent(out Game.Enemy.Enemy enemy))
            {
                if (_playersInTrigger.Contains(enemy))
                {
                    _playersInTrigger.Remove(enemy);
                }
            }
        }

        /// <summary>
        /// Builds the same snapshot as GetCaptureData and raises OnCaptureDataChanged. The occupant
        /// counts are recomputed from the list on every call.
        /// </summary>
        private void NotifyCaptureDataChanged()
        {
            var data = new CaptureData(
                ControllingTeam.Value,
                _captureProgress.Value,
                _captureTime,
                _captureTime,
                _isCapturing,
                _capturingTeam,
                BluePlayersInPoint,
                YellowPlayersInPoint,
                IsBlocked.Value
            );

            OnCaptureDataChanged?.Invoke(this, data);
        }

        /// <summary>
        /// Returns the current snapshot without raising the event.
        /// </summary>
        public CaptureData GetCaptureData()
        {
            return new CaptureData(
                ControllingTeam.Value,
                _captureProgress.Value,
                _captureTime,
                _captureTime,
                _isCapturing,
                _capturingTeam,
                BluePlayersInPoint,
                YellowPlayersInPoint,
                IsBlocked.Value
            );
        }
        #endregion
        
        /// <summary>
        /// Buffered, so a late joiner sees the latest color and effects. The renderer's material
        /// property gives this renderer its own material instance, so other renderers sharing the
        /// material keep their color. For TeamType.None, neither team capture effect is touched.
        /// </summary>
        [ObserversRpc(ExcludeServer = true, BufferLast = true)]
        private void Observer_ChangePawColor(Color color, TeamType team, bool blocked)
        {
            _paw.material.color = color;

            if (team == TeamType.Blue)
            {
                _blueParticles.capture.Play();
                _redParticles.capture.Stop();
            }
            else if (team == TeamType.Red)
            {
                _redParticles.capture.Play();
                _blueParticles.capture.Stop();
            }

            UpdateShieldAndBlockEffects(team, blocked);
        }
        
        /// <summary>
        /// Red maps to _yellowPawColor; None and any other value fall back to _defaultPawColor.
        /// </summary>
        private Color GetPawColor(TeamType team)
        {
            return team switch
            {
                TeamType.Blue => _bluePawColor,
                TeamType.Red => _yellowPawColor,
                _ => _defaultPawColor
            };
        }
        
        /// <summary>
        /// Stops all five shield, block and neutral effects, then plays one of them. That is the
        /// owner's block effect when blocked, its shield otherwise, or the neutral capture effect
        /// for TeamType.None, where the blocked flag is ignored.
        /// </summary>
        private void UpdateShieldAndBlockEffects(TeamType team, bool blocked)
        {
            _blueParticles.shield.Stop();
            _redParticles.shield.Stop();
            _blueParticles.block.Stop();
            _redParticles.block.Stop();
            _neutralParticles.capture.Stop();

            if (team == TeamType.Blue)
            {
                if (blocked)
                {
                    _blueParticles.block.Play();
                }
                else
                {
                    _blueParticles.shield.Play();
                }
            }
            else if (team == TeamType.Red)
            {
                if (blocked)
                {
                    _redParticles.block.Play();
                }
                else
                {
                    _redParticles.shield.Play();
                }
            }
            else if (team == TeamType.None)
            {
                _neutralParticles.capture.Play();
            }
        }
    }
}
