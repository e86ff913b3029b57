/*
 * Drives one capture point's on-screen indicator from CaptureData snapshots: two team fill bars, a
 * background sprite, an attacker count, a people icon, a fading blocked icon, a scale bounce on
 * capture and a nested warning banner. Mode interfaces call the Update methods on each refresh,
 * PlayCaptureAnimation when control changes and ResetUI to restore defaults. Both
 * PlayCaptureAnimation and ResetUI kill tweens on the transform before touching scale.
 * TeamType.Red is drawn with the yellow fill image and the yellow background.
 */
using Game.Loop;
using DG.Tweening;
using General;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class CapturePointUIElement : MonoBehaviour
{
    public Warning Warnings
    {
        get => _warnings;
    }

    /// <summary>
    /// Banner whose text comes from the match type, the point's ownership flags and the client
    /// language.
    /// </summary>
    [System.Serializable]
    public class Warning
    {
        public void Show(CaptureViewClientData captureViewClientData)
        {
            // Exactly "ru" selects the Russian strings; any other language code falls back to
            // English.
            string lang = YG.YG2.lang;
            GeneralFunc.PointCaptureText pointText = GeneralFunc.Instance.PointText;
            MatchType matchType = GameLoopManager.Instance.GetMatchType();
            // In PointCapture, owning the point takes precedence over being blocked; with neither
            // flag the text keeps its previous value, which is empty after Hide. HoldThePoint sets
            // text only for an owned point, and the root is activated for every match type.
            switch (matchType)
            {
                case MatchType.PointCapture:
                    if (captureViewClientData.ItsMyPoint)
                    {
                        _text.text = lang == "ru" ? pointText.ItsMyPointTextRu : pointText.ItsMyPointTextEn;
                    }
                    else
                        if (captureViewClientData.IsBlocked)
                        {
                            _text.text = lang == "ru" ? pointText.ItsNoMyPointAndBlockedTextRu : pointText.ItsNoMyPointAndBlockedTextEn;
                        }
                    break;
                case MatchType.HoldThePoint:
                    if (captureViewClientData.ItsMyPoint)
                    {
                        _text.text = lang == "ru"
                            ? pointText.ItsMyPointTextRuKingOfTheHill : pointText.ItsMyPointTextEnKingOfTheHill;
                    }
                    break;
            }
            _mainRoot.SetActive(true);
        }

        public void Hide()
        {
            _mainRoot.SetActive(false);
            // Clearing the text means a following Show that sets no string displays an empty
            // banner.
            _text.text = "";
        }

        [SerializeField] private GameObject _mainRoot;
        [SerializeField] private Text _text;
    }

    public void UpdateFillImage(CaptureData data)
    {

        // Both bars are zeroed first so only the attacker's bar can be nonzero; e.g. Red capturing
        // a neutral point at progress 3 of 6 gives yellow 0.5 and blue 0.
        _fillImageBlue.fillAmount = 0;
        _fillImageYellow.fillAmount = 0;

        // A bar fills only when the capturing team differs from the controller, so a team standing
        // on its own point shows both bars empty.
        switch (data.ControllingTeam)
        {
            case TeamType.Blue:
                if (data.CapturingTeam == TeamType.Blue)
                {
                }
                else
                    if (data.CapturingTeam == TeamType.Red)
                {
                    _fillImageYellow.fillAmount = data.CaptureProgress / data.MaxTimeToCapture;
                    _fillImageBlue.fillAmount = 0;
                }
                break;
            case TeamType.Red:
                if (data.CapturingTeam == TeamType.Blue)
                {
                    _fillImageBlue.fillAmount = data.CaptureProgress / data.MaxTimeToCapture;
                    _fillImageYellow.fillAmount = 0;
                }
                break;
            case TeamType.None:
                if (data.CapturingTeam == TeamType.Blue)
                {
                    _fillImageBlue.fillAmount = data.CaptureProgress / data.MaxTimeToCapture;
                }
                else
                    if (data.CapturingTeam == TeamType.Red)
                {
                    _fillImageYellow.fillAmount = data.CaptureProgress / data.MaxTimeToCapture;
                }
                break;
        }
    }

    public void UpdateBackground(TeamType team)
    {
        // TeamType.None matches neither case and leaves the current sprite.
        switch (team)
        {
            case TeamType.Blue:
                _background.sprite = GeneralFunc.Instance.Const.Sprite.BluePointBackground;
                break;
            case TeamType.Red:
                _background.sprite = GeneralFunc.Instance.Const.Sprite.YellowPointBackground;
                break;
        }
    }

    public void UpdateStatusText(CaptureData data)
    {

        // Игроки видны пока точку не заблокировали
        if (data.IsBlocked)
        {
            _statusText.text = "";
        }
        else
        {
            // On a held point the count is the opposing team's players; on a neutral one it
            // follows CapturingTeam, with anything but Blue counting yellow players.
            int playerCount = 0;
            switch (data.ControllingTeam)
            {
                case TeamType.Blue:
                    playerCount = data.PlayersInTriggerYellow;
                    break;
                case TeamType.Red:
                    playerCount = data.PlayersInTriggerBlue;
                    break;
                case TeamType.None:
                    playerCount = data.CapturingTeam == TeamType.Blue
                        ? data.PlayersInTriggerBlue : data.PlayersInTriggerYellow;
                    break;
            }

            // While nobody is capturing the count is suppressed, and a zero count renders as empty
            // text rather than 0.
            if (!data.IsCapturing)
            {
                playerCount = 0;
            }

            if (playerCount > 0)
            {
                _statusText.text = playerCount.ToString();
            }
            else
            {
                _statusText.text = "";
            }
            _statusText.color = Color.white;
        }
    }

    public void UpdatePeopleVisibility(CaptureData data)
    {

        if (data.IsBlocked)
        {
            _peopleIcon.gameObject.SetActive(false);
        }
        else
        {
            // On a neutral point the icon needs exactly one team inside and a capturing team; e.g.
            // blue 2, yellow 0, capturing Blue shows it, while blue 2, yellow 1 hides it.
            bool shouldShow = false;
            switch (data.ControllingTeam)
            {
                case TeamType.Blue:
                    shouldShow = data.PlayersInTriggerYellow > 0;
                    break;
                case TeamType.Red:
                    shouldShow = data.PlayersInTriggerBlue > 0;
                    break;
                case TeamType.None:
                    shouldShow = data.PlayersInTriggerBlue > 0 || data.PlayersInTriggerYellow > 0;
                    if (data.PlayersInTriggerBlue > 0 && data.PlayersInTriggerYellow > 0)
                    {
                        shouldShow = false;
                    }
                    if (data.CapturingTeam == TeamType.None)
                    {
                        shouldShow = false;
                    }
                    break;
            }

            // Скрываем иконку игрока, если точка не захватывается
            if (!data.IsCapturing)
            {
                shouldShow = false;
            }

            _peopleIcon.gameObject.SetActive(shouldShow);
        }
    }

    public void UpdateBlockedVisibility(CaptureData data)
    {
        // Alpha 1 shows the lock overlay on blocked points and 0 hides it, fading over 0.3 s.
        float targetAlpha = data.IsBlocked ? 1f : 0f;
        float currentAlpha = _blockedIcon.alpha;

        if (currentAlpha != targetAlpha)
        {
            // Tween'им только при изменении
            DOTween.To(() => _blockedIcon.alpha, x => _blockedIcon.alpha = x, targetAlpha, 0.3f);
        }
    }

    public void PlayCaptureAnimation(TeamType capturedTeam)
    {
        // Passing false stops running tweens without jumping to their end, so the bounce restarts
        // from the current scale.
        transform.DOKill(false);

        // Targeting the transform lets a later DOKill on it stop this sequence too.
        var seq = DOTween.Sequence().SetTarget(transform);
        // Scale goes 1 to 1.3 to 1 to 1.1 to 1, taking 0.55 s in total.
        seq.Append(transform.DOScale(Vector3.one * 1.3f, 0.2f).SetEase(Ease.OutBack));
        seq.Append(transform.DOScale(Vector3.one, 0.15f).SetEase(Ease.InOutQuad));
        seq.Append(transform.DOScale(Vector3.one * 1.1f, 0.1f).SetEase(Ease.OutQuad));
        seq.Append(transform.DOScale(Vector3.one, 0.1f).SetEase(Ease.InQuad));

        UpdateBackground(capturedTeam);
    }

    public void ResetUI()
    {
        // Мягко устанавливаем всё в дефолт
        transform.DOKill(false);  // убиваем все активные анимации (без немедленного перехода в конечный скейл)
        // Needed because the kill above leaves the scale wherever the tween stopped.
        transform.localScale = Vector3.one;

        _fillImageBlue.fillAmount = 0;
        _fillImageYellow.fillAmount = 0;
        _statusText.text = "";
        _statusText.color = Color.white;
        _peopleIcon.gameObject.SetActive(false);
        _blockedIcon.alpha = 0;

        // сбрасываем бекграунд
        _background.sprite = GeneralFunc.Instance.Const.Sprite.DefaultPointBackground;
    }

    #region [ARGUMENTS]

    [SerializeField] private Image _background;
    [SerializeField] private Image _fillImageBlue;
    [SerializeField] private Image _fillImageYellow;
    [SerializeField] private Text _statusText;
    [SerializeField] private Image _peopleIcon;
    /// <summary>
    /// A CanvasGroup so the blocked icon can be faded through its alpha.
    /// </summary>
    [SerializeField] private CanvasGroup _blockedIcon;
    [SerializeField] private Warning _warnings;

    //----------------------

    #endregion
}
