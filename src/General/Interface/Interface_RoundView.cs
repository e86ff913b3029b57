/*
 * Shows the round result banner, with team scores counted up, the local player's team always on
 * the left, and a winner or draw headline. Clients show it locally through Show. The server hides
 * it on observers through Hide, which sends an RPC that fades the banner out and then runs a
 * callback after 2 seconds, the length of that fade. Running scores and the images' resting
 * positions are kept between showings, so each animation starts from known values.
 */
using DG.Tweening;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Game.Enemy;
using System;
using UnityEngine;
using UnityEngine.UI;
using MasterServerToolkit.Networking;

namespace General.Interface
{
    public class Interface_RoundView : Interface_Mode_Base
    {
        /// <summary>
        /// Set in Awake, so the last instance to awake is the one referenced.
        /// </summary>
        public static Interface_RoundView Instance;
        
        [SerializeField] private Text _textTop;

        [SerializeField] private Image _imageLeft;
        [SerializeField] private Text _textLeftScore;
        [SerializeField] private Text _textLeftName;

        [SerializeField] private Image _imageRight;
        [SerializeField] private Text _textRightScore;
        [SerializeField] private Text _textRightName;
        
        /// <summary>
        /// Last values shown by the counting tweens. The next Show counts up from here, and a reset
        /// sets them back to zero.
        /// </summary>
        private int _currentLeftScore = 0;
        private int _currentRightScore = 0;

        /// <summary>
        /// Resting anchored positions, recorded in Awake; the slide-in starts 400 units outside
        /// them and ends back here.
        /// </summary>
        private Vector2 _leftImagebase;
        private Vector2 _rightImagebase;
        

        /// <summary>
        /// Hides the banner at start; _canvas and both images must be assigned, or this throws.
        /// </summary>
        public override void Awake()
        {
            Instance = this;
            _canvas.enabled = false;
            _leftImagebase = _imageLeft.rectTransform.anchoredPosition;
            _rightImagebase = _imageRight.rectTransform.anchoredPosition;
        }
        
        /// <summary>
        /// Runs on observer clients but not on the server. Hide is its only caller and always
        /// passes false, so observers always take the reset path.
        /// </summary>
        [ObserversRpc(ExcludeServer = true)]
        private void Observer_SetScore(bool isEnable, int scoreBlueTeam, int scoreRedTeam, TeamType teamWhoGetScore)
        {
            if (!isEnable)
            {
                OnScoreReset();
            }
            else
            {
                OnScoreSet(scoreBlueTeam, scoreRedTeam, teamWhoGetScore);
            }
        }

        [Client]
        public void Show(int scoreBlueTeam, int scoreRedTeam, TeamType teamWhoGetScore)
        {
            OnScoreSet(scoreBlueTeam, scoreRedTeam, teamWhoGetScore);
        }
        
        [Server]
        public void Hide(Action onComplete)
        {
            Observer_SetScore(false, 0, 0, TeamType.Blue);

            // The 2-second wait matches the 2-second fade in OnScoreReset.
            MstTimer.WaitForSeconds(2f, () => { onComplete?.Invoke(); });
        }

