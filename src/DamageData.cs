/*
 * Carries one hit's damage amount and the networked object it targets. The two-argument
 * constructor leaves NeedApplayShooter false, and the three-argument one sets it explicitly.
 */
using FishNet.Object;
using UnityEngine;

public struct DamageData
{
    public int Damage;
    public NetworkObject EnemyObject;
    public bool NeedApplayShooter;

    public DamageData(int damage, NetworkObject enemyObject)
    {
        Damage = damage;
        EnemyObject = enemyObject;
        NeedApplayShooter = false;
    }

    public DamageData(int damage, NetworkObject enemyObject, bool needApplayShooter)
    {
        Damage = damage;
        EnemyObject = enemyObject;
        NeedApplayShooter = needApplayShooter;
    }
}
