/*
 * Represents one row of the kill feed. SetKillInfo fills in the killer and victim names, colors
 * each by team and makes the row visible. AnimateIn and AnimateOut return DOTween sequences so a
 * caller can chain or wait on them. AnimateOut ends by hiding the row so it can be reused.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace General.Interface
{
    [System.Serializable]
    public class KillFeedEntry : MonoBehaviour
    {
        [SerializeField] private Text _killerName;
        [SerializeField] private Text _victimName;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private RectTransform _rectTransform;
        
        public void SetKillInfo(string killerName, string victimName, TeamType killerTeam, TeamType victimTeam)
        {
            _killerName.text = killerName;
            _victimName.text = victimName;
        
            // Устанавливаем цвета в зависимости от команд
            Color killerColor = GetTeamColor(killerTeam);
            // Blue maps to light blue, Red to light red, and any other team to white.
            Color victimColor = GetTeamColor(victimTeam);
        
            _killerName.color = killerColor;
            _victimName.color = victimColor;
        
            // Сбрасываем состояние
            Show();
        }

        public void Show()
        {
            _canvasGroup.alpha = 1f;
            _rectTransform.gameObject.SetActive(true);
        }

        public void Hide()
        {
            _canvasGroup.alpha = 0f;
            _rectTransform.gameObject.SetActive(false);
        }

        public Tween AnimateIn()
        {
            // Starting from zero scale and full transparency lets the entry pop in. Join runs both
            // tweens together, so the sequence lasts 0.3 s, with OutBack overshooting past full
            // size before settling.
            _rectTransform.localScale = Vector3.zero;
            _canvasGroup.alpha = 0f;

            return DOTween.Sequence()
                .Join(_rectTransform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack))
                .Join(_canvasGroup.DOFade(1f, 0.2f));
        }

        public Tween AnimateOut()
        {
            return DOTween.Sequence()
                .Join(_rectTransform.DOScale(Vector3.zero, 0.2f).SetEase(Ease.InBack))
                .Join(_canvasGroup.DOFade(0f, 0.2f))
                .OnComplete(() => Hide());
        }
        
        
        private Color GetTeamColor(TeamType teamType)
        {
            switch(teamType)
            {
                case TeamType.Blue:
                    return new Color(0.2f, 0.6f, 1f, 1f); // Голубой
                case TeamType.Red:
                    return new Color(1f, 0.3f, 0.3f, 1f); // Красный
                default:
                    return Color.white;
            }
        }

    }
}
