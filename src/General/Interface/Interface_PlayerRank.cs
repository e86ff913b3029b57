/*
 * Tracks the player's account rank: a level and a cumulative XP total loaded from and saved to
 * YG2.saves, and shown on parallel arrays of UI elements. SetPlayerData loads on its first call
 * and saves on later ones. OnPlayerScoreReceived turns the stored last-match score into XP, then
 * clears it so it is granted only once. AddExperience walks the level costs from GetXPForLevel,
 * and UpdateRankInfo redraws name, level, icon, XP texts and DOTween-animated progress bars.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using YG;

namespace General.Interface
{
    public class Interface_PlayerRank : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private Image[] _rankIcon;
        [SerializeField] private Text[] _rankLevelText;
        [SerializeField] private Text[] _playerNameText;
        [SerializeField] private Image[] _progressBar;
        [SerializeField] private Text[] _currentXPText;
        [SerializeField] private Text[] _nextXPText;
        [SerializeField] private Canvas _PanelInGame;
        [SerializeField] private Text _addXPText;
        [SerializeField] private float _progressAnimationDuration = 0.5f;

        [Header("Rank Data")]
        public Sprite[] RankIcons;
        public int CurrentLevel;
        /// <summary>
        /// Total XP earned over all levels, not the XP inside the current level; GetCurrentLevelXP
        /// derives the latter.
        /// </summary>
        private int _currentXP;
        private string _playerName;
        private bool _isLoaded = false;
        /// <summary>
        /// A single value shared by every bar's tweens and used as their starting point.
        /// </summary>
        private float _currentProgress;

        public void OpenPanelInGame()
        {
            _PanelInGame.enabled = true;
            if (Game.Loop.GameDataManager.Instance != null)
            {
                OnPlayerScoreReceived();
            }
            else
            {
                Debug.LogWarning("GameDataManager.Instance is null, cannot request player score");
            }

            CursorHandler.Enable();
        }

        public void ClosePanelInGame()
        {
            _PanelInGame.enabled = false;
            CursorHandler.Disable();
        }
        
        /// <summary>
        /// Grants 20 XP per point, so a score of 15 gives 300 XP and the text "+300". The stored
        /// score is then zeroed and saved, so a second call grants nothing. A score of 0 changes
        /// nothing.
        /// </summary>
        public void OnPlayerScoreReceived()
        {
            int score = YG2.saves.PlayerLastScore;

            if (score == 0)
            {
            }
            else
            {
                int score_xp = score * 20;
                AddExperience(score_xp);
                _addXPText.DOText("+" + score_xp, 1f).SetEase(Ease.OutQuad);
                YG2.saves.PlayerLastScore = 0;
                YG2.SaveProgress();
            }
        }

        // Установка данных игрока
        public void SetPlayerData(string nickname)
        {
            // UpdateRankInfo(0) runs first so the name shows before loading. The first call loads
            // level and XP from saves, which also applies any pending score; later calls save the
            // current state with the new name.
            _playerName = nickname;
            UpdateRankInfo(0);
            
            if (_isLoaded)
            {
                SavePlayerData();
            }
            else
            {
                LoadPlayerData();
                _isLoaded = true;
            }
        }

        // Добавление опыта
        public void AddExperience(int xp)
        {
            int remainingXP = xp;
            int oldLevel = CurrentLevel;

            // Each pass either completes the current level or stores the remainder. For example,
            // at level 1 with 600 total plus 200: 150 is needed, giving level 2 and a total of 750
            // with 50 left. Level 2 then needs 750 from 0, so the total becomes 800 and the loop
            // ends.
            while (remainingXP > 0)
            {
                int levelXP = GetXPForLevel(CurrentLevel);
                int currentLevelXP = GetCurrentLevelXP();
                int neededXP = levelXP - currentLevelXP;

                if (remainingXP >= neededXP)
                {
                    // Хватает на следующий уровень
                    remainingXP -= neededXP;
                    CurrentLevel++;
                    _currentXP += neededXP;
                }
                else
                {
                    // Добавляем остаток в текущий уровень
                    _currentXP += remainingXP;
                    remainingXP = 0;
                }
            }

            // oldLevel lets UpdateRankInfo play the level-up animation if the level changed.
            UpdateRankInfo(oldLevel);
            SavePlayerData();
        }

        // Сохранение данных
        public void SavePlayerData()
        {
            if (YG2.saves != null)
            {
                YG2.saves.nickname = _playerName;
                YG2.saves.PlayerLevel = CurrentLevel;
                YG2.saves.PlayerXP = _currentXP;
                YG2.SaveProgress();
            }
        }

        // Загрузка данных
        public void LoadPlayerData()
        {
            if (YG2.saves != null)
            {
                _currentXP = YG2.saves.PlayerXP;
                CurrentLevel = YG2.saves.PlayerLevel;
                UpdateRankInfo();
                OnPlayerScoreReceived();
            }
        }

        /// <summary>
        /// XP earned inside the current level: the total minus the costs of all lower levels. For
        /// example, 800 at level 2 minus 750 for level 1 gives 50.
        /// </summary>
        private int GetCurrentLevelXP()
        {
            int totalXP = 0;
            
            // Считаем сумму XP всех предыдущих уровней
            for (int i = 1; i < CurrentLevel; i++)
            {
                totalXP += GetXPForLevel(i);
            }

            return _currentXP - totalXP;
        }

        private void UpdateRankInfo(int oldLevel = 0)
        {
            // Если уровень 0, устанавливаем минимальный уровень
            if (CurrentLevel == 0)
            {
                CurrentLevel = 1;
            }

            int xpForThisLevel = GetXPForLevel(CurrentLevel);
            int currentLevelXP = GetCurrentLevelXP();
            string levelText = YG2.lang == "ru" ? "Уровень" : "Level";

            // Обновляем текст
            for (int i = 0; i < _playerNameText.Length; i++)
            {
                if (_playerNameText[i] != null) _playerNameText[i].text = _playerName;
            }

            for (int i = 0; i < _rankLevelText.Length; i++)
            {
                if (_rankLevelText[i] != null) _rankLevelText[i].text = levelText + " " + CurrentLevel.ToString();
            }

            // Обновляем иконку ранга (уровень начинается с 1, поэтому индекс = CurrentLevel - 1)
            for (int i = 0; i < _rankIcon.Length; i++)
            {
                // With N icons, levels 1 to N-1 use icon level-1 and higher levels use the last
                // icon. For example, with 10 icons, icon 9 is used from level 10 on.
                if (_rankIcon[i] != null && CurrentLevel < RankIcons.Length)
                {
                    _rankIcon[i].sprite = RankIcons[CurrentLevel - 1];
                }
                else if (_rankIcon[i] != null)
                {
                    // Для максимального уровня используем последнюю иконку
                    _rankIcon[i].sprite = RankIcons[RankIcons.Length - 1];
                }
            }

            // Обновляем прогресс-бар с плавной анимацией
            float targetProgress = xpForThisLevel > 0 ? (float)currentLevelXP / xpForThisLevel : 0f;
            
            for (int i = 0; i < _progressBar.Length; i++)
            {
                if (_progressBar[i] != null)
                {
                    // Если уровень изменился, анимируем заполнение до конца
                    if (oldLevel != 0 && oldLevel != CurrentLevel)
                    {
                        // The index is copied so each closure keeps its own bar.
                        int currentIndex = i;
                        DOTween.To(() => _currentProgress, x => {
                            _currentProgress = x;
                            if (_progressBar[currentIndex] != null) _progressBar[currentIndex].fillAmount = x;
                        }, 1f, _progressAnimationDuration * 0.5f)
                        .SetEase(Ease.OutQuad)
                        .OnComplete(() => {
                            // После заполнения - минимум и анимация до нового значения
                            _currentProgress = 0f;
                            if (_progressBar[currentIndex] != null) _progressBar[currentIndex].fillAmount = 0f;
                            DOTween.To(() => _currentProgress, x => {
                                _currentProgress = x;
                                if (_progressBar[currentIndex] != null) _progressBar[currentIndex].fillAmount = x;
                            }, targetProgress, _progressAnimationDuration * 0.5f)
                            .SetEase(Ease.OutQuad);
                        });
                    }
                    else
                    {
                        // Обычная анимация заполнения
                        int currentIndex = i;
                        DOTween.To(() => _currentProgress, x => {
                                _currentProgress = x;
                                if (_progressBar[currentIndex] != null) _progressBar[currentIndex].fillAmount = x;
                            }, targetProgress, _progressAnimationDuration)
                            .SetEase(Ease.OutQuad);
                    }
                }
            }

            // Обновляем тексты XP
            for (int i = 0; i < _currentXPText.Length; i++)
            {
                if (_currentXPText[i] != null) _currentXPText[i].text = _currentXP.ToString();
            }

            for (int i = 0; i < _nextXPText.Length; i++)
            {
                // The total of levels 1 to CurrentLevel: the XP at which the next level is reached.
                if (_nextXPText[i] != null) _nextXPText[i].text = GetTotalXPForLevel(CurrentLevel).ToString();
            }
        }

        /// <summary>
        /// Sums the costs of levels 1 to targetLevel; for example, level 2 gives 750 + 750 = 1500.
        /// </summary>
        private int GetTotalXPForLevel(int targetLevel)
        {
            int totalXP = 0;
            for (int i = 1; i <= targetLevel; i++)
            {
                totalXP += GetXPForLevel(i);
            }

            return totalXP;
        }

        private void AddXp(int xp)
        {
            AddExperience(xp);
        }

        /// <summary>
        /// Cost to finish a level: 750 up to level 25, 1250 up to 50, 2000 up to 75, 3000 up to
        /// 100, 4500 up to 125, and 7000 beyond that.
        /// </summary>
        private int GetXPForLevel(int level)
        {
            if (level <= 25)
            {
                return 750;
            }

            if (level <= 50)
            {
                return 1250;
            }

            if (level <= 75)
            {
                return 2000;
            }

            if (level <= 100)
            {
                return 3000;
            }

            if (level <= 125)
            {
                return 4500;
            }

            return 7000;
        }
    }
}