        [Client]
        private void OnScoreSet(int scoreBlueTeam, int scoreRedTeam, TeamType teamWhoGetScore)
        {
            _canvas.enabled = true;
            
            // Left and right are chosen by the local player's team. Example: local team Red with
            // blue 3 and red 5 gives left 5 in red and right 3 in blue. A team other than Blue or
            // Red leaves both targets at 0 and keeps the previous colors and names.
            TeamType currentPlayerTeam = Interface.InterfaceManager.Instance.Character.Info.TeamType;

            int leftScore = 0;
            int rightScore = 0;

            switch (currentPlayerTeam)
            {
                case TeamType.Blue:
                    leftScore = scoreBlueTeam;
                    rightScore = scoreRedTeam;

                    _imageLeft.color = GeneralFunc.Instance.Const.ColorBlueTeam;
                    _imageRight.color = GeneralFunc.Instance.Const.ColorRedTeam;
                    
                    _textLeftName.text = YG.YG2.lang == "ru" ?  "ГОЛУБАЯ" : "BLUE";
                    _textRightName.text = YG.YG2.lang == "ru" ? "КРАСНАЯ" : "RED";
                    break;
                case TeamType.Red:
                    leftScore = scoreRedTeam;
                    rightScore = scoreBlueTeam;
                    
                    _imageLeft.color = GeneralFunc.Instance.Const.ColorRedTeam;
                    _imageRight.color = GeneralFunc.Instance.Const.ColorBlueTeam;
                    
                    _textLeftName.text = YG.YG2.lang == "ru" ? "КРАСНАЯ" : "RED" ;
                    _textRightName.text = YG.YG2.lang == "ru" ? "ГОЛУБАЯ" : "BLUE";
                    break;
            }
            
            // The headline fades in from transparent over 2 seconds.
            DOTween.To(() => _textTop.color.a,
                x => _textTop.color = new Color(_textTop.color.r, _textTop.color.g, _textTop.color.b, x), 1f, 2f).SetEase(Ease.OutQuad).From(0f, true);
            
            // Each score counts from its last shown value to its target over 3 seconds, rewriting
            // the text on every step.
            DOTween.To(() => _currentLeftScore,
                    x =>
                    {
                        _currentLeftScore = x;
                        _textLeftScore.text = x.ToString();
                    }, leftScore, 3f)
                .SetEase(Ease.OutQuad);
            
            DOTween.To(() => _currentRightScore,
                    x =>
                    {
                        _currentRightScore = x;
                        _textRightScore.text = x.ToString();
                    }, rightScore, 3f)
                .SetEase(Ease.OutQuad);
            
            // Both images slide in from 400 units outside their resting positions over half a
            // second, and OutBack overshoots slightly before settling.
            float duration = 0.5f;
            float offset = 400f;
            
            Vector2 startLeftPosition = new Vector2(_leftImagebase.x - offset, _leftImagebase.y);
            _imageLeft.rectTransform.DOAnchorPosX(_leftImagebase.x, duration)
                .From(startLeftPosition, true)
                .SetEase(Ease.OutBack);
            
            Vector2 startRightPosition = new Vector2(_rightImagebase.x + offset, _rightImagebase.y);
            _imageRight.rectTransform.DOAnchorPosX(_rightImagebase.x, duration)
                .From(startRightPosition, true)
                .SetEase(Ease.OutBack);
            
            // TeamType.None as the scoring team means a draw.
            switch (teamWhoGetScore)
            {
                case TeamType.Blue:
                    _textTop.text = YG.YG2.lang == "ru" ? "ПОБЕДИЛИ СИНИЕ" : "BLUE WINS";
                    break;
                case TeamType.Red:
                    _textTop.text = YG.YG2.lang == "ru" ? "ПОБЕДИЛИ КРАСНЫЕ" : "RED WINS";
                    break;
                case TeamType.None:
                    _textTop.text = YG.YG2.lang == "ru" ? "НИЧЬЯ" : "DRAW";
                    break;
            }
        }
        
        [Client]
        private void OnScoreReset()
        {
            // Fades the headline out over 2 seconds. Only when the fade completes is the canvas
            // hidden and the scores, text and colors reset.
            DOTween.To(() => _textTop.color.a,
                x => _textTop.color = new Color(_textTop.color.r, _textTop.color.g, _textTop.color.b, x), 0f, 2f).SetEase(Ease.OutQuad).From(1f, true).OnComplete(() =>
            {
                _canvas.enabled = false;
                _currentLeftScore = 0;
                _currentRightScore = 0;
                
                _textLeftScore.text = "0";
                _textRightScore.text = "0";
                
                _textTop.text = "";

                _imageLeft.color = Color.white;
                _imageRight.color = Color.white;
            });
        }
    }
}
