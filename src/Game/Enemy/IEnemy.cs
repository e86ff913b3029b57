/*
 * Contract for damageable characters. It covers reading and changing health, full heal and
 * respawn, team and network identity, and events raised on damage, damage with a direction, heal
 * and death.
 */
using FishNet.Object;
using General;
using System;
using UnityEngine;

namespace Game.Enemy
{
    public interface IEnemy : IDamageable
    {
        public event Action<int> OnEnemyDamageEvent;

        public event Action<int, Vector3> OnEnemyDamageWithDirectionEvent;

        public event Action OnEnemyHealEvent;

        public event Action<bool> OnEnemyDeathEvent;

        void AddHealth(int health, bool addExtraHealth);

        int GetCurrentHealth();

        int GetMaxHealth();

        int GetMaxHealthWithExtraHeal();

        void Respawn();

        void MakeFullHealth();

        TeamType GetTeam();

        int GetInstance();

        NetworkObject GetNetworkObject();
    }
}
