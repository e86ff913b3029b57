/*
 * Lets a player redeem a typed promo code at most once, checking it against a code table and a
 * list of codes already used. Start rebuilds the table, loads the used list from the save data and
 * then hooks the button. A redeem either shows a red message and stops, or grants the reward,
 * records the code, saves at once and shows a green message. Every message goes through the same
 * animated error text, and its color is set just before each call.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PromoCodeManager : MonoBehaviour
{
    [System.Serializable]
    public class PromoCode
    {
        public string code;
        public RewardType rewardType;
        public int rewardValue;
    }

    public enum RewardType { Gold, Experience }

    [Header("Промокоды")]
    public System.Collections.Generic.List<PromoCode> promoCodes =
        new System.Collections.Generic.List<PromoCode>();

    [Header("UI")]
    public InputField promoCodeInput;
    public Text messageText;
    public Text errorText;
    public Button redeemButton;
    public Color32 errorTextColorRed;
    public Color32 errorTextColorGreen;

    /// <summary>
    /// Stores codes as spelled in the table, not as typed, so the Contains check on promo.code
    /// matches. It is saved as one comma-joined string.
    /// </summary>
    private System.Collections.Generic.List<string> usedCodes =
        new System.Collections.Generic.List<string>();

    /// <summary>
    /// Kept so a new message can kill a running animation, rather than two sequences driving the
    /// same scale.
    /// </summary>
    private Sequence errorAnimationSequence;

    private void Start()
    {
        FillPromoCodes();
        LoadUsedCodes();

        redeemButton.onClick.AddListener(OnRedeemButtonClick);
    }


    private void ShowErrorMessage(string message)
    {
        messageText.text = "";

        // Если предыдущая анимация ещё идёт — убиваем
        if (errorAnimationSequence != null && errorAnimationSequence.IsActive())
        {
            errorAnimationSequence.Kill();
        }

        errorText.text = message;
        errorText.gameObject.SetActive(true);
        // Starting from zero scale replays the pop-in for every message. The text is visible for
        // 0.5 + 5 + 0.3 = 5.8 s in total.
        errorText.transform.localScale = Vector3.zero;

        errorAnimationSequence = DOTween.Sequence();
        errorAnimationSequence.Append(
            errorText.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack)
        );
        errorAnimationSequence.AppendInterval(5f);
        errorAnimationSequence.Append(errorText.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack));

        errorAnimationSequence.OnComplete(() =>
        {
            errorText.gameObject.SetActive(false);
            errorText.text = "";
            errorAnimationSequence = null; // чтобы не мешало новой анимации
        });
    }



    private void FillPromoCodes()
    {
        // Whatever was assigned to promoCodes in the inspector is discarded and replaced by this
        // fixed list on every Start.
        promoCodes.Clear();
        promoCodes.AddRange(new PromoCode[]
        {
        new PromoCode { code = "WELCOME2025", rewardType = RewardType.Gold, rewardValue = 1000 },
        new PromoCode { code = "EXPERIENCE", rewardType = RewardType.Experience, rewardValue = 2000 },
        new PromoCode { code = "GOLDEN100", rewardType = RewardType.Gold, rewardValue = 100 },
        new PromoCode { code = "LEVELUP", rewardType = RewardType.Experience, rewardValue = 2000 },
        new PromoCode { code = "BONUS500", rewardType = RewardType.Gold, rewardValue = 500 },
        new PromoCode { code = "SKILLPOINTS", rewardType = RewardType.Experience, rewardValue = 2000 },
        new PromoCode { code = "RICHPLAYER", rewardType = RewardType.Gold, rewardValue = 2000 },
        new PromoCode { code = "PROGRESS", rewardType = RewardType.Experience, rewardValue = 2000 },
        new PromoCode { code = "FREEGOLD", rewardType = RewardType.Gold, rewardValue = 300 },
        new PromoCode { code = "MASTERY", rewardType = RewardType.Experience, rewardValue = 2000 },
        });
    }
    public void OnRedeemButtonClick()
    {
        // Trimming here, together with the case-insensitive lookup below, makes " levelup " match
        // LEVELUP.
        string enteredCode= promoCodeInput.text.Trim();
        string mess = "";

        if (string.IsNullOrEmpty(enteredCode))
        {
            errorText.color = errorTextColorRed;
            mess = (YG.YG2.lang == "ru") ? "Введите промокод!" : "Enter promo code!";
            ShowErrorMessage(mess);
            return;
        }

        // Find returns the first match, so if the table held the same code twice only the first
        // entry would ever be granted.
        PromoCode promo = promoCodes.Find(p => p.code.Equals(enteredCode, StringComparison.OrdinalIgnoreCase));

        if (promo == null)
        {
            errorText.color = errorTextColorRed;
            mess = (YG.YG2.lang == "ru") ? "Промокод не найден!" : "Promo code not found!";
            ShowErrorMessage(mess);
            return;
        }

        // The check uses the table's spelling, so "bonus500" and "BONUS500" count as the same used
        // code.
        if (usedCodes.Contains(promo.code))
        {
            errorText.color = errorTextColorRed;
            mess = (YG.YG2.lang == "ru") ? "Этот промокод уже использован!" : "This promo code has already been used!";
            ShowErrorMessage(mess);
            return;
        }

        // The reward is granted first, then the code is recorded and saved straight away, so it
        // stays used in later sessions.
        GiveReward(promo);
        usedCodes.Add(promo.code);
        SaveUsedCodes();

        promoCodeInput.text = "";
        errorText.color = errorTextColorGreen;
        mess = (YG.YG2.lang == "ru") ? "Промокод активирован!" : "Promo code activated!";
        ShowErrorMessage(mess);
        return;
    }

    private void GiveReward(PromoCode promo)
    {
        switch (promo.rewardType)
        {
            case RewardType.Gold:
                Debug.Log($"Выдано золото: {promo.rewardValue}");
                break;
            case RewardType.Experience:
                Debug.Log($"Выдано опыта: {promo.rewardValue}");

                // Goes through the interface singleton, which must exist by the time a code is
                // redeemed.
                General.Interface.InterfaceManager.Instance.PlayerRank.AddExperience(promo.rewardValue);
                break;
        }
    }

    private void SaveUsedCodes()
    {
        // None of the codes contains a comma, so joining with "," round-trips cleanly through the
        // Split in LoadUsedCodes.
        string joined = string.Join(",", usedCodes);
        YG.YG2.saves.usedPromoCodes = joined;
        YG.YG2.SaveProgress();
    }

    private void LoadUsedCodes()
    {
        if (!string.IsNullOrEmpty(YG.YG2.saves.usedPromoCodes))
        {
            string[] codes = YG.YG2.saves.usedPromoCodes.Split(',');
            usedCodes = new System.Collections.Generic.List<string>(codes);
            // Drops empty pieces, such as those left by a trailing comma, so they don't sit in the
            // list as bogus entries.
            usedCodes.RemoveAll(string.IsNullOrEmpty); // очищаем пустые записи
        }
        else
        {
            // With nothing saved, every code starts out unused.
            usedCodes = new System.Collections.Generic.List<string>();
        }
    }
}
