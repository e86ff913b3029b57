/*
 * Countdown effects: a caller passes elapsed time to Tick, and each call raises OnTickEvent,
 * subtracts the time and runs the OnTick hook. On the call that reaches zero it also raises
 * OnEndEvent and OnTickEnd, and after that Tick does nothing until Restart refills the remaining
 * time. EffectDamagable spreads Value damage across the duration and applies it to an IEnemy given
 * through Init.
 */
using System;
using FishNet.Object;
using Game.Enemy;
using General.Interface;
using UnityEngine;

[Serializable]
public class Effect : ITimer
{
    public NetworkObject EnemyWhoInvoke { get; set; }
    [SerializeField]
    protected EffectType _type;
    public EffectType Type => _type;
    public float Duration { get; private set; }
    public int Value { get; private set; }
    /// <summary>
    /// Looked up from _type when read, so a subclass constructor that sets _type is seen.
    /// </summary>
    public EffectData Data => General.GeneralFunc.Instance.Const.Effects.Find(x => x.EffectType == _type)?.EffectData;

    public float DurationCurrent { get; private set; }

    public event Action<Effect> OnTickEvent;
    public event Action<Effect> OnEndEvent;

    public Effect(int value, float duration)
    {
        Value = value;
        Duration = duration;
        DurationCurrent = Duration;
    }

    public Effect(int value, float duration, NetworkObject enemyWhoInvoke)
    {
        Value = value;
        Duration = duration;
        DurationCurrent = Duration;
        EnemyWhoInvoke = enemyWhoInvoke;
    }

    public void Tick(float time)
    {
        // Once expired, further calls return here, so the end event and hook fire only once per
        // run.
        if (DurationCurrent <= 0)
        {
            return;
        }

        OnTickEvent?.Invoke(this);

        DurationCurrent -= time;

        OnTick();

        if (DurationCurrent <= 0)
        {
            OnEndEvent?.Invoke(this);
            OnTickEnd();
        }
    }

    public virtual void OnTick() { }
    public virtual void OnTickEnd() { }

    public void Restart()
    {
        DurationCurrent = Duration;
        OnRestart();
    }

    protected virtual void OnRestart() { }
}


public abstract class EffectDamagable : Effect
{
    IEnemy _enemy;
    public EffectDamagable(int value, float duration) : base(value, duration)
    {
    }
    float _accumulatedDamage = 0f;

    /// <summary>
    /// Must run before the first tick that deals damage, since OnTick calls ApplyDamage on this
    /// enemy.
    /// </summary>
    public void Init(IEnemy enemy)
    {
        _enemy = enemy;
    }

    public override void OnTick()
    {
        // Рассчитываем количество урона для текущего тика
        float tickInterval = 0.1f; // Интервал тика
        // Assumes one Tick every 0.1 s. Example: Value 10 with Duration 2 gives 20 ticks of 0.5
        // each, so 1 damage lands on every second tick.
        float tickDamage = Value / (Duration / tickInterval);

        // Накопление урона до достижения 1 единицы
        _accumulatedDamage += tickDamage;

        // Применяем урон только если накопленный урон больше или равен 1 единице
        int damageToApply = (int)_accumulatedDamage;
        // Only the fractional remainder carries over to the next tick, so no damage is lost to
        // truncation.
        _accumulatedDamage -= damageToApply; // Сбрасываем накопленный урон

        if (damageToApply > 0)
        {
            DamageData damageData = new DamageData(damageToApply, null);

            if (EnemyWhoInvoke != null)
            {
                damageData.EnemyObject = EnemyWhoInvoke;
            }

            _enemy.ApplyDamage(damageData);
        }
    }
}
