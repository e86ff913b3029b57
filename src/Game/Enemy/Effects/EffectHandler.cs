/*
 * Keeps the list of timed effects active on one enemy and advances them together at a fixed
 * interval. Only the server changes the list. Register adds an effect, or restarts the running one
 * of the same type. When a damaging effect ends, every entry of its type is removed and observers
 * are told to turn its visual off. A coroutine calls TickEffects every 0.1 seconds, and observers
 * play or stop the fire particles as burning starts or stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Object;
using General;
using UnityEngine;

namespace Game.Enemy.Effects
{
    /// <summary>
    /// Pairs an effect with a network object; Register compares that object's owner with the
    /// enemy's owner.
    /// </summary>
    [Serializable]
    public struct EffectInfo
    {
        public Effect Main;
        public NetworkObject Object;

        public EffectInfo(Effect main, NetworkObject netObject)
        {
            Main = main;
            Object = netObject;
        }

    }

    public class EffectHandler : NetworkBehaviour
    {
        [SerializeField] private Transform _particleParent;
        [SerializeField] private ParticleSystem _particleFire;

        public List<EffectInfo> EffectsList { get; private set; } = new List<EffectInfo>();

        /// <summary>
        /// Serves as both the wait between ticks and the elapsed time passed to each Tick, so 0.1
        /// gives ten ticks per second.
        /// </summary>
        private float _tickTime = 0.1f;
        private Coroutine _tickCorutine;

        private IEnemy _enemy;

        /// <summary>
        /// Waits before ticking, so an effect gets its first Tick one interval after the loop
        /// starts; the loop has no exit of its own.
        /// </summary>
        private IEnumerator TickCorutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(_tickTime);

                if (EffectsList.Count > 0)
                {
                    TickEffects();
                }
            }
        }

        public void Init(IEnemy enemy)
        {
            _enemy = enemy;
            if (_tickCorutine == null)
            {
                _tickCorutine = StartCoroutine(TickCorutine());
            }
        }

        /// <summary>
        /// Off the server, a call only resolves the enemy and runs the owner check; nothing is
        /// stored.
        /// </summary>
        public void Register(EffectInfo effect)
        {
            if (effect.Object != null)
            {   
                // Init may not have run yet, so the enemy is found from the hierarchy root before
                // its owner is read.
                if(_enemy == null)
                {
                    _enemy = gameObject.transform.root.GetComponentInChildren<Enemy>();
                }

                // An effect whose source is owned by the same connection as this enemy is ignored.
                if (effect.Object.Owner == _enemy.GetNetworkObject().Owner)
                {
                    return;
                }
            }

            if (_enemy == null)
            {
                _enemy = gameObject.transform.root.GetComponentInChildren<Enemy>();
            }

            if (IsServerInitialized)
            {
                if (_tickCorutine == null)
                {
                    _tickCorutine = StartCoroutine(TickCorutine());
                }

                // Find returns a default EffectInfo with a null Main when nothing matches. A
                // second Burning while one is active restarts the existing effect and drops the
                // new one, so effects of one type never stack.
                var findEffect = EffectsList.Find(x => x.Main.Type == effect.Main.Type);
                if (findEffect.Main != null)
                {
                    findEffect.Main.Restart();
                    return;
                }

                if (effect.Main is EffectDamagable eff)
                {
                    eff.Init(_enemy);
                    EffectInfo info = new EffectInfo(eff, _enemy.GetNetworkObject());
                    if (_enemy is Enemy enemy)
                    {
                        // Only damaging effects on an Enemy get the end subscription and the
                        // enable broadcast; other effects are added silently.
                        effect.Main.OnEndEvent += OnEffectEnd;
                        Observer_OnEffectStateChange(effect.Main.Type, true);
                    }
                }

                EffectsList.Add(effect);
            }
        }

        private void ReleaseAllEffectsOfType(EffectInfo effectType)
        {
            // Walks backwards so RemoveAt does not shift entries that have not been visited yet.
            for (int i = EffectsList.Count - 1; i >= 0; i--)
            {
                var currentEffect = EffectsList[i];
                if (currentEffect.Main != null && currentEffect.Main.Type == effectType.Main.Type)
                {
                    currentEffect.Main.OnEndEvent -= OnEffectEnd;
                    EffectsList.RemoveAt(i);
                }
            }
        }


        private void TickEffects()
        {
            for (int i = EffectsList.Count - 1; i >= 0; i--)
            {
                var effect = EffectsList[i];
                // Entries whose Main has become null are purged instead of ticked.
                if (effect.Main == null)
                {
                    EffectsList.RemoveAt(i);
                    continue;
                }
                effect.Main.Tick(_tickTime);
            }
        }

        // The end subscription's handler, one delegate so ReleaseAllEffectsOfType can remove it
        private void OnEffectEnd(Effect effect) => OnEffectEnd(new EffectInfo(effect, null));

        /// <summary>
        /// Clears the type from the list before broadcasting the disable.
        /// </summary>
        [Server]
        private void OnEffectEnd(EffectInfo effect)
        {
            ReleaseAllEffectsOfType(effect);
            Observer_OnEffectStateChange(effect.Main.Type, false);
        }

        [ObserversRpc(ExcludeServer = true, RunLocally = true)]
        private void Observer_OnEffectStateChange(EffectType effectType, bool isEnable)
        {
            // The owning client never toggles these particles.
            if (IsOwner)
            {
                return;
            }

            switch (effectType)
            {
                // Only burning has a visual; poisoning and other types change nothing here.
                case EffectType.Burning:

                    if (_particleFire == null)
                    {
                        break;
                    }

                    if (isEnable)
                    {
                        _particleFire.Play();
                    }
                    else
                    {
                        _particleFire.Stop();
                    }
                    break;
                case EffectType.Poisoning:
                    break;
                default:
                    break;
            }
        }
    }
}
