/*
 * Shows the control scheme image that matches the game language. The screen starts hidden, and
 * each Enable activates the Russian image when YG2.lang is ru and the English one for any other
 * value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class Interface_Control : Interface_Base
    {
        [Header("Control Images")]
        [SerializeField] private Image _controlImageRU;
        [SerializeField] private Image _controlImageEN;

        private void Awake()
        {
            Disable();
        }
        
        public override void Enable()
        {
            base.Enable();
            
            UpdateLanguageContent();
        }
        
        /// <summary>
        /// Each image is toggled only if assigned, so either one may be left empty.
        /// </summary>
        private void UpdateLanguageContent()
        {
            // Определяем текущий язык через YG.YG2.lang
            bool isRussian = YG.YG2.lang == "ru";
            
            // Обновление изображения управления
            if (_controlImageRU != null)
            {
                _controlImageRU.gameObject.SetActive(isRussian);
            }
            
            if (_controlImageEN != null)
            {
                _controlImageEN.gameObject.SetActive(!isRussian);
            }
        }
    }
}
