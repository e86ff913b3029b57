/*
 * Timer contract that raises a tick event and an end event, each passing an Effect.
 */
using System;

public interface ITimer
{
    event Action<Effect> OnTickEvent;

    event Action<Effect> OnEndEvent;
}
