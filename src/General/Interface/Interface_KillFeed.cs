/*
 * Shows recent kills in a fixed set of entry slots used as a ring. Each AddKillFeed call fills the
 * next slot, animates it in, keeps it visible five seconds and then animates it out. The slot
 * index wraps at _maxEntries. A tween handle is kept per slot so that reusing a slot or disabling
 * the panel can stop its running animation. Start creates that array, so it must run before
 * AddKillFeed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class Interface_KillFeed : Interface_Base
    {
        [SerializeField] private GridLayoutGroup _killFeedGrid;
        [SerializeField] private KillFeedEntry[] _killFeedEntries;
        /// <summary>
        /// Must not exceed the number of entries in _killFeedEntries, or the slot index runs past
        /// the arrays; with 5 slots, the sixth kill reuses slot 0.
        /// </summary>
        [SerializeField] private int _maxEntries = 5;

        private int _currentEntryIndex = 0;
        private Tween[] _entryTweens;

        public void Start()
        {
            _entryTweens = new Tween[_killFeedEntries.Length];
            foreach (KillFeedEntry entry in _killFeedEntries)
            {
                entry.Hide();
            }
        }

        public void AddKillFeed(string killerName, string victimName, TeamType killerTeam, TeamType victimTeam)
        {
            // Stops the earlier timer on a reused slot so its animate-out does not hide the new
            // entry.
            if (_entryTweens[_currentEntryIndex] != null && _entryTweens[_currentEntryIndex].IsActive())
            {
                _entryTweens[_currentEntryIndex].Kill();
            }
            
            _killFeedEntries[_currentEntryIndex].SetKillInfo(killerName, victimName, killerTeam, victimTeam);
            _entryTweens[_currentEntryIndex] = _killFeedEntries[_currentEntryIndex].AnimateIn();
            
            float displayDuration = 5f;
            // Copied so the completion callback clears this slot, not whatever _currentEntryIndex
            // holds when it fires.
            int entryIndex = _currentEntryIndex;
            _entryTweens[_currentEntryIndex] = DOTween.Sequence()
                .AppendInterval(displayDuration)
                .Append(_killFeedEntries[_currentEntryIndex].AnimateOut())
                .OnComplete(() => {
                    _entryTweens[entryIndex] = null;
                });
            
            _currentEntryIndex = (_currentEntryIndex + 1) % _maxEntries;
        }

        public override void Enable()
        {
            base.Enable();

            foreach (KillFeedEntry entry in _killFeedEntries)
            {
                entry.Hide();
            }

            // Each enable starts writing from the first slot again.
            _currentEntryIndex = 0;
        }

        public override void Disable()
        {
            base.Disable();
            
            // Null when Disable runs before Start has created the array.
            if (_entryTweens == null)
            {
                return;
            }
            foreach (var tween in _entryTweens)
            {
                if (tween != null && tween.IsActive())
                {
                    tween.Kill();
                }
            }
        }
    }
}
