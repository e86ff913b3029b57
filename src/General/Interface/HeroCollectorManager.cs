/*
 * Tracks registered hero preview cards and coordinates their selection. Each registered card's
 * click event is routed to OnHeroSelected, which deselects the previously recorded card and
 * records the card whose index matches. OnSceneSwitch clears the record and deselects every card,
 * and OnDestroy detaches from all cards.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace General.Interface
{
    public class HeroCollectorManager : MonoBehaviour
    {
        private List<HeroCollectorPreview> _heroPreviews = new List<HeroCollectorPreview>();
        private HeroCollectorPreview _currentSelectedHero;

        public void OnSceneSwitch()
        {
            _currentSelectedHero = null;

            for (int i = 0; i < _heroPreviews.Count; i++)
            {
                if (_heroPreviews[i] != null)
                {
                    _heroPreviews[i].Deselect();
                }
            }
        }

        public void RegisterHeroPreview(HeroCollectorPreview preview)
        {
            // The Contains check keeps a card from being listed or subscribed twice.
            if (!_heroPreviews.Contains(preview))
            {
                _heroPreviews.Add(preview);
                preview.OnClickEvent += OnHeroSelected;
            }
        }

        public void UnregisterHeroPreview(HeroCollectorPreview preview)
        {
            if (_heroPreviews.Contains(preview))
            {
                _heroPreviews.Remove(preview);
                preview.OnClickEvent -= OnHeroSelected;
            }
        }

        private void OnHeroSelected(HeroConfig heroConfig, int heroIndex)
        {
            if (_currentSelectedHero != null)
            {
                _currentSelectedHero.Deselect();
            }

            // The clicked card has already marked itself selected before raising the event. Find
            // returns the first card with that index, so duplicate indices resolve to the earliest
            // registered card.
            _currentSelectedHero = _heroPreviews.Find(x => x.GetHeroIndex() == heroIndex);
        }

        private void OnDestroy()
        {
            foreach (var preview in _heroPreviews)
            {
                if (preview != null)
                {
                    preview.OnClickEvent -= OnHeroSelected;
                }
            }
            _heroPreviews.Clear();
        }
    }
}
