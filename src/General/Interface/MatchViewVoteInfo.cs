/*
 * A vote card: it stores its tally and shows it as text, and lets the collector toggle its outline
 * image and button, both inherited from MatchViewInfo.
 */
using FishNet.Managing;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class MatchViewVoteInfo : MatchViewInfo
    {
        [SerializeField ] private Text _textCount;

        public int Count { get; private set; }

        public void SetCount(int count)
        {
            Count = count;
            _textCount.text = Count.ToString();
        }

        public void SetOutline(bool enabled)
        {
                ImageOutline.enabled = enabled;
        }

        public void SetInteractable(bool interactable)
        {
            _button.interactable = interactable;
        }
    }
}
