/*
 * Displays one match as a selectable entry with its icon and a name chosen by YG2.lang. On click
 * it asks the OnClickEvent handler whether the selection succeeded. The outline is shown only when
 * the handler returns true; with no handler the result is false.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using YG;

namespace General.Interface
{
    public class MatchViewInfo : MonoBehaviour
    {
        [SerializeField] private Image _imageIcon;                      // Иконка матча
        [SerializeField] private Text _textName;                        // Название матча
        [SerializeField] protected Button _button;                      // Кнопка для выбора матча
        [SerializeField] private Image _imageOutline;                   // Контур выделения матча
        public Image ImageOutline => _imageOutline;
        public MatchInfo MatchInfo { get; private set; }                // Информация о матче
        public event Func<MatchInfo, bool> OnClickEvent;                // Событие на нажатие на матч

        private void OnDisable()
        {
            _button.onClick.RemoveAllListeners();
        }

        private void Awake()
        {
            // The outline stays hidden until a successful click.
            _imageOutline.enabled = false;
        }

        // Инициализация информации о матче
        public void Init(MatchInfo matchInfo)
        {
            MatchInfo = matchInfo;

            _imageIcon.sprite = matchInfo.Icon;
            _textName.text = YG2.lang == "ru" ? matchInfo.NameRu : matchInfo.NameEn;

            // Init is the only place this listener is added, and OnDisable removes every listener
            // from the button.
            _button.onClick.AddListener(OnClick);
        }

        // Обработка нажатия на матч
        public void OnClick()
        {
            bool isSucces = OnClickEvent?.Invoke(MatchInfo) ?? false;

            if (isSucces)
                _imageOutline.enabled = true;
        }
    }
}
