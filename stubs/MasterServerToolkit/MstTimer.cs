// Stand-in for MasterServerToolkit: MstTimer, waits on the peer's clock, checked each frame by a hidden driver kept
// across scene loads.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MasterServerToolkit.Networking
{
    public static class MstTimer
    {
        static readonly List<(Func<bool> ready, Action done)> Waits = new List<(Func<bool>, Action)>();
        static Driver _driver;

        public static void WaitForSeconds(float time, Action callback)
        {
            float at = Time.time + time;
            Add(() => Time.time >= at, callback);
        }

        /// <summary>The callback gets true once the condition holds, or false when the timeout passes first.</summary>
        public static void WaitUntil(Func<bool> condition, Action<bool> callback, float timeout)
        {
            float at = Time.time + timeout;
            bool met = false;
            Add(() => (met = condition()) || Time.time >= at, () => callback?.Invoke(met));
        }

        static void Add(Func<bool> ready, Action done)
        {
            if (!_driver)
            {
                var go = new GameObject("MstTimer") { hideFlags = HideFlags.HideAndDontSave };
                UnityEngine.Object.DontDestroyOnLoad(go);
                _driver = go.AddComponent<Driver>();
            }
            Waits.Add((ready, done));
        }

        sealed class Driver : MonoBehaviour
        {
            void Update()
            {
                foreach (var wait in Waits.ToArray())
                {
                    try
                    {
                        if (!wait.ready()) continue;
                        Waits.Remove(wait);
                        wait.done?.Invoke();
                    }
                    catch (Exception e)
                    {
                        Waits.Remove(wait);
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
