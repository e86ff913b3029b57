/*
 * Shows a localized error message in a popup that scales in, stays for three seconds and scales
 * out. ShowError looks up an entry by error type in ErrorMessages, which Start fills with defaults
 * when the inspector left it empty. ShowCustomError instead builds an entry from two strings. Both
 * then write the text and call Enable. currentTween and hideTween are shared by every show and
 * hide, and each call kills them first, so a new error restarts the timing instead of being closed
 * by an older timer.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class Interface_ErrorPopup : Interface_Base
    {
        private ErrorPopupData currentError;
        private Tween currentTween;
        private Tween hideTween;

        [field: SerializeField] public GameObject PopupPanel { get; set; }
        [field: SerializeField] public Text _textMessage { get; set; }
        [field: SerializeField] public ErrorPopupData[] ErrorMessages { get; set; }

        private void Start()
        {
            // Both the object and the panel are switched off at once, so nothing shows while the
            // Disable scale-out below runs.
            gameObject.SetActive(false);
            PopupPanel.SetActive(false);
            
            // Инициализация сообщений об ошибках, если нужно
            InitializeErrorMessages();
            
            Disable();
        }
        
        private void InitializeErrorMessages()
        {
            // Defaults are used only when the array is null or empty. A partly filled array is not
            // extended, so types missing from it make ShowError log an error and show nothing.
            if (ErrorMessages == null || ErrorMessages.Length == 0)
            {
                ErrorMessages = new ErrorPopupData[]
                {
                    new ErrorPopupData(ErrorPopupData.ErrorType.VersionMismatch, 
                        "Application version mismatch", 
                        "Несовпадение версии приложения"),
                    new ErrorPopupData(ErrorPopupData.ErrorType.UnknownError, 
                        "Unknown error occurred", 
                        "Произошла неизвестная ошибка"),
                    new ErrorPopupData(ErrorPopupData.ErrorType.RoomStartFailed, 
                        "Room start failed", 
                        "Ошибка запуска комнаты"),
                    new ErrorPopupData(ErrorPopupData.ErrorType.MatchTypeNotSelected, 
                        "Match type is not selected", 
                        "Тип матча не выбран"),
                    new ErrorPopupData(ErrorPopupData.ErrorType.MapNotSelected, 
                        "Map is not selected", 
                        "Карта не выбрана"),
                    new ErrorPopupData(ErrorPopupData.ErrorType.PlayersCountNotSelected, 
                        "Players count is not selected", 
                        "Количество игроков не выбрано"),
                    new ErrorPopupData(ErrorPopupData.ErrorType.ThereAreNoFreeRooms, 
                        "There are no rooms available to connect.", 
                        "Нет доступных комнат для подключения."),
                };
            }
        }
        
        public bool IsSubscribed { get; set; }

        public void Subscribe()
        {
            // Only toggles a flag; repeated calls have no further effect.
            if(IsSubscribed) return;
            IsSubscribed = true;
        }

        public void Unsubscribe()
        {
            if(!IsSubscribed) return;
            IsSubscribed = false;
        }

        public override void Enable()
        {
            StopCurrentAnimations(); // Останавливаем предыдущие анимации
            
            gameObject.SetActive(true);
            PopupPanel.SetActive(true);
            // Starting from zero scale makes the scale-in visible every time, even if the popup
            // was already open.
            PopupPanel.transform.localScale = Vector3.zero;
            
            // The three-second auto-hide is scheduled only after the 0.5 s scale-in completes.
            // Killing currentTween during the scale-in skips OnComplete, so no stale hide timer is
            // created.
            currentTween = PopupPanel.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack)
                .OnComplete(() =>
                {
                    // Добавляем автоматическое скрытие через 3 секунды
                    hideTween = DOVirtual.DelayedCall(3f, () => {
                        Disable();
                    });
                });
        }

        public override void Disable()
        {
            StopCurrentAnimations(); // Останавливаем предыдущие анимации
            
            // Reuses currentTween, so a later show kills this scale-out and the popup's
            // deactivation in OnComplete never runs.
            currentTween = PopupPanel.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
            {
                gameObject.SetActive(false);
                PopupPanel.SetActive(false);
            });
        }
        
        private void StopCurrentAnimations()
        {
            // IsActive is false for completed or killed tweens, so those are skipped and their
            // fields are left as they are.
            if (currentTween != null && currentTween.IsActive())
            {
                currentTween.Kill();
                currentTween = null;
            }
            
            if (hideTween != null && hideTween.IsActive())
            {
                hideTween.Kill();
                hideTween = null;
            }
        }

        public void ShowError(ErrorPopupData.ErrorType errorType)
        {
            StopCurrentAnimations(); // Останавливаем анимации перед показом новой ошибки
            
            // Array.Find returns the first entry with the type, or null when none matches; with
            // duplicate types the earlier entry wins.
            currentError = GetErrorData(errorType);
            
            if (currentError == null)
            {
                Debug.LogError($"Error data not found for type: {errorType}");
                return;
            }
            
            Debug.LogWarning("ShowError: " + errorType.ToString());
            
            UpdateErrorDisplay();
            Enable();
        }
        
        public void ShowCustomError(string englishMessage, string russianMessage)
        {
            StopCurrentAnimations(); // Останавливаем анимации перед показом новой ошибки
            
            // UnknownError only labels the entry; the text shown is whichever of the two strings
            // GetLocalizedText returns.
            currentError = new ErrorPopupData(ErrorPopupData.ErrorType.UnknownError, englishMessage, russianMessage);
            UpdateErrorDisplay();
            Enable();
        }
        
        private ErrorPopupData GetErrorData(ErrorPopupData.ErrorType errorType)
        {
            return Array.Find(ErrorMessages, error => error.Type == errorType);
        }
        
        private void UpdateErrorDisplay()
        {
            if (currentError == null) return;
            
            string message = currentError.GetLocalizedText();
            
            // The text is written only when the field is assigned; the popup still opens without
            // it.
            if (_textMessage != null) _textMessage.text = message;
        }
        
        private string GetLocalizedTitle()
        {
            return YG.YG2.lang == "ru" ? "Ошибка" : "Error";
        }

        private void OnEnable()
        {
            Subscribe();
        }

        private void OnDisable()
        {
            Unsubscribe();
        }
        
        /// <summary>
        /// Kills pending tweens so their callbacks do not touch this object after it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            StopCurrentAnimations();
        }
    }
}
